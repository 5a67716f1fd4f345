using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Edits one devices-editor entry: an Enabled box and one text box per writable setting of the
    /// device type, the same settings the editor writes to the devices file. Values are shown with
    /// line breaks as \r and \n, as they are written, and only the boxes changed are written back.
    /// </summary>
    public class ctlEditDevice : UserControl
    {
        private CheckBox chkEnabled;
        private TableLayoutPanel tblSettings;
        private readonly Dictionary<PropertyInfo, TextBox> _boxes = new Dictionary<PropertyInfo, TextBox>();
        private readonly Dictionary<PropertyInfo, string> _shown = new Dictionary<PropertyInfo, string>();

        public event EventHandler<DeviceIdChangedEventArgs> OnDeviceIdChanged;

        public ctlEditDevice()
        {
            InitializeComponent();
        }

        public DeviceData DeviceData { get; private set; }

        /// <summary>
        /// A type not yet configured gets a new device with the type's defaults to edit.
        /// </summary>
        public void SetDevice(DeviceData data)
        {
            DeviceData = data;
            if (data.Device == null)
            {
                data.Device = Activator.CreateInstance(data.DeviceType) as Device;
            }
            chkEnabled.Checked = data.Enabled;

            tblSettings.SuspendLayout();
            foreach (PropertyInfo prop in data.DeviceType.GetProperties())
            {
                if (!prop.CanWrite || !TypeDescriptor.GetConverter(prop.PropertyType).CanConvertFrom(typeof(string)))
                    continue;

                string value = Convert.ToString(prop.GetValue(data.Device, null)).Replace("\r", "\\r").Replace("\n", "\\n");
                TextBox box = new TextBox();
                box.Text = value;
                box.Dock = DockStyle.Fill;
                Label label = new Label();
                label.Text = prop.Name;
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                tblSettings.Controls.Add(label);
                tblSettings.Controls.Add(box);
                _boxes.Add(prop, box);
                _shown.Add(prop, value);
            }
            tblSettings.ResumeLayout();
        }

        /// <summary>
        /// Writes the changed values to the device. Returns null, after telling the user, when a
        /// value does not convert to its setting's type or the device rejects it.
        /// </summary>
        public DeviceData RefreshDeviceData()
        {
            int oldId = DeviceData.Device.DeviceId;
            bool oldEnabled = DeviceData.Enabled;

            foreach (KeyValuePair<PropertyInfo, TextBox> entry in _boxes)
            {
                string text = entry.Value.Text;
                if (text == _shown[entry.Key])
                    continue;
                try
                {
                    object value = TypeDescriptor.GetConverter(entry.Key.PropertyType).ConvertFromString(text.Replace("\\r", "\r").Replace("\\n", "\n"));
                    entry.Key.SetValue(DeviceData.Device, value, null);
                    _shown[entry.Key] = text;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("'{0}' is not a valid {1}: {2}", text, entry.Key.Name, (ex.InnerException ?? ex).Message), "Invalid Setting");
                    entry.Value.Focus();
                    return null;
                }
            }
            DeviceData.Enabled = chkEnabled.Checked;

            // The list shows the id of enabled entries, so either change refreshes it.
            if ((oldId != DeviceData.Device.DeviceId || oldEnabled != DeviceData.Enabled) && OnDeviceIdChanged != null)
            {
                OnDeviceIdChanged(this, new DeviceIdChangedEventArgs());
            }
            return DeviceData;
        }

        private void InitializeComponent()
        {
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.tblSettings = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            this.chkEnabled.Dock = System.Windows.Forms.DockStyle.Top;
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new System.Drawing.Size(339, 24);
            this.chkEnabled.TabIndex = 0;
            this.chkEnabled.Text = "Enabled";
            this.chkEnabled.UseVisualStyleBackColor = true;
            // 
            // tblSettings
            // 
            this.tblSettings.AutoSize = true;
            this.tblSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblSettings.ColumnCount = 2;
            this.tblSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
            this.tblSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 55F));
            this.tblSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.tblSettings.Name = "tblSettings";
            this.tblSettings.TabIndex = 1;
            // 
            // ctlEditDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tblSettings);
            this.Controls.Add(this.chkEnabled);
            this.Name = "ctlEditDevice";
            this.Size = new System.Drawing.Size(339, 432);
            this.ResumeLayout(false);
        }
    }
}
