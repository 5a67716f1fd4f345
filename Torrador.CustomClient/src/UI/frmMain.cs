/*
 * Hosts the system tray icon and its context menu on a hidden form, linking the running program's
 * communicator and devices to the status, log and device windows. The constructor creates those
 * child windows hidden and subscribes to message, link-test and status-change events. Each of
 * these events funnels into UpdateConnectionStatus, which refreshes the tooltip and icon and
 * compares against m_OldStatus to decide whether a balloon appears. Sent and received messages
 * also flash the icon, which timerPulse restores after one second. Device notifications raised on
 * other threads are marshalled onto the form's thread before a balloon is shown.
 */
using System;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.CustomClient.Configuration;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
    public class frmMain : System.Windows.Forms.Form
    {
        #region Components
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem connectionStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem communicationLogToolStripMenuItem;
        private System.Windows.Forms.Timer timerPulse;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem repairToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem devicesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        #endregion

        #region Class Vars
        /// <summary>
        /// Packet size, in the unit RequestTest takes, used by
        /// frmConnectionStatus_OnPerformanceTestRequested.
        /// </summary>
        private const int LINKTEST_PACKETSIZE = 1024;

        private CustomClientProgram m_CustomClientProgram = null;
        private frmConnectionStatus m_frmConnectionStatus = null;
        private frmCommunicationLog m_frmCommunicationLog = null;
        private frmDevices m_frmDevices = null;

        /// <summary>
        /// Starts as Unknown so the first UpdateConnectionStatus call counts as startup,
        /// which has its own balloon rule.
        /// </summary>
        private ConnectionStatus m_OldStatus = ConnectionStatus.Unknown;
        #endregion

        #region Constructor & Destructor
        public frmMain(CustomClientProgram program)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Setup Class
            //
            m_CustomClientProgram = program;

            // The child windows are created once and live as long as this form. The Show helpers
            // only toggle Visible and bring them to front, so their state persists between
            // openings. m_frmConnectionStatus must exist before any subscription below can call
            // UpdateConnectionStatus, which writes to it.
            m_frmConnectionStatus = new frmConnectionStatus();
            m_frmConnectionStatus.OnRequestRepair += new RequestRepairHandler(m_frmConnectionStatus_OnRequestRepair);
            m_frmConnectionStatus.OnRequestLog += new RequestLogHandler(m_frmConnectionStatus_OnRequestLog);
            m_frmConnectionStatus.Visible = false;

            m_frmCommunicationLog = new frmCommunicationLog();
            m_frmCommunicationLog.Visible = false;

            m_frmDevices = new frmDevices();
            // The device list is loaded once, from the devices present at construction.
            m_frmDevices.LoadDevices(program.Devices);
            m_frmDevices.Visible = false;
            m_frmDevices.OnTestClicked += new TestClickedHandler(m_frmDevices_OnTestClicked);
            m_frmDevices.OnExtraConfigureClicked += new ExtraConfigurationClickedHandler(m_frmDevices_OnExtraConfigureClicked);

            // These subscriptions mean every message, link test or status change refreshes the
            // tray state.
            m_CustomClientProgram.ConnectionStatusChanged += new ConnectionStatusChangedHandler(CustomClientProgram_ConnectionStatusChanged);
            m_CustomClientProgram.OnMessageReceived += new MessageReceivedHandler(Communicator_OnMessageReceived);
            m_CustomClientProgram.OnMessageSent += new MessageSentHandler(Communicator_OnMessageSent);
            m_CustomClientProgram.Communicator.OnLinkTested += new LinkTestedHandler(Communicator_OnLinkTested);

            // Ensure the context menu always stays hidden.
            this.Visible = false;
            this.Hide();

            // The handle lets balloons raised on device threads be passed to this thread.
            this.CreateHandle();

            // Only devices implementing ISupportsNotifyMessage are subscribed. Others can't raise
            // balloons through this form.
            foreach (Device d in m_CustomClientProgram.Devices)
            {
                if (d is ISupportsNotifyMessage)
                {
                    (d as ISupportsNotifyMessage).OnNotifyMessage += notifyMessage_OnNotifyMessage;
                }
            }

            // Sets the initial icon and tooltip, and moves m_OldStatus off Unknown. The
            // startup balloon can only come from this call.
            UpdateConnectionStatus();
        }

        void notifyMessage_OnNotifyMessage(object sender, NotifyUserMessageEventArgs e)
        {
            // Devices raise this on their own threads too; Mono shows a balloon only when it is
            // made on the UI thread, so the call is passed there first.
            if (this.IsDisposed)
                return; // a device reporting while the program closes
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the call without blocking the device thread. The queued call
                // re-enters this method on the form's thread, where InvokeRequired is false and
                // the balloon is shown.
                this.BeginInvoke(new NotifyUserMessageHandler(notifyMessage_OnNotifyMessage), sender, e);
                return;
            }
            this.notifyIcon1.BalloonTipTitle = e.Title;
            this.notifyIcon1.BalloonTipText = e.Message;
            this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon1.ShowBalloonTip(0);
        }

        void m_frmDevices_OnExtraConfigureClicked(int deviceId)
        {
            // The "as" cast yields null for a device without IHasExtraConfig, so the click then
            // does nothing.
            var device = m_CustomClientProgram.Devices.GetDeviceById(deviceId) as IHasExtraConfig;
            if (device != null)
            {
                device.ExtraConfigure();
            }
        }

        void m_frmDevices_OnTestClicked(int deviceId)
        {
            // The "as" cast yields null for a device that isn't IDriverTestable, so the test click
            // is silently ignored.
            var device = m_CustomClientProgram.Devices.GetDeviceById(deviceId) as IDriverTestable;
            if (device != null)
            {
                device.DeviceTest();
            }
        }
        #endregion

        #region Event Handlers
        private void m_frmConnectionStatus_OnRequestLog()
        {
            ShowLog();
        }

        private void m_frmConnectionStatus_OnRequestRepair()
        {
            RepairConnection();
        }

        /// <summary>
        /// The measured size and time are not used here. A finished link test only triggers a
        /// status refresh.
        /// </summary>
        private void Communicator_OnLinkTested(int messageSize, TimeSpan timeTaken)
        {
            UpdateConnectionStatus();
        }

        private void frmConnectionStatus_OnPerformanceTestRequested()
        {
            m_CustomClientProgram.Communicator.RequestTest(LINKTEST_PACKETSIZE);
        }

        /// <summary>
        /// Sent and received messages take the same path: refresh status, flash the icon, then log.
        /// They differ only in the flag passed to AddMessage.
        /// </summary>
        private void Communicator_OnMessageSent(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            UpdateConnectionStatus();
            PulseIcon();
            m_frmCommunicationLog.AddMessage(message, true);
        }

        private void Communicator_OnMessageReceived(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            UpdateConnectionStatus();
            PulseIcon();
            m_frmCommunicationLog.AddMessage(message, false);
        }

        private void CustomClientProgram_ConnectionStatusChanged(ConnectionStatus NewStatus)
        {
            UpdateConnectionStatus();
        }

        private void connectionStatusToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ShowConnectionStatus();
        }

        private void communicationLogToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ShowLog();
        }

        /// <summary>
        /// The timer works as a one-shot. It stops itself on the first tick and redraws the icon
        /// with the pulse flag false, undoing the highlighted icon PulseIcon set.
        /// </summary>
        private void timerPulse_Tick(object sender, System.EventArgs e)
        {
            if (m_CustomClientProgram != null)
            {
                CommunicatorStatus status = m_CustomClientProgram.Communicator.CommunicatorStatus;
                timerPulse.Stop();
                timerPulse.Enabled = false;
                notifyIcon1.Icon = ResourceHelper.GetSystemTrayIcon(status.ConnectionStatus, status.PerformanceIndex, false);
            }
        }

        void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowConnectionStatus();
        }

        private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            QuitApplication();
        }

        private void repairToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            RepairConnection();
        }

        private void devicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_frmDevices.Show();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The icon is drawn with the pulse flag true, and the 1000 ms timer is then started to
        /// switch it back.
        /// </summary>
        private void PulseIcon()
        {
            CommunicatorStatus status = m_CustomClientProgram.Communicator.CommunicatorStatus;
            notifyIcon1.Icon = ResourceHelper.GetSystemTrayIcon(status.ConnectionStatus, status.PerformanceIndex, true);
            timerPulse.Interval = 1000;
            timerPulse.Enabled = true;
            timerPulse.Start();
        }

        /// <summary>
        /// Refreshes the status window, tooltip and icon on every call, but raises a balloon only
        /// when the status differs from m_OldStatus. For example, a Connected to Disconnected
        /// change shows the warning balloon if ShowTooltipDisconnected is set. A first call that
        /// finds Disconnected shows the startup balloon instead, and Disconnected followed by
        /// Disconnected shows nothing.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            // update connection status window
            this.m_frmConnectionStatus.CommunicatorStatus = this.m_CustomClientProgram.Communicator.CommunicatorStatus;

            // Any method other than MessagingService or VcCom is treated as file-based. The casts
            // assume the communicator's real type matches the configured method, otherwise they
            // throw InvalidCastException.
            if (Torrador.CustomClient.Configuration.AppConfiguration.CommunicationMethod == Constants.MessagingService)
                this.m_frmConnectionStatus.SetMessagingServiceCommunicator(this.m_CustomClientProgram.Communicator);
            else if (Torrador.CustomClient.Configuration.AppConfiguration.CommunicationMethod == Constants.VcCom)
                this.m_frmConnectionStatus.SetVcComCommunicator((VcComSessionCommunicator)this.m_CustomClientProgram.Communicator);
            else
                this.m_frmConnectionStatus.SetFileCommunicator(((FileCommunicator)this.m_CustomClientProgram.Communicator).InputFilename, ((FileCommunicator)this.m_CustomClientProgram.Communicator).OutputFilename);

            ConnectionStatus NewStatus = this.m_CustomClientProgram.Communicator.CommunicatorStatus.ConnectionStatus;
            int PerformanceIndex = this.m_CustomClientProgram.Communicator.CommunicatorStatus.PerformanceIndex;

            this.notifyIcon1.Text = ResourceHelper.GetSystemTrayToolTip(NewStatus, PerformanceIndex);

            // Update the notify icon
            this.notifyIcon1.Icon = ResourceHelper.GetSystemTrayIcon(NewStatus, PerformanceIndex);

            // display notification
            if (NewStatus != this.m_OldStatus)
            {
                // Balloons appear only on a change of status. At startup only Disconnected alerts.
                // Connected at startup is silent.
                if (this.m_OldStatus == ConnectionStatus.Unknown)
                {
                    if (NewStatus == ConnectionStatus.Disconnected &&
                        Torrador.CustomClient.Configuration.AppConfiguration.ShowTooltipStartup == true)
                    {
                        this.notifyIcon1.BalloonTipTitle = Torrador.CustomClient.UI.Strings.BALLOONTIP_TITLE_STARTDISCONNECTED;
                        this.notifyIcon1.BalloonTipText = Torrador.CustomClient.UI.Strings.BALLOONTIP_TEXT_STARTDISCONNECTED;
                        this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                        this.notifyIcon1.ShowBalloonTip(0);
                    }
                }
                else
                {
                    if (NewStatus == ConnectionStatus.Connected &&
                        Torrador.CustomClient.Configuration.AppConfiguration.ShowTooltipConnected == true)
                    {
                        this.notifyIcon1.BalloonTipTitle = Strings.BALLOONTIP_TITLE_CONNECTED;
                        this.notifyIcon1.BalloonTipText = Strings.BALLOONTIP_TEXT_CONNECTED;
                        this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                        this.notifyIcon1.ShowBalloonTip(0);
                    }
                    if (NewStatus == ConnectionStatus.Disconnected &&
                        Torrador.CustomClient.Configuration.AppConfiguration.ShowTooltipDisconnected == true)
                    {
                        this.notifyIcon1.BalloonTipTitle = Strings.BALLOONTIP_TITLE_DISCONNECTED;
                        this.notifyIcon1.BalloonTipText = Strings.BALLOONTIP_TEXT_DISCONNECTED;
                        this.notifyIcon1.BalloonTipIcon = ToolTipIcon.Warning;
                        this.notifyIcon1.ShowBalloonTip(0);
                    }
                }
            }

            // Recorded even when no balloon was shown, so a change whose balloon is switched off
            // in configuration is not announced later.
            m_OldStatus = NewStatus;
        }

        private void ShowLog()
        {
            m_frmCommunicationLog.Visible = true;
            m_frmCommunicationLog.BringToFront();
        }

        private void ShowConnectionStatus()
        {
            m_frmConnectionStatus.Visible = true;
            m_frmConnectionStatus.BringToFront();
        }

        private void QuitApplication()
        {
            Application.Exit();
        }

        /// <summary>
        /// The link is torn down before it is re-initialized, so a repair restarts the link.
        /// </summary>
        private void RepairConnection()
        {
            m_CustomClientProgram.Communicator.TerminateLink();
            m_CustomClientProgram.Communicator.InitLink();
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Mono's NotifyIcon(IContainer) does not join the container, so the icon is
                // disposed here too; otherwise its finalizer removes it after the display closed.
                notifyIcon1.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Double-clicking the tray icon uses the same handler as the Connection Status menu item.
        /// The Communication Log item starts hidden, so at first the log is reachable only through
        /// the status window's log request.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectionStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.communicationLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerPulse = new System.Windows.Forms.Timer(this.components);
            this.devicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.connectionStatusToolStripMenuItem_Click);
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectionStatusToolStripMenuItem,
            this.communicationLogToolStripMenuItem,
            this.repairToolStripMenuItem,
            this.toolStripMenuItem1,
            this.devicesToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(177, 148);
            // 
            // connectionStatusToolStripMenuItem
            // 
            this.connectionStatusToolStripMenuItem.Name = "connectionStatusToolStripMenuItem";
            this.connectionStatusToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.connectionStatusToolStripMenuItem.Text = "Connection Status...";
            this.connectionStatusToolStripMenuItem.Click += new System.EventHandler(this.connectionStatusToolStripMenuItem_Click);
            // 
            // communicationLogToolStripMenuItem
            // 
            this.communicationLogToolStripMenuItem.Name = "communicationLogToolStripMenuItem";
            this.communicationLogToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.communicationLogToolStripMenuItem.Text = "Communication Log...";
            this.communicationLogToolStripMenuItem.Visible = false;
            this.communicationLogToolStripMenuItem.Click += new System.EventHandler(this.communicationLogToolStripMenuItem_Click);
            // 
            // repairToolStripMenuItem
            // 

            this.repairToolStripMenuItem.Name = "repairToolStripMenuItem";
            this.repairToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.repairToolStripMenuItem.Text = "&Repair";
            this.repairToolStripMenuItem.Click += new System.EventHandler(this.repairToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(173, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timerPulse
            // 
            this.timerPulse.Interval = 1000;
            this.timerPulse.Tick += new System.EventHandler(this.timerPulse_Tick);
            // 
            // devicesToolStripMenuItem
            // 
            this.devicesToolStripMenuItem.Name = "devicesToolStripMenuItem";
            this.devicesToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.devicesToolStripMenuItem.Text = "&Devices...";
            this.devicesToolStripMenuItem.Click += new System.EventHandler(this.devicesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(173, 6);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 273);
            this.Name = "frmMain";
            this.ShowInTaskbar = false;
            this.Text = "frmMain";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
