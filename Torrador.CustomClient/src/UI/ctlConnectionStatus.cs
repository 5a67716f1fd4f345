/*
 * Shows a communicator's connection state and message traffic on a General tab, and lets the user
 * change stored file paths and the client culture on a Settings tab. Assigning CommunicatorStatus
 * refreshes every General-tab value through five private setters, and most of them branch on
 * whether the status is Connected. The Settings labels and culture list are filled once, from
 * registry values read through Utility, when the control is built. Each Change button confirms,
 * for devices files validates the chosen file, writes the registry and then calls
 * Application.Exit. The Repair and Log buttons only raise events for the hosting form.
 */
using System;
using System.Windows.Forms;

using Torrador.Win.DeviceHandling.Comms;
using Torrador.CustomClient.Configuration;
using System.Globalization;

namespace Torrador.CustomClient.UI
{
    //----------------------------------------------------------------------------------------------------------------
    //----------------------------------------------------------------------------------------------------------------
    public partial class ctlConnectionStatus : UserControl
    {
        //............................................................................................................
        public ctlConnectionStatus()
        {
            // InitializeComponent must run first: the network image and displayDevicesSummary
            // write to controls that it creates, and those fields are null until it has run.
            this.InitializeComponent();

            this.picNetwork.Image = Icons.network24;
            // Settings are read from the registry only here; later edits on the Settings tab don't
            // refresh these labels, because each successful edit exits the application.
            displayDevicesSummary();
        }

        //............................................................................................................
        CommunicatorStatus m_CommunicatorStatus = new CommunicatorStatus();
        /// <summary>
        /// The getter returns the last assigned status, or a freshly built CommunicatorStatus if
        /// none has been assigned. The field must be assigned before the five setters run, because
        /// SetConnectionRemote, SetConnectionDuration and SetTraffic read values from
        /// m_CommunicatorStatus as well as from their parameter.
        /// </summary>
        public CommunicatorStatus CommunicatorStatus
        {
            get { return m_CommunicatorStatus; }
            set
            {
                m_CommunicatorStatus = value;
                this.SetConnectionStatus(m_CommunicatorStatus);
                this.SetConnectionQuality(m_CommunicatorStatus);
                this.SetConnectionDuration(m_CommunicatorStatus);
                this.SetConnectionRemote(m_CommunicatorStatus);
                this.SetTraffic(m_CommunicatorStatus);
            }
        }

        //............................................................................................................
        public void SetFileCommunicator( string inputfile, string outputfile )
        {
            // Only this method fills the input and output file labels; the other communicator
            // setters change just the type label.
            this.lblConnectionType.Text = Strings.COMMUNICATORTYPE_FILE;
            this.lblInputFile.Text = inputfile;
            this.lblOutputFile.Text = outputfile;
        }

        //............................................................................................................
        public void SetVcComCommunicator(VcComSessionCommunicator communicator)
        {
            // Only the connection type label changes; the file labels keep whatever text they
            // already held.
            this.lblConnectionType.Text = Strings.COMMUNICATORTYPE_VCCOM;
        }

        //............................................................................................................
        public void SetMessagingServiceCommunicator(Torrador.Win.DeviceHandling.Comms.CommunicatorBase communicator)
        {
            // This label text is a fixed literal, so it reads the same under every culture.
            this.lblConnectionType.Text = "MESSAGING";
        }

        //............................................................................................................
        private void SetConnectionStatus(CommunicatorStatus status)
        {
            // The text and the icon are both looked up from the same ConnectionStatus value, so
            // they always describe the same state.
            this.lblConnectionStatus.Text = ResourceHelper.ConnectionStatusToString(status.ConnectionStatus);
            this.picConnectionStatus.Image = ResourceHelper.ConnectionStatusToImage(status.ConnectionStatus);
        }

        //............................................................................................................
        private void SetConnectionRemote(CommunicatorStatus status)
        {
            // Starts empty so that the VcCom branch can append to it; if ConnectTo holds no
            // entries, the label ends up blank.
            string connectedto = string.Empty;

            // Any state other than Connected shows the not-connected text, whatever the
            // communication method.
            if (m_CommunicatorStatus.ConnectionStatus != ConnectionStatus.Connected)
            {
                connectedto = Strings.SERVERPROGRAM_NOTCONNECTED;
            }
            else
            {
                // The branch is chosen by the configured communication method, not by the status:
                // VcCom lists the ConnectTo entries, and every other method shows ServerProgram.
                if (Torrador.CustomClient.Configuration.AppConfiguration.CommunicationMethod == Constants.VcCom)
                {
                    foreach (object o in status.ConnectTo)
                    {
                        // Each entry is converted with Convert.ToString and followed by three
                        // spaces, so entries A and B give "A   B   ", including the trailing
                        // spaces.
                        connectedto = connectedto + Convert.ToString(o) + "   ";
                    }
                }
                else
                {
                    // An empty ServerProgram shows the unknown-server text instead of an empty
                    // label.
                    if (m_CommunicatorStatus.ServerProgram == string.Empty)
                    {
                        connectedto = Strings.SERVERPROGRAM_UNKNOWN;
                    }
                    else
                    {
                        connectedto = m_CommunicatorStatus.ServerProgram;
                    }
                }


            }

            this.lblConnectedTo.Text = connectedto;
        }

        //............................................................................................................
        private void SetConnectionQuality(CommunicatorStatus status)
        {
            // The index is read in both states, but its value is only used on the Connected
            // branch.
            int performance = status.PerformanceIndex;

            if (status.ConnectionStatus == ConnectionStatus.Connected)
            {
                this.lblConnectionQuality.Text = ResourceHelper.PerformanceIndexToString(performance, true);
                this.picConnectionQuality.Image = ResourceHelper.PerformanceIndexToImage(performance);
            }
            else
            {
                this.lblConnectionQuality.Text = Strings.PERFORMANCE_DISCONNECTED;
                // When not connected, the icon for index 0 is shown whatever PerformanceIndex
                // holds. For example, a Disconnected status with index 80 still gets the index-0
                // image.
                this.picConnectionQuality.Image = ResourceHelper.PerformanceIndexToImage(0);
            }
        }

        //............................................................................................................
        private void SetConnectionDuration(CommunicatorStatus status)
        {
            // Any exception raised while formatting is caught and ignored, so the label keeps its
            // previous text.
            try
            {
                if (status.ConnectionStatus == ConnectionStatus.Connected)
                {
                    // TimeConnected is formatted by ResourceHelper as hours and minutes.
                    this.lblConnectionDuration.Text =
                        ResourceHelper.GetTimeSpanInHoursAndMinutes(this.m_CommunicatorStatus.TimeConnected);
                }
                else
                {
                    this.lblConnectionDuration.Text = Strings.STATUS_TIMECONNECTED_NONE;
                }
            }
            catch (Exception e)
            {
            }
        }

        //............................................................................................................
        private void SetTraffic(CommunicatorStatus status)
        {
            // When connected, the real counts and last-message times are shown; in any other
            // state, all four labels are reset.
            if (status.ConnectionStatus == ConnectionStatus.Connected)
            {
                try
                {
                    this.lblMessagesSent.Text = this.m_CommunicatorStatus.MessagesSent.ToString();
                    this.lblMessagesReceived.Text = this.m_CommunicatorStatus.MessagesReceived.ToString();


                    // The last-sent time is shown only when at least one message was sent. With a
                    // count of 0, the LastMessageSent value is ignored and the never-sent text
                    // appears.
                    if (this.m_CommunicatorStatus.MessagesSent > 0)
                    {
                        // ToLongTimeString uses the current culture's long time pattern and leaves
                        // out the date.
                        this.lblLastMessageSent.Text =
                            this.m_CommunicatorStatus.LastMessageSent.ToLongTimeString();
                    }
                    else
                    {
                        this.lblLastMessageSent.Text = Strings.MESSAGESENT_NEVER;
                    }

                    // The same rule applies on the receiving side: a count of 0 shows the
                    // never-received text.
                    if (this.m_CommunicatorStatus.MessagesReceived > 0)
                    {
                        this.lblLastMessageReceived.Text =
                            this.m_CommunicatorStatus.LastMessageReceived.ToLongTimeString();
                    }
                    else
                    {
                        this.lblLastMessageReceived.Text = Strings.MESSAGERECEIVED_NEVER;
                    }

                }
                catch (Exception e)
                {
                }
            }
            else
            {
                try
                {
                    // Resetting to "0" and the never texts keeps figures from an earlier
                    // connection from staying on screen after a disconnect.
                    this.lblMessagesSent.Text = "0";
                    this.lblMessagesReceived.Text = "0";
                    this.lblLastMessageSent.Text = Strings.MESSAGESENT_NEVER;
                    this.lblLastMessageReceived.Text = Strings.MESSAGERECEIVED_NEVER;
                }
                catch (Exception e)
                {
                }
            }
        }

        #region File Handling
        //............................................................................................................
        public event RequestRepairHandler OnRequestRepair;
        /// <summary>
        /// Raises OnRequestRepair with no arguments. The null check makes a click with no
        /// subscriber do nothing; invoking a null delegate would throw a NullReferenceException.
        /// </summary>
        private void cmdRepair_Click(object sender, EventArgs e)
        {
            if ( this.OnRequestRepair != null )
                this.OnRequestRepair();
        }

        //............................................................................................................
        public event RequestLogHandler OnRequestLog;
        /// <summary>
        /// Works the same way as cmdRepair_Click, raising OnRequestLog instead.
        /// </summary>
        private void cmdLog_Click(object sender, EventArgs e)
        {
            if ( this.OnRequestLog != null )
                this.OnRequestLog();
        }
        #endregion

        /// <summary>
        /// Activity event for groupbox  . 
        /// </summary>
        private void grpActivity_Enter(object sender, EventArgs e)
        {

        }

        private void displayDevicesSummary()
        {
            if (Utility.DoesDevicesFileFullNameExistInRegistry())
            {
                lblDevicesFileFullName.Text = Utility.GetConfiguredDevicesFileFullName();
                if (!Utility.IsDevicesFileFullNameValidInRegistry())
                    lblDevicesFileFullName.ForeColor = System.Drawing.Color.Red;

            }
            else
                lblDevicesFileFullName.Text = "<none>";

            // Follows the same three-state pattern for the second devices file.
            if (Utility.DoesGantnerDevicesFileFullNameExistInRegistry())
            {
                lblGantnerConfigFile.Text = Utility.GetGantnerConfiguredDevicesFileFullName();
                if (!Utility.IsGantnerDevicesFileFullNameValidInRegistry())
                    lblGantnerConfigFile.ForeColor = System.Drawing.Color.Red;
            }
            else
                lblGantnerConfigFile.Text = "<none>";

            // Follows the same three-state pattern for the log file path.
            if (Utility.DoesLogFileFullNameExistInRegistry())
            {
                lblLogFile.Text = Utility.GetLogFileFullNameFromRegistry();
                if (!Utility.IsLogFileFullNameValidInRegistry())
                    lblLogFile.ForeColor = System.Drawing.Color.Red;

            }
            else
                lblLogFile.Text = "<none>";

            // Clearing the list before filling it keeps items from being added twice.
            // DisplayMember makes the combo box show each CultureItem's DisplayName rather than
            // its ToString.
            cmbLocalization.Items.Clear();
            cmbLocalization.DisplayMember = "DisplayName";
            // AllCultures returns every culture known to the system, neutral and specific, and
            // each one becomes one item.
            foreach (var cultureInfo in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                var cultureItem = new CultureItem();
                cultureItem.CultureInfo = cultureInfo;
                // For example, fr-FR is listed as "fr-FR (French (France))".
                cultureItem.DisplayName = string.Format("{0} ({1})", cultureInfo.Name, cultureInfo.EnglishName);
                cmbLocalization.Items.Add(cultureItem);
            }

            var currentCultureName = Utility.GetClientCulture();

            // The stored name is compared with each culture's Name, ignoring case, and the first
            // match is selected. If nothing matches, nothing is selected, which
            // btnLocalization_Click checks for.
            foreach (var item in cmbLocalization.Items)
            {
                var cultureItem = item as CultureItem;
                // The as-cast skips any item that is not a CultureItem instead of throwing.
                if (cultureItem != null && string.Equals(cultureItem.CultureInfo.Name, currentCultureName,StringComparison.InvariantCultureIgnoreCase))
                {
                    cmbLocalization.SelectedItem = item;
                    break;
                }
            }

        }

        private void btnChangeDevices_Click(object sender, EventArgs e)
        {
            // The user must confirm before anything else happens; answering No returns at once.
            if (System.Windows.Forms.MessageBox.Show(Strings.MSG_DEVICES_FILE_EDIT_ALERT, Strings.MSG_TITLE_DEVICES_FILE_EDIT_ALERT, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                return;

            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.InitialDirectory = Utility.GetConfiguredDevicesFileFullName();
            dlg.Filter = "xml files (*.xml)|*.xml";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            if ( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
            {
                string filename = dlg.FileName;
                // If the chosen file does not exist, an error is shown and the registry is left
                // unchanged.
                if (!System.IO.File.Exists(filename))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_NOREAD, filename), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                // The whole file is read as text and the text, not the path, is handed to the
                // parser. Reading happens outside the try below, so a read error is not reported
                // through the invalid-file message.
                string data = System.IO.File.ReadAllText(filename);
                try
                {
                    // The parsed result is discarded; all that matters is whether parsing throws,
                    // since an exception stops the handler before the registry is written.
                    ConfigurationController.GetConfiguredDevices(data, true);       // verify new file before using it
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_INVALID, ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                try
                {
                    // The registry is written only after validation has passed, and the exit is
                    // reached only if that write does not throw.
                    Utility.SetDevicesFileInRegistry(filename);
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_SUCCESS, filename), Strings.SUCCESS, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    // MessageBox.Show is modal, so the application exits only after the user
                    // closes the success message.
                    Application.Exit();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_SAVE_FAILURE, ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }


        /// <summary>
        /// Follows the same confirm, check, validate, save and exit sequence as
        /// btnChangeDevices_Click. Here ConfigurationStore.GetDevices validates the file path, and
        /// reading the file sits inside the try, so read errors show the invalid-file message.
        /// </summary>
        private void btnGantnerConfigFile_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Strings.MSG_GANTNER_FILE_EDIT_ALERT, Strings.MSG_TITLE_GANTNER_DEVICES_FILE_EDIT_ALERT, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                return;

            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.InitialDirectory = Utility.GetGantnerConfiguredDevicesFileFullName();
            dlg.Filter = "xml files (*.xml)|*.xml";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = dlg.FileName;
                if (!System.IO.File.Exists(filename))
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_NOREAD, filename), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    string data = System.IO.File.ReadAllText(filename);
                    Torrador.Win.DeviceHandling.Gantner.ConfigurationStore.GetDevices(filename);       // verify new file before using it
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_INVALID, ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                try
                {
                    // As with the other devices file, the registry is written only after
                    // validation succeeds, and the application exits only if the write succeeds.
                    Utility.SetGantnerDevicesFileInRegistry(filename);
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_SUCCESS, filename), Strings.SUCCESS, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    Application.Exit();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Strings.MSG_DEVICES_FILE_EDIT_SAVE_FAILURE, ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The chosen log file is not validated: any file picked in the dialog is saved. Cancelling
        /// the dialog instead offers to clear an existing path.
        /// </summary>
        private void btnLogFile_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(Strings.MSG_LOGFILE_ALERT, "Custom Client - Alert", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                return;

            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.InitialDirectory = Utility.GetLogFileFullNameFromRegistry();
            dlg.Filter = "All files (*.*)|*.*";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filename = dlg.FileName;
                
                try
                {
                    Utility.SetLogFileInRegistry(filename);
                    System.Windows.Forms.MessageBox.Show("Setting saved successfully", Strings.SUCCESS, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    Application.Exit();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Error saving: {0}", ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                // The && short-circuits, so the clear prompt appears only when a log path is
                // already stored.
                if (Utility.ContainsData(Utility.GetLogFileFullNameFromRegistry()) && 
                    System.Windows.Forms.MessageBox.Show("Do you want to clear out the log file path?", "File Path", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    try
                    {
                        // Clearing stores an empty path and then exits, just like the save branch.
                        Utility.SetLogFileInRegistry("");
                        System.Windows.Forms.MessageBox.Show("Setting saved successfully", Strings.SUCCESS, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("Error saving: {0}", ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void btnLocalization_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when the stored culture matched no item and the user has not
            // picked one.
            if (cmbLocalization.SelectedItem == null)
            {
                MessageBox.Show("No item selected", "Error");
                return;
            }

            try
            {
                // The saved value is CultureInfo.Name, for example "fr-FR". That is the same
                // property the load compares against, so the saved culture is selected again the
                // next time the control is built.
                Utility.SaveClientCultureInRegistry((cmbLocalization.SelectedItem as CultureItem).CultureInfo.Name);
                System.Windows.Forms.MessageBox.Show("Setting saved successfully", Strings.SUCCESS, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                // Exits only after a successful save; on failure the error is shown and the
                // application keeps running.
                Application.Exit();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error saving: {0}", ex.Message), Strings.FAILURE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }

    }
}
