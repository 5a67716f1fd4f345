/*
 * Each device gets one list row, and its icon goes into the image list at the same index. Each
 * Device is kept in its row's Tag, and the events carry the selected device's id. Rows are rebuilt
 * from the stored collection whenever the window becomes visible. Button visibility and the extra
 * button's caption follow the current selection.
 */
using System;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Lists the configured devices with icon, name and details. Test and the extra settings
    /// button act on the selected device and are shown only when it supports them; Edit Devices
    /// opens the devices editor. Closing only hides the window.
    /// </summary>
    public class frmDevices : Form
    {
        /// <summary>
        /// The collection last passed to LoadDevices. Until then it is null: showing the window
        /// reloads nothing, and Edit Devices passes null to the editor.
        /// </summary>
        private DeviceCollection _devices;

        private ListView lvwDevices;
        private ColumnHeader colId;
        private ColumnHeader colName;
        private ColumnHeader colDetails;
        private ImageList imgDevices;
        private Button btnTest;
        private Button btnExtraConfigure;
        private Button btnEditDevices;
        private Button btnClose;

        public event TestClickedHandler OnTestClicked;
        public event ExtraConfigurationClickedHandler OnExtraConfigureClicked;

        public frmDevices()
        {
            InitializeComponent();
        }

        public void LoadDevices(DeviceCollection devices)
        {
            _devices = devices;
            lvwDevices.Items.Clear();
            // Images are cleared along with the rows, so each new icon's index, Images.Count - 1,
            // matches the row it is added for. With two devices, the icons land at 0 and 1.
            imgDevices.Images.Clear();

            foreach (Device device in devices)
            {
                imgDevices.Images.Add(ResourceHelper.GetDeviceIcon(device));
                ListViewItem item = new ListViewItem(device.DeviceId.ToString(), imgDevices.Images.Count - 1);
                item.SubItems.Add(device.ToFriendlyName());
                string details;
                try { details = device.GetDeviceDetails(); }
                catch (Exception ex) { details = ex.Message; } // a device that failed to start may have none
                item.SubItems.Add(details);
                // SelectedDevice reads the device back from this Tag.
                item.Tag = device;
                lvwDevices.Items.Add(item);
            }
            // After a reload no row is selected, so both optional buttons end up hidden.
            UpdateButtons();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Details are read afresh each time the window is shown: a device knows them once started.
            if (Visible && _devices != null)
                LoadDevices(_devices);
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Null when no row is selected. MultiSelect is off, so at most one row can be selected.
        /// </summary>
        private Device SelectedDevice
        {
            get { return lvwDevices.SelectedItems.Count > 0 ? (Device)lvwDevices.SelectedItems[0].Tag : null; }
        }

        private void UpdateButtons()
        {
            Device device = SelectedDevice;
            btnTest.Visible = device is IDriverTestable;
            btnExtraConfigure.Visible = device is IHasExtraConfig;
            // btnExtraConfigure has no caption in the designer, so this is the only place its text
            // is set.
            if (device is IHasExtraConfig)
            {
                btnExtraConfigure.Text = ((IHasExtraConfig)device).ExtraConfigLabel;
            }
        }

        private void lvwDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Nothing is raised without both a selection and a subscriber. Only the device id is
            // passed, not the Device.
            if (SelectedDevice != null && OnTestClicked != null)
                OnTestClicked(SelectedDevice.DeviceId);
        }

        private void btnExtraConfigure_Click(object sender, EventArgs e)
        {
            if (SelectedDevice != null && OnExtraConfigureClicked != null)
                OnExtraConfigureClicked(SelectedDevice.DeviceId);
        }

        private void btnEditDevices_Click(object sender, EventArgs e)
        {
            // The editor receives the same collection shown here and is disposed when the using
            // block ends.
            using (frmEditDevices frm = new frmEditDevices())
            {
                frm.Configure(_devices);
                frm.ShowDialog();
                // A save exits the application from inside the dialog; under Mono that ends only the dialog's loop.
                if (frm.IsDisposed)
                    Application.Exit();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Close hides the window the same way the title bar close does.
            Hide();
        }

        private void frmDevices_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// SmallImageList ties the 32-by-32 icons to the rows in Details view. The
        /// SelectedIndexChanged hookup keeps the buttons in step with the selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvwDevices = new System.Windows.Forms.ListView();
            this.colId = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colDetails = new System.Windows.Forms.ColumnHeader();
            this.imgDevices = new System.Windows.Forms.ImageList();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnExtraConfigure = new System.Windows.Forms.Button();
            this.btnEditDevices = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // imgDevices
            // 
            this.imgDevices.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imgDevices.ImageSize = new System.Drawing.Size(32, 32);
            // 
            // lvwDevices
            // 
            this.lvwDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colId,
            this.colName,
            this.colDetails});
            this.lvwDevices.FullRowSelect = true;
            this.lvwDevices.HideSelection = false;
            this.lvwDevices.Location = new System.Drawing.Point(12, 12);
            this.lvwDevices.MultiSelect = false;
            this.lvwDevices.Name = "lvwDevices";
            this.lvwDevices.Size = new System.Drawing.Size(536, 300);
            this.lvwDevices.SmallImageList = this.imgDevices;
            this.lvwDevices.TabIndex = 0;
            this.lvwDevices.View = System.Windows.Forms.View.Details;
            this.lvwDevices.SelectedIndexChanged += new System.EventHandler(this.lvwDevices_SelectedIndexChanged);
            this.colId.Text = "Id";
            this.colId.Width = 70;
            this.colName.Text = "Device";
            this.colName.Width = 200;
            this.colDetails.Text = "Details";
            this.colDetails.Width = 260;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(12, 322);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(90, 23);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "&Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnExtraConfigure
            // 
            this.btnExtraConfigure.Location = new System.Drawing.Point(108, 322);
            this.btnExtraConfigure.Name = "btnExtraConfigure";
            this.btnExtraConfigure.Size = new System.Drawing.Size(150, 23);
            this.btnExtraConfigure.TabIndex = 2;
            this.btnExtraConfigure.UseVisualStyleBackColor = true;
            this.btnExtraConfigure.Click += new System.EventHandler(this.btnExtraConfigure_Click);
            // 
            // btnEditDevices
            // 
            this.btnEditDevices.Location = new System.Drawing.Point(346, 322);
            this.btnEditDevices.Name = "btnEditDevices";
            this.btnEditDevices.Size = new System.Drawing.Size(110, 23);
            this.btnEditDevices.TabIndex = 3;
            this.btnEditDevices.Text = "&Edit Devices...";
            this.btnEditDevices.UseVisualStyleBackColor = true;
            this.btnEditDevices.Click += new System.EventHandler(this.btnEditDevices_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(462, 322);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(86, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmDevices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 357);
            this.Controls.Add(this.lvwDevices);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnExtraConfigure);
            this.Controls.Add(this.btnEditDevices);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDevices";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Devices";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDevices_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
