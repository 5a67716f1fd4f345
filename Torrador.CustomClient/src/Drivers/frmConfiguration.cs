/*
 * InitializeMe must be called once after construction: it subscribes to four client events and
 * fills the list from the client's current Devices, and FormClosed removes those subscriptions.
 * Button handlers send requests and return at once. Replies come back on the client's threads, are
 * copied there, and are posted to the UI thread with BeginInvoke before any control is touched.
 * Each add reply and each start, stop or remove is followed by a get-devices request, and the list
 * is redrawn only when DevicesListChanged delivers the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Gantner;
using Torrador.Win.DeviceHandling.Gantner.Entities;
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Gantner configuration: lists the devices GAT.exe manages and lets the user add, start,
    /// stop and remove them. The client answers asynchronously, so the list is refreshed from
    /// its DevicesListChanged event and the traffic is shown in the activity log.
    /// </summary>
    public class frmConfiguration : Form
    {
        /// <summary>
        /// Set only by InitializeMe. Every button handler uses it, so InitializeMe has to run
        /// before the form is shown.
        /// </summary>
        private GantnerClient _gantnerClient;

        private ListView lvDevices;
        private ColumnHeader colDeviceId;
        private ColumnHeader colDeviceType;
        private ColumnHeader colLocation;
        private ColumnHeader colPort;
        private ColumnHeader colState;
        private Button cmdRefresh;
        private Button cmdStart;
        private Button cmdStop;
        private Button cmdRemove;
        private GroupBox grpAdd;
        private Label lblDeviceId;
        private TextBox txtDeviceId;
        private Label lblDeviceType;
        private ComboBox cboDeviceType;
        private Label lblIpAddress;
        private TextBox txtIpAddress;
        private Label lblPort;
        private NumericUpDown nudPort;
        private Button cmdAdd;
        private TextBox txtActivity;
        private Button cmdClose;

        public frmConfiguration()
        {
            InitializeComponent();
            // The device types GantnerClient can add.
            cboDeviceType.Items.AddRange(new object[] { ManagedDeviceType.GATAccess, ManagedDeviceType.GATReturn, ManagedDeviceType.GATWriter6000F });
            // Picking the first entry means cmdAdd_Click's cast of SelectedItem always finds a
            // value, since a DropDownList cannot be cleared by the user.
            cboDeviceType.SelectedIndex = 0;
        }

        public void InitializeMe(GantnerClient gantnerClient)
        {
            _gantnerClient = gantnerClient;
            // These handlers run on the client's threads. FormClosed removes each one, so the
            // client stops calling into a closed form.
            _gantnerClient.DevicesListChanged += _gantnerClient_DevicesListChanged;
            _gantnerClient.AddDeviceResponse += _gantnerClient_AddDeviceResponse;
            _gantnerClient.ActivityHappened += _gantnerClient_ActivityHappened;
            _gantnerClient.ErrorOccurred += _gantnerClient_ErrorOccurred;
            // The title shows the connection state only at this moment and is not updated
            // afterwards.
            this.Text = "Gantner Configuration - " + (_gantnerClient.IsConnected ? "Connected" : "Not connected");
            ShowDevices(_gantnerClient.Devices);
        }

        private void ShowDevices(IEnumerable<DeviceEntity> devices)
        {
            // Clearing the items drops the selection, so the selected id is read first and
            // reapplied by matching each item's Tag. If that device is gone, nothing ends up
            // selected.
            string selected = SelectedDeviceId();
            lvDevices.BeginUpdate();
            lvDevices.Items.Clear();
            foreach (DeviceEntity device in devices)
            {
                ListViewItem item = new ListViewItem(new string[] { device.DeviceId, device.DeviceType.ToString(), device.RemoteLocation, device.Port.ToString(), device.State });
                item.Tag = device.DeviceId;
                item.Selected = device.DeviceId == selected;
                lvDevices.Items.Add(item);
            }
            lvDevices.EndUpdate();
        }

        private string SelectedDeviceId()
        {
            // MultiSelect is off, so at most one item is selected and index 0 is that item.
            return lvDevices.SelectedItems.Count == 0 ? null : (string)lvDevices.SelectedItems[0].Tag;
        }

        /// <summary>
        /// The client raises its events on its socket and timer threads.
        /// </summary>
        private void OnUiThread(MethodInvoker action)
        {
            // Skipping when there is no handle stops BeginInvoke from throwing for events that
            // arrive before the form is shown or after it is closed.
            if (this.IsDisposed || !this.IsHandleCreated)
                return;
            this.BeginInvoke(action);
        }

        private void Log(string text)
        {
            txtActivity.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + text + Environment.NewLine);
        }

        private void _gantnerClient_DevicesListChanged(object sender, DevicesListChangedEventArgs e)
        {
            // The devices are copied on the event's thread, so the posted redraw works from a
            // snapshot rather than the live e.Devices.
            List<DeviceEntity> devices = new List<DeviceEntity>(e.Devices);
            OnUiThread(delegate { ShowDevices(devices); });
        }

        private void _gantnerClient_AddDeviceResponse(object sender, GenericResponseEventArgs e)
        {
            // For example, RequestStatus with Success false and Message "Busy" gives "Failed
            // Busy". A null RequestStatus gives an empty string.
            string result = e.Response.RequestStatus == null ? "" : (e.Response.RequestStatus.Success ? "OK" : "Failed") + " " + e.Response.RequestStatus.Message;
            OnUiThread(delegate
            {
                Log("Add device: " + result);
                // The refresh follows every add reply, whether it succeeded or not.
                _gantnerClient.SendGetDevicesRequest(Guid.NewGuid());
            });
        }

        private void _gantnerClient_ActivityHappened(object sender, ActivityHappenedEventArgs e)
        {
            // "<< " marks replies from the client and ">> " marks requests sent through it.
            string activity = (e.IsResponse ? "<< " : ">> ") + e.Activity;
            OnUiThread(delegate { Log(activity); });
        }

        private void _gantnerClient_ErrorOccurred(object sender, ErrorOccuredEventArgs e)
        {
            string error = e.Error;
            OnUiThread(delegate { Log(error); });
        }

        private void cmdRefresh_Click(object sender, EventArgs e)
        {
            _gantnerClient.SendGetDevicesRequest(Guid.NewGuid());
        }

        private void cmdAdd_Click(object sender, EventArgs e)
        {
            if (txtDeviceId.Text.Trim().Length == 0 || txtIpAddress.Text.Trim().Length == 0)
            {
                MessageBox.Show("Enter the device id and its IP address.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only emptiness of the trimmed id and IP is checked. The port comes from nudPort,
            // which limits it to 0 through 65535.
            _gantnerClient.SendAddDeviceRequest(Guid.NewGuid(), txtDeviceId.Text.Trim(), (ManagedDeviceType)cboDeviceType.SelectedItem, txtIpAddress.Text.Trim(), (int)nudPort.Value);
        }

        private void cmdStart_Click(object sender, EventArgs e)
        {
            SendForSelected(_gantnerClient.SendStartDeviceRequest);
        }

        private void cmdStop_Click(object sender, EventArgs e)
        {
            SendForSelected(_gantnerClient.SendStopDeviceRequest);
        }

        private void cmdRemove_Click(object sender, EventArgs e)
        {
            string deviceId = SelectedDeviceId();
            // SendForSelected reads the selection again after the prompt. If the list is redrawn
            // while the box is open, ShowDevices reselects the same id, so the same device is
            // acted on.
            if (deviceId != null && MessageBox.Show("Remove device " + deviceId + "?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                SendForSelected(_gantnerClient.SendRemoveDeviceRequest);
            }
        }

        /// <summary>
        /// Sends the request for the selected device, then asks for the list again so the new
        /// state is shown.
        /// </summary>
        private void SendForSelected(Action<Guid, string> request)
        {
            string deviceId = SelectedDeviceId();
            if (deviceId == null)
            {
                MessageBox.Show("Select a device first.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            request(Guid.NewGuid(), deviceId);
            // The get-devices request goes out right after the action without waiting for its
            // reply, so the list can show the old state until a later DevicesListChanged arrives.
            _gantnerClient.SendGetDevicesRequest(Guid.NewGuid());
        }

        private void frmConfiguration_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Null when InitializeMe was never called, in which case there is nothing to
            // unsubscribe.
            if (_gantnerClient != null)
            {
                _gantnerClient.DevicesListChanged -= _gantnerClient_DevicesListChanged;
                _gantnerClient.AddDeviceResponse -= _gantnerClient_AddDeviceResponse;
                _gantnerClient.ActivityHappened -= _gantnerClient_ActivityHappened;
                _gantnerClient.ErrorOccurred -= _gantnerClient_ErrorOccurred;
            }
        }

        private void InitializeComponent()
        {
            this.lvDevices = new ListView();
            this.colDeviceId = new ColumnHeader();
            this.colDeviceType = new ColumnHeader();
            this.colLocation = new ColumnHeader();
            this.colPort = new ColumnHeader();
            this.colState = new ColumnHeader();
            this.cmdRefresh = new Button();
            this.cmdStart = new Button();
            this.cmdStop = new Button();
            this.cmdRemove = new Button();
            this.grpAdd = new GroupBox();
            this.lblDeviceId = new Label();
            this.txtDeviceId = new TextBox();
            this.lblDeviceType = new Label();
            this.cboDeviceType = new ComboBox();
            this.lblIpAddress = new Label();
            this.txtIpAddress = new TextBox();
            this.lblPort = new Label();
            this.nudPort = new NumericUpDown();
            this.cmdAdd = new Button();
            this.txtActivity = new TextBox();
            this.cmdClose = new Button();
            this.grpAdd.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
            this.SuspendLayout();
            //
            // lvDevices
            //
            this.lvDevices.Columns.AddRange(new ColumnHeader[] { this.colDeviceId, this.colDeviceType, this.colLocation, this.colPort, this.colState });
            this.lvDevices.FullRowSelect = true;
            this.lvDevices.HideSelection = false;
            this.lvDevices.Location = new Point(12, 12);
            this.lvDevices.MultiSelect = false;
            this.lvDevices.Name = "lvDevices";
            this.lvDevices.Size = new Size(520, 180);
            this.lvDevices.TabIndex = 0;
            this.lvDevices.View = View.Details;
            this.colDeviceId.Text = "Device Id";
            this.colDeviceId.Width = 130;
            this.colDeviceType.Text = "Type";
            this.colDeviceType.Width = 100;
            this.colLocation.Text = "IP Address";
            this.colLocation.Width = 110;
            this.colPort.Text = "Port";
            this.colPort.Width = 60;
            this.colState.Text = "State";
            this.colState.Width = 100;
            //
            // cmdRefresh, cmdStart, cmdStop, cmdRemove
            //
            this.cmdRefresh.Location = new Point(540, 12);
            this.cmdRefresh.Name = "cmdRefresh";
            this.cmdRefresh.Size = new Size(80, 25);
            this.cmdRefresh.TabIndex = 1;
            this.cmdRefresh.Text = "&Refresh";
            this.cmdRefresh.Click += new EventHandler(this.cmdRefresh_Click);
            this.cmdStart.Location = new Point(540, 43);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new Size(80, 25);
            this.cmdStart.TabIndex = 2;
            this.cmdStart.Text = "&Start";
            this.cmdStart.Click += new EventHandler(this.cmdStart_Click);
            this.cmdStop.Location = new Point(540, 74);
            this.cmdStop.Name = "cmdStop";
            this.cmdStop.Size = new Size(80, 25);
            this.cmdStop.TabIndex = 3;
            this.cmdStop.Text = "S&top";
            this.cmdStop.Click += new EventHandler(this.cmdStop_Click);
            this.cmdRemove.Location = new Point(540, 105);
            this.cmdRemove.Name = "cmdRemove";
            this.cmdRemove.Size = new Size(80, 25);
            this.cmdRemove.TabIndex = 4;
            this.cmdRemove.Text = "Re&move";
            this.cmdRemove.Click += new EventHandler(this.cmdRemove_Click);
            //
            // grpAdd
            //
            this.grpAdd.Controls.AddRange(new Control[] { this.lblDeviceId, this.txtDeviceId, this.lblDeviceType, this.cboDeviceType, this.lblIpAddress, this.txtIpAddress, this.lblPort, this.nudPort, this.cmdAdd });
            this.grpAdd.Location = new Point(12, 200);
            this.grpAdd.Name = "grpAdd";
            this.grpAdd.Size = new Size(608, 75);
            this.grpAdd.TabIndex = 5;
            this.grpAdd.TabStop = false;
            this.grpAdd.Text = "Add device";
            this.lblDeviceId.AutoSize = true;
            this.lblDeviceId.Location = new Point(8, 20);
            this.lblDeviceId.Text = "Device Id";
            this.txtDeviceId.Location = new Point(8, 40);
            this.txtDeviceId.Name = "txtDeviceId";
            this.txtDeviceId.Size = new Size(140, 21);
            this.txtDeviceId.TabIndex = 0;
            this.lblDeviceType.AutoSize = true;
            this.lblDeviceType.Location = new Point(156, 20);
            this.lblDeviceType.Text = "Type";
            this.cboDeviceType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboDeviceType.Location = new Point(156, 40);
            this.cboDeviceType.Name = "cboDeviceType";
            this.cboDeviceType.Size = new Size(120, 21);
            this.cboDeviceType.TabIndex = 1;
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new Point(284, 20);
            this.lblIpAddress.Text = "IP Address";
            this.txtIpAddress.Location = new Point(284, 40);
            this.txtIpAddress.Name = "txtIpAddress";
            this.txtIpAddress.Size = new Size(120, 21);
            this.txtIpAddress.TabIndex = 2;
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new Point(412, 20);
            this.lblPort.Text = "Port";
            this.nudPort.Location = new Point(412, 40);
            this.nudPort.Maximum = 65535;
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new Size(80, 21);
            this.nudPort.TabIndex = 3;
            this.cmdAdd.Location = new Point(520, 38);
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.Size = new Size(80, 25);
            this.cmdAdd.TabIndex = 4;
            this.cmdAdd.Text = "&Add";
            this.cmdAdd.Click += new EventHandler(this.cmdAdd_Click);
            //
            // txtActivity
            //
            this.txtActivity.Location = new Point(12, 283);
            this.txtActivity.Multiline = true;
            this.txtActivity.Name = "txtActivity";
            this.txtActivity.ReadOnly = true;
            this.txtActivity.ScrollBars = ScrollBars.Both;
            this.txtActivity.Size = new Size(608, 150);
            this.txtActivity.TabIndex = 6;
            this.txtActivity.WordWrap = false;
            //
            // cmdClose
            //
            this.cmdClose.DialogResult = DialogResult.Cancel;
            this.cmdClose.Location = new Point(540, 441);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new Size(80, 25);
            this.cmdClose.TabIndex = 7;
            this.cmdClose.Text = "&Close";
            //
            // frmConfiguration
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new Size(632, 476);
            this.Controls.AddRange(new Control[] { this.lvDevices, this.cmdRefresh, this.cmdStart, this.cmdStop, this.cmdRemove, this.grpAdd, this.txtActivity, this.cmdClose });
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConfiguration";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Gantner Configuration";
            this.FormClosed += new FormClosedEventHandler(this.frmConfiguration_FormClosed);
            this.grpAdd.ResumeLayout(false);
            this.grpAdd.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
