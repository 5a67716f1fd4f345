/*
 * Lets the user pick and edit the device entries that the client saves to its devices file, and
 * test them. Configure builds a list of DeviceData entries: one for each type that derives
 * directly from Device, plus extra entries for multi-device instances that are already configured.
 * It then binds that list to the list box. Only one ctlEditDevice editor sits in the panel at a
 * time, and it belongs to _currentDevice. Every action that leaves that device, such as selecting
 * another, adding, testing or saving, first has the editor push its values back, and it stops if
 * they are invalid. Save checks parent and duplicate Ids, writes XML to the devices file, and then
 * exits the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.UI;

namespace Torrador.CustomClient.UI
{
    public class frmEditDevices : Form
    {
        /// <summary>
        /// Devices read from the current configuration, as passed to Configure. Each entry is
        /// matched against these to decide whether it starts enabled.
        /// </summary>
        private DeviceCollection _enabledDevices;
        /// <summary>
        /// The list shown in listBox1. Because it is the list box's data source, entries added here
        /// show up without any other step.
        /// </summary>
        BindingList<DeviceData> _availableDevices;
        /// <summary>
        /// The entry whose editor is currently in pnlDeviceEdit. Selection changes compare against
        /// it to decide whether the editor must be swapped.
        /// </summary>
        DeviceData _currentDevice;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnEditor;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.GroupBox grpDeviceEdit;
        private System.Windows.Forms.Panel pnlDeviceEdit;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnAddDevice;

        public frmEditDevices()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called after construction and before the form is shown. If no entries are found,
        /// nothing is selected and the edit panel stays empty.
        /// </summary>
        public void Configure(DeviceCollection enabledDeviecs)
        {
            _enabledDevices = enabledDeviecs;

            List<DeviceData> availableDevices = new List<DeviceData>();
            // Every type in the assembly that defines Device is considered. Only types whose
            // immediate base type is named "Device" get an entry, so deeper subclasses are skipped
            // here.
            foreach (Type type in Assembly.GetAssembly(typeof(Device)).GetTypes())
            {
                // This one named type is hidden unless the configured communication method equals
                // the messaging-service constant.
                if (type.Name == "OciusWindowless" && Torrador.CustomClient.Configuration.AppConfiguration.CommunicationMethod != CustomClient.Constants.MessagingService)
                {
                    continue;
                }
                if (type.BaseType == null || type.BaseType.Name != "Device")
                {
                    continue;
                }

                DeviceData data = new DeviceData();
                // Pairs the type with the first configured device assignable to it. An entry with
                // no configured device stays disabled with a null Device.
                Device device = getEnabledDevice(type);
                data.DeviceType = type;
                data.Device = device;

                if (device != null)
                {
                    data.Enabled = true;
                }
                availableDevices.Add(data);
            }

            //  Go throught the devices in the list and create devices for missing multisensor devices present in the configuration file
            foreach (Device device in _enabledDevices)
            {
                // A configured multi-device can have several instances of one type. The loop below
                // adds an entry for each instance whose Id is not yet held by an entry of a
                // matching type. For example, instances with Ids 4 and 7 of the same type yield
                // the first-loop entry holding Id 4, plus a new entry for Id 7.
                if (typeof(IMultiDevice).IsAssignableFrom(device.GetType()))
                {
                    bool addDevice = false;
                    foreach (DeviceData data in availableDevices)
                    {
                        if (data.DeviceType.IsAssignableFrom(device.GetType()))
                        {
                            if (data.Device.DeviceId == device.DeviceId)
                            {
                                addDevice = true;
                                break;
                            }
                        }
                    }
                    if (!addDevice)
                    {
                        DeviceData newDeviceData = new DeviceData();
                        // Stores the ancestor directly below Device, not the concrete type, so
                        // that it matches the kind of type the first loop records.
                        newDeviceData.DeviceType = GetDeviceType(device.GetType());
                        newDeviceData.Device = device;
                        newDeviceData.Enabled = true;
                        availableDevices.Add(newDeviceData);
                    }
                }
            }

            // Sorts by name so the list order does not depend on reflection order or on where
            // multi-device entries were appended.
            availableDevices.Sort(delegate (DeviceData d1, DeviceData d2) { return d1.DeviceName.CompareTo(d2.DeviceName); });

            _availableDevices = new BindingList<DeviceData>(availableDevices);
            listBox1.DisplayMember = "DeviceName";

            // Starts on the first sorted entry. Its editor is added directly, because the panel is
            // still empty at this point.
            if (_availableDevices.Count > 0)
            {
                _currentDevice = _availableDevices[0];
                fillDeviceListBox();
                SelectDeviceInListBox(_currentDevice);
                ShowDeviceProperties(_currentDevice);
            }
        }

        private void fillDeviceListBox()
        {
            // Clearing the source first makes the list box rebind from scratch when the list is
            // assigned again.
            listBox1.DataSource = null;
            listBox1.DisplayMember = "DeviceName";

            listBox1.DataSource = _availableDevices;

        }

        /// <summary>
        /// Finds the row for an entry. Rows must have the same DeviceType. If both are enabled,
        /// their DeviceIds must also match. If both are disabled, the first row of that type
        /// matches. If nothing matches, the current selection is left as it is.
        /// </summary>
        private void SelectDeviceInListBox(DeviceData data)
        {
            int listBoxIndex = -1;
            for (int index = 0; index < listBox1.Items.Count; index++)
            {
                object item = listBox1.Items[index];
                if (item is DeviceData)
                {
                    DeviceData deviceData = item as DeviceData;

                    if (deviceData.DeviceType == data.DeviceType)
                    {
                        if (data.Enabled && deviceData.Enabled)
                        {
                            if(data.Device.DeviceId == deviceData.Device.DeviceId)
                            {
                                listBoxIndex = index;
                                break;
                            }
                        }
                        else if (!data.Enabled && !deviceData.Enabled)
                        {
                            listBoxIndex = index;
                            break;
                        }
                    }
                }
            }

            if (listBoxIndex > -1)
            {
                listBox1.SelectedIndex = listBoxIndex;
            }
        }

        /// <summary>
        /// Returns the first configured device that is an instance of t or of a subclass of it, or
        /// null if there is none.
        /// </summary>
        private Device getEnabledDevice(Type t)
        {
            foreach (Device device  in _enabledDevices)
            {
                if (t.IsAssignableFrom(device.GetType()))
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the raw text editor. If it returns OK, this form closes without saving its own
        /// list.
        /// </summary>
        private void btnEditor_Click(object sender, EventArgs e)
        {
            using (frmEditDevicesText frm = new frmEditDevicesText())
            {
                frm.Configure();
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// By the time this runs, the selection has already moved, so the validation below checks
        /// the editor that still shows the previous device.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0)
                return;

            DeviceData d = listBox1.SelectedItem as DeviceData;
            if (_currentDevice != d)
            {
                if (ValidateDeviceProperties())
                {
                    _currentDevice = d;
                    RemoveCurrentDeviceProperties();
                    ShowDeviceProperties(_currentDevice);
                }
                else
                {
                    // Moves the selection back when the editor's values are invalid. That raises
                    // this handler again with the old item, which now equals _currentDevice and so
                    // does nothing.
                    SelectDeviceInListBox(_currentDevice);
                }
            }
        }

        /// <summary>
        /// Asks the single editor in the panel to write its values into the device. A null result
        /// means they were rejected. With an empty panel there is nothing to keep, so the result is
        /// true.
        /// </summary>
        private bool preserveCurrentDeviceData()
        {
            if (pnlDeviceEdit.Controls.Count > 0)
            {
                ctlEditDevice currentPropControl = pnlDeviceEdit.Controls[0] as ctlEditDevice;
                if (currentPropControl.RefreshDeviceData() == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unhooks the Id-change handler before disposing, so the discarded editor no longer
        /// triggers list refreshes.
        /// </summary>
        private void RemoveCurrentDeviceProperties()
        {
            if (pnlDeviceEdit.Controls.Count > 0)
            {
                ctlEditDevice currentPropControl = pnlDeviceEdit.Controls[0] as ctlEditDevice;
                currentPropControl.OnDeviceIdChanged -= Device_OnDeviceIdChanged;
                pnlDeviceEdit.Controls.Remove(currentPropControl);
                currentPropControl.Dispose();
                currentPropControl = null;
            }
        }

        /// <summary>
        /// The order is: push the editor's values, check that parents exist, check for duplicate
        /// Ids, build the XML, validate it, write the file, and exit. Any failed step shows a
        /// message and returns before the file is touched.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!ValidateDeviceProperties())
                return;

            foreach(DeviceData d in _availableDevices)
            {
                // A ParentDeviceId of 0 or less means no parent. Otherwise another enabled entry
                // must carry that Id. For example, an entry with Id 5 and ParentDeviceId 3 needs a
                // different enabled entry with Id 3.
                if(d.Enabled && d.Device.ParentDeviceId > 0)
                {
                    bool found = false;
                    for(int index = 0; index < _availableDevices.Count; index++)
                    {
                        DeviceData temp = _availableDevices[index];
                        if(temp.Enabled && (temp.Device.DeviceId == d.Device.ParentDeviceId) && (temp != d))
                        {
                            found = true;
                            break;
                        }
                    }

                    if(!found)
                    {
                        MessageBox.Show(String.Format("Invalid Parent Device Id. Device {1}({2}) points to a parent device {0} which doesn't exist.", d.Device.ParentDeviceId, d.Device.DeviceId, d.Device.DeviceName), "Invalid Parent Device Id");
                        return;
                    }
                }
            }

            // Compares each enabled entry with every other enabled entry. The first pair found
            // with equal Ids, for example two entries both with Id 2, stops the save.
            foreach (DeviceData d in _availableDevices)
            {
                if(d.Enabled)
                {
                    int deviceId = d.Device.DeviceId;
                    DeviceData dFound = null;
                    for(int index = 0; index < _availableDevices.Count; index ++)
                    {
                        DeviceData temp = _availableDevices[index];
                        if(temp.Enabled)
                        {
                            if(temp != d)
                            {
                                if(d.Device.DeviceId == temp.Device.DeviceId)
                                {
                                    dFound = temp;
                                    break;
                                }

                            }
                        }
                    }

                    if(dFound != null)
                    {
                        MessageBox.Show(String.Format("Device '{0}' and '{1}' have both similar device Id of '{2}'.", d.Device.DeviceName, dFound.Device.DeviceName, deviceId), "Duplicate Device Ids");
                        return;
                    }
                }
            }


            string contents = GenerateDeviceXML();

            string errors = Utility.ValidateXML(contents);

            if (!string.IsNullOrEmpty(errors))
            {
                MessageBox.Show("An error occured while validating XML generated. Cannot continue." + Environment.NewLine + errors, "Invalid XML");
                return;
            }

            System.IO.File.WriteAllText(Utility.GetDevicesFileName(), contents);
            MessageBox.Show("New settings saved successfully. Application will now exit. Please start the application for new settings to take effect", "Settings Saved");
            Application.Exit();
        }

        /// <summary>
        /// Writes one element per enabled entry, named after DeviceName and carrying Id and Driver
        /// attributes, plus ParentId when it is above 0. Disabled entries add nothing. Each
        /// writable public property becomes a child element holding the property's string value.
        /// </summary>
        private string GenerateDeviceXML()
        {
            string returnValue = "<Devices>";

            foreach (DeviceData d in _availableDevices)
            {
                string deviceTag = "";

                if (d.Enabled)
                {
                    deviceTag = "<" + d.Device.DeviceName + " Id='" + d.Device.DeviceId + "'  Driver='" + d.Device.DeviceDriver + "'";

                    if (d.Device.ParentDeviceId > 0)
                    {
                        deviceTag += " ParentId='" + d.Device.ParentDeviceId + "'";
                    }

                    deviceTag += ">";

                    PropertyInfo[] props = d.DeviceType.GetProperties();
                    string outputProperties = "";

                    foreach (PropertyInfo prop in props)
                    {
                        if (prop.CanWrite && prop.DeclaringType == prop.DeclaringType)
                        {
                            string val = Convert.ToString(prop.GetValue(d.Device, null));

                            // Line breaks become the two characters backslash and n, or backslash
                            // and r. SecurityElement.Escape then replaces <, >, &, quotes and
                            // apostrophes. For example, "a<b" followed by a newline is written as
                            // "a&lt;b\n".
                            val = val.Replace("\n", "\\n");
                            val = val.Replace("\r", "\\r");
                            outputProperties += "<" + prop.Name + ">" + System.Security.SecurityElement.Escape(val) + "</" + prop.Name + ">";
                        }
                    }

                    deviceTag += outputProperties;
                    deviceTag += "</" + d.Device.DeviceName + ">";
                }

                returnValue += deviceTag;
            }

            returnValue += "</Devices>";
            return returnValue;
        }

        /// <summary>
        /// Sets the group box caption to the name of the device whose editor was just added.
        /// </summary>
        private void pnlDeviceEdit_ControlAdded(object sender, ControlEventArgs e)
        {
            ctlEditDevice ctlDevice = e.Control as ctlEditDevice;
            if (ctlDevice == null)
                return;

            if (ctlDevice.DeviceData == null)
                return;

            grpDeviceEdit.Text = ctlDevice.DeviceData.Device.DeviceName;
        }

        /// <summary>
        /// Runs only for an enabled selection whose device implements IDriverTestable. The editor's
        /// values are pushed first so the test uses what is on screen.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            DeviceData d = listBox1.SelectedItem as DeviceData;
            if (d == null || !d.Enabled)
                return;

            IDriverTestable testable = d.Device as IDriverTestable;
            if (testable != null)
            {
                if (preserveCurrentDeviceData())
                {
                    try
                    {
                        testable.DeviceTest();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error occured while testing the device" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error");
                    }
                }
            }
        }

        /// <summary>
        /// The current editor is validated only when a row is selected, so adding still works from
        /// an empty list.
        /// </summary>
        private void btnAddDevice_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex > -1)
            {
                if (!ValidateDeviceProperties())
                {
                    return;
                }
            }

            DeviceData data = new DeviceData();
            Type deviceType = null;

            using (frmAddDevice frm = new frmAddDevice())
            {
                frm.Initialize(_availableDevices);
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                deviceType = frm.DeviceType;
            }

            //  Create device
            data.DeviceType = deviceType;
            // The new entry is appended to the bound list, so it appears in the list box but is
            // not selected.
            data.Device = Activator.CreateInstance(deviceType) as Device;

            _availableDevices.Add(data);
        }

        /// <summary>
        /// Walks up the base types until it reaches the one whose base is Device. For example, for
        /// C : B : Device, the walk goes from C to B and returns B. If Device is not in the chain,
        /// the loop runs out and returns null.
        /// </summary>
        private Type GetDeviceType(Type type)
        {
            Type t = type;
            for (; t != null; t = t.BaseType)
            {
                if (t.BaseType != null)
                {
                    if (t.BaseType == typeof(Device))
                    {
                        break;
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Fails when nothing is selected or when the editor rejects its values. Callers use this
        /// as the gate before leaving the current device.
        /// </summary>
        private bool ValidateDeviceProperties()
        {
            if (listBox1.SelectedIndex < 0)
                return false;

            if (!preserveCurrentDeviceData())
                return false;

            return true;
        }

        /// <summary>
        /// Adding the editor to the panel raises ControlAdded, which sets the group caption. Test
        /// is enabled only for an enabled device that implements IDriverTestable. The result is
        /// always true.
        /// </summary>
        private bool ShowDeviceProperties(DeviceData data)
        {
            ctlEditDevice ctlDeviceEdit = new ctlEditDevice();
            ctlDeviceEdit.OnDeviceIdChanged += Device_OnDeviceIdChanged;
            ctlDeviceEdit.SetDevice(data);
            ctlDeviceEdit.Dock = DockStyle.Fill;
            pnlDeviceEdit.Controls.Add(ctlDeviceEdit);

            if (data.Enabled)
            {
                if (data.Device is IDriverTestable)
                {
                    btnTest.Enabled = true;
                }
                else
                {
                    btnTest.Enabled = false;
                }
            }
            else
            {
                btnTest.Enabled = false;
            }
            return true;
        }

        /// <summary>
        /// An Id change alters the name shown in the list, so the bound rows are refreshed.
        /// </summary>
        private void Device_OnDeviceIdChanged(object sender, DeviceIdChangedEventArgs e)
        {
            updateListbox();
        }


        private void updateListbox()
        {
            int index = listBox1.SelectedIndex;
            // ResetBindings makes the list box re-read every entry's DeviceName.
            _availableDevices.ResetBindings();
            listBox1.SelectedIndex = index; // Mono's list box drops its selection on a reset, and Save then does nothing
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the list on the left, the editor group on the right, and the buttons along the
        /// bottom. Cancel has no handler and closes a modal dialog through its DialogResult alone.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnEditor = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpDeviceEdit = new System.Windows.Forms.GroupBox();
            this.pnlDeviceEdit = new System.Windows.Forms.Panel();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnAddDevice = new System.Windows.Forms.Button();
            this.grpDeviceEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnEditor
            // 
            this.btnEditor.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEditor.Location = new System.Drawing.Point(461, 12);
            this.btnEditor.Name = "btnEditor";
            this.btnEditor.Size = new System.Drawing.Size(104, 23);
            this.btnEditor.TabIndex = 6;
            this.btnEditor.Text = "Launch Editor";
            this.btnEditor.UseVisualStyleBackColor = true;
            this.btnEditor.Click += new System.EventHandler(this.btnEditor_Click);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(2, 62);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(220, 446);
            this.listBox1.TabIndex = 7;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Devices";
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(488, 522);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(77, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "&Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.Location = new System.Drawing.Point(406, 522);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(77, 23);
            this.btnSave.TabIndex = 11;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // grpDeviceEdit
            // 
            this.grpDeviceEdit.Controls.Add(this.pnlDeviceEdit);
            this.grpDeviceEdit.Location = new System.Drawing.Point(227, 57);
            this.grpDeviceEdit.Name = "grpDeviceEdit";
            this.grpDeviceEdit.Size = new System.Drawing.Size(345, 451);
            this.grpDeviceEdit.TabIndex = 12;
            this.grpDeviceEdit.TabStop = false;
            this.grpDeviceEdit.Text = "groupBox1";
            // 
            // pnlDeviceEdit
            // 
            this.pnlDeviceEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDeviceEdit.Location = new System.Drawing.Point(3, 16);
            this.pnlDeviceEdit.Name = "pnlDeviceEdit";
            this.pnlDeviceEdit.Size = new System.Drawing.Size(339, 432);
            this.pnlDeviceEdit.TabIndex = 10;
            this.pnlDeviceEdit.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.pnlDeviceEdit_ControlAdded);
            // 
            // btnTest
            // 
            this.btnTest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTest.Location = new System.Drawing.Point(6, 522);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(77, 23);
            this.btnTest.TabIndex = 13;
            this.btnTest.Text = "&Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnAddDevice
            // 
            this.btnAddDevice.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAddDevice.Location = new System.Drawing.Point(98, 522);
            this.btnAddDevice.Name = "btnAddDevice";
            this.btnAddDevice.Size = new System.Drawing.Size(100, 23);
            this.btnAddDevice.TabIndex = 14;
            this.btnAddDevice.Text = "&Add Device";
            this.btnAddDevice.UseVisualStyleBackColor = true;
            this.btnAddDevice.Click += new System.EventHandler(this.btnAddDevice_Click);
            // 
            // frmEditDevices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 557);
            this.Controls.Add(this.btnAddDevice);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.grpDeviceEdit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.btnEditor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEditDevices";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Devices";
            this.grpDeviceEdit.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
