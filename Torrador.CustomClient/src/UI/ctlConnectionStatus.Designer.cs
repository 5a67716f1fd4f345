namespace Torrador.CustomClient.UI
{
    partial class ctlConnectionStatus
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.lblLastMessageReceived = new System.Windows.Forms.Label();
            this.lblLastMessageSent = new System.Windows.Forms.Label();
            this.lblMessagesSent = new System.Windows.Forms.Label();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lblInputFile = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabGeneral = new System.Windows.Forms.TabPage();
            this.cmdLog = new System.Windows.Forms.Button();
            this.cmdRepair = new System.Windows.Forms.Button();
            this.grpActivity = new System.Windows.Forms.GroupBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.picNetwork = new System.Windows.Forms.PictureBox();
            this.lblMostRecent = new System.Windows.Forms.Label();
            this.lblMessagesReceived = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.grpConnection = new System.Windows.Forms.GroupBox();
            this.lblConnectedTo = new System.Windows.Forms.Label();
            this.lblC = new System.Windows.Forms.Label();
            this.lblConnectionType = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.lblConnectionDuration = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.picConnectionQuality = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblConnectionQuality = new System.Windows.Forms.Label();
            this.lblConnectionStatus = new System.Windows.Forms.Label();
            this.picConnectionStatus = new System.Windows.Forms.PictureBox();
            this.tabSettings = new System.Windows.Forms.TabPage();
            this.btnLocalization = new System.Windows.Forms.Button();
            this.cmbLocalization = new System.Windows.Forms.ComboBox();
            this.label12 = new System.Windows.Forms.Label();
            this.btnLogFile = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.lblLogFile = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnGantnerConfigFile = new System.Windows.Forms.Button();
            this.lblGantnerConfigFile = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnChangeDevices = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.lblDevicesFileFullName = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.tabMain.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            this.grpActivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picNetwork)).BeginInit();
            this.grpConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picConnectionQuality)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picConnectionStatus)).BeginInit();
            this.tabSettings.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblLastMessageReceived
            // 
            this.lblLastMessageReceived.Location = new System.Drawing.Point(283, 120);
            this.lblLastMessageReceived.Name = "lblLastMessageReceived";
            this.lblLastMessageReceived.Size = new System.Drawing.Size(86, 13);
            this.lblLastMessageReceived.TabIndex = 10;
            this.lblLastMessageReceived.Text = "<LastMessageReceived>";
            // 
            // lblLastMessageSent
            // 
            this.lblLastMessageSent.Location = new System.Drawing.Point(97, 120);
            this.lblLastMessageSent.Name = "lblLastMessageSent";
            this.lblLastMessageSent.Size = new System.Drawing.Size(107, 13);
            this.lblLastMessageSent.TabIndex = 8;
            this.lblLastMessageSent.Text = "<LastMessageSent>";
            this.lblLastMessageSent.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblMessagesSent
            // 
            this.lblMessagesSent.Location = new System.Drawing.Point(112, 100);
            this.lblMessagesSent.Name = "lblMessagesSent";
            this.lblMessagesSent.Size = new System.Drawing.Size(92, 13);
            this.lblMessagesSent.TabIndex = 6;
            this.lblMessagesSent.Text = "<MessagesSent>";
            this.lblMessagesSent.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblOutputFile
            // 
            this.lblOutputFile.AutoSize = true;
            this.lblOutputFile.Location = new System.Drawing.Point(137, 40);
            this.lblOutputFile.Name = "lblOutputFile";
            this.lblOutputFile.Size = new System.Drawing.Size(73, 13);
            this.lblOutputFile.TabIndex = 8;
            this.lblOutputFile.Text = "<OutputFile>";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(10, 40);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(64, 13);
            this.label11.TabIndex = 7;
            this.label11.Text = "Output File:";
            // 
            // lblInputFile
            // 
            this.lblInputFile.AutoSize = true;
            this.lblInputFile.Location = new System.Drawing.Point(137, 20);
            this.lblInputFile.Name = "lblInputFile";
            this.lblInputFile.Size = new System.Drawing.Size(65, 13);
            this.lblInputFile.TabIndex = 6;
            this.lblInputFile.Text = "<InputFile>";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(10, 20);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(56, 13);
            this.label13.TabIndex = 5;
            this.label13.Text = "Input File:";
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabGeneral);
            this.tabMain.Controls.Add(this.tabSettings);
            this.tabMain.Location = new System.Drawing.Point(3, 0);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(418, 369);
            this.tabMain.TabIndex = 4;
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.cmdLog);
            this.tabGeneral.Controls.Add(this.cmdRepair);
            this.tabGeneral.Controls.Add(this.grpActivity);
            this.tabGeneral.Controls.Add(this.grpConnection);
            this.tabGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabGeneral.Size = new System.Drawing.Size(410, 343);
            this.tabGeneral.TabIndex = 0;
            this.tabGeneral.Text = "General";
            this.tabGeneral.UseVisualStyleBackColor = true;
            // 
            // cmdLog
            // 
            this.cmdLog.Location = new System.Drawing.Point(87, 310);
            this.cmdLog.Name = "cmdLog";
            this.cmdLog.Size = new System.Drawing.Size(75, 23);
            this.cmdLog.TabIndex = 3;
            this.cmdLog.Text = "&Log...";
            this.cmdLog.UseVisualStyleBackColor = true;
            this.cmdLog.Click += new System.EventHandler(this.cmdLog_Click);
            // 
            // cmdRepair
            // 
            this.cmdRepair.Location = new System.Drawing.Point(6, 310);
            this.cmdRepair.Name = "cmdRepair";
            this.cmdRepair.Size = new System.Drawing.Size(75, 23);
            this.cmdRepair.TabIndex = 2;
            this.cmdRepair.Text = "&Repair";
            this.cmdRepair.UseVisualStyleBackColor = true;
            this.cmdRepair.Click += new System.EventHandler(this.cmdRepair_Click);
            // 
            // grpActivity
            // 
            this.grpActivity.Controls.Add(this.panel3);
            this.grpActivity.Controls.Add(this.panel2);
            this.grpActivity.Controls.Add(this.panel1);
            this.grpActivity.Controls.Add(this.picNetwork);
            this.grpActivity.Controls.Add(this.lblMostRecent);
            this.grpActivity.Controls.Add(this.lblMessagesReceived);
            this.grpActivity.Controls.Add(this.label5);
            this.grpActivity.Controls.Add(this.label4);
            this.grpActivity.Controls.Add(this.label1);
            this.grpActivity.Controls.Add(this.lblLastMessageReceived);
            this.grpActivity.Controls.Add(this.lblLastMessageSent);
            this.grpActivity.Controls.Add(this.lblMessagesSent);
            this.grpActivity.Location = new System.Drawing.Point(6, 150);
            this.grpActivity.Name = "grpActivity";
            this.grpActivity.Size = new System.Drawing.Size(398, 148);
            this.grpActivity.TabIndex = 1;
            this.grpActivity.TabStop = false;
            this.grpActivity.Text = "Activity";
            this.grpActivity.Enter += new System.EventHandler(this.grpActivity_Enter);
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel3.Location = new System.Drawing.Point(259, 32);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(20, 3);
            this.panel3.TabIndex = 19;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel2.Location = new System.Drawing.Point(205, 32);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(20, 3);
            this.panel2.TabIndex = 18;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Location = new System.Drawing.Point(240, 65);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(3, 68);
            this.panel1.TabIndex = 17;
            // 
            // picNetwork
            // 
            this.picNetwork.Location = new System.Drawing.Point(231, 31);
            this.picNetwork.Name = "picNetwork";
            this.picNetwork.Size = new System.Drawing.Size(24, 24);
            this.picNetwork.TabIndex = 16;
            this.picNetwork.TabStop = false;
            // 
            // lblMostRecent
            // 
            this.lblMostRecent.AutoSize = true;
            this.lblMostRecent.Location = new System.Drawing.Point(10, 120);
            this.lblMostRecent.Name = "lblMostRecent";
            this.lblMostRecent.Size = new System.Drawing.Size(71, 13);
            this.lblMostRecent.TabIndex = 15;
            this.lblMostRecent.Text = "Most Recent:";
            // 
            // lblMessagesReceived
            // 
            this.lblMessagesReceived.Location = new System.Drawing.Point(283, 100);
            this.lblMessagesReceived.Name = "lblMessagesReceived";
            this.lblMessagesReceived.Size = new System.Drawing.Size(71, 13);
            this.lblMessagesReceived.TabIndex = 14;
            this.lblMessagesReceived.Text = "<MessagesReceived>";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 100);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Messages:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(283, 26);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(51, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Received";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(68, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Sent";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // grpConnection
            // 
            this.grpConnection.Controls.Add(this.lblConnectedTo);
            this.grpConnection.Controls.Add(this.lblC);
            this.grpConnection.Controls.Add(this.lblConnectionType);
            this.grpConnection.Controls.Add(this.label7);
            this.grpConnection.Controls.Add(this.lblConnectionDuration);
            this.grpConnection.Controls.Add(this.label8);
            this.grpConnection.Controls.Add(this.label2);
            this.grpConnection.Controls.Add(this.picConnectionQuality);
            this.grpConnection.Controls.Add(this.label3);
            this.grpConnection.Controls.Add(this.lblConnectionQuality);
            this.grpConnection.Controls.Add(this.lblConnectionStatus);
            this.grpConnection.Controls.Add(this.picConnectionStatus);
            this.grpConnection.Location = new System.Drawing.Point(6, 6);
            this.grpConnection.Name = "grpConnection";
            this.grpConnection.Size = new System.Drawing.Size(398, 135);
            this.grpConnection.TabIndex = 0;
            this.grpConnection.TabStop = false;
            this.grpConnection.Text = "Connection";
            // 
            // lblConnectedTo
            // 
            this.lblConnectedTo.AutoSize = true;
            this.lblConnectedTo.Location = new System.Drawing.Point(137, 60);
            this.lblConnectedTo.Name = "lblConnectedTo";
            this.lblConnectedTo.Size = new System.Drawing.Size(87, 13);
            this.lblConnectedTo.TabIndex = 12;
            this.lblConnectedTo.Text = "<ConnectedTo>";
            // 
            // lblC
            // 
            this.lblC.AutoSize = true;
            this.lblC.Location = new System.Drawing.Point(10, 60);
            this.lblC.Name = "lblC";
            this.lblC.Size = new System.Drawing.Size(78, 13);
            this.lblC.TabIndex = 11;
            this.lblC.Text = "Connected To:";
            // 
            // lblConnectionType
            // 
            this.lblConnectionType.AutoSize = true;
            this.lblConnectionType.Location = new System.Drawing.Point(137, 40);
            this.lblConnectionType.Name = "lblConnectionType";
            this.lblConnectionType.Size = new System.Drawing.Size(101, 13);
            this.lblConnectionType.TabIndex = 10;
            this.lblConnectionType.Text = "<ConnectionType>";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(10, 40);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(92, 13);
            this.label7.TabIndex = 9;
            this.label7.Text = "Connection Type:";
            // 
            // lblConnectionDuration
            // 
            this.lblConnectionDuration.AutoSize = true;
            this.lblConnectionDuration.Location = new System.Drawing.Point(137, 80);
            this.lblConnectionDuration.Name = "lblConnectionDuration";
            this.lblConnectionDuration.Size = new System.Drawing.Size(118, 13);
            this.lblConnectionDuration.TabIndex = 8;
            this.lblConnectionDuration.Text = "<ConnectionDuration>";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(10, 80);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(52, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Duration:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Connection Status:";
            // 
            // picConnectionQuality
            // 
            this.picConnectionQuality.Location = new System.Drawing.Point(140, 100);
            this.picConnectionQuality.Name = "picConnectionQuality";
            this.picConnectionQuality.Size = new System.Drawing.Size(16, 16);
            this.picConnectionQuality.TabIndex = 6;
            this.picConnectionQuality.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(10, 100);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(102, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Connection Quality:";
            // 
            // lblConnectionQuality
            // 
            this.lblConnectionQuality.AutoSize = true;
            this.lblConnectionQuality.Location = new System.Drawing.Point(160, 100);
            this.lblConnectionQuality.Name = "lblConnectionQuality";
            this.lblConnectionQuality.Size = new System.Drawing.Size(111, 13);
            this.lblConnectionQuality.TabIndex = 5;
            this.lblConnectionQuality.Text = "<ConnectionQuality>";
            // 
            // lblConnectionStatus
            // 
            this.lblConnectionStatus.AutoSize = true;
            this.lblConnectionStatus.Location = new System.Drawing.Point(160, 20);
            this.lblConnectionStatus.Name = "lblConnectionStatus";
            this.lblConnectionStatus.Size = new System.Drawing.Size(108, 13);
            this.lblConnectionStatus.TabIndex = 3;
            this.lblConnectionStatus.Text = "<ConnectionStatus>";
            // 
            // picConnectionStatus
            // 
            this.picConnectionStatus.Location = new System.Drawing.Point(140, 20);
            this.picConnectionStatus.Name = "picConnectionStatus";
            this.picConnectionStatus.Size = new System.Drawing.Size(16, 16);
            this.picConnectionStatus.TabIndex = 4;
            this.picConnectionStatus.TabStop = false;
            // 
            // tabSettings
            // 
            this.tabSettings.Controls.Add(this.btnLocalization);
            this.tabSettings.Controls.Add(this.cmbLocalization);
            this.tabSettings.Controls.Add(this.label12);
            this.tabSettings.Controls.Add(this.btnLogFile);
            this.tabSettings.Controls.Add(this.label9);
            this.tabSettings.Controls.Add(this.lblLogFile);
            this.tabSettings.Controls.Add(this.groupBox2);
            this.tabSettings.Controls.Add(this.groupBox1);
            this.tabSettings.Controls.Add(this.groupBox3);
            this.tabSettings.Location = new System.Drawing.Point(4, 22);
            this.tabSettings.Name = "tabSettings";
            this.tabSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabSettings.Size = new System.Drawing.Size(410, 343);
            this.tabSettings.TabIndex = 1;
            this.tabSettings.Text = "Settings";
            this.tabSettings.UseVisualStyleBackColor = true;
            // 
            // btnLocalization
            // 
            this.btnLocalization.Location = new System.Drawing.Point(323, 305);
            this.btnLocalization.Name = "btnLocalization";
            this.btnLocalization.Size = new System.Drawing.Size(75, 23);
            this.btnLocalization.TabIndex = 13;
            this.btnLocalization.Text = "&Change";
            this.btnLocalization.UseVisualStyleBackColor = true;
            this.btnLocalization.Click += new System.EventHandler(this.btnLocalization_Click);
            // 
            // cmbLocalization
            // 
            this.cmbLocalization.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocalization.FormattingEnabled = true;
            this.cmbLocalization.Location = new System.Drawing.Point(146, 307);
            this.cmbLocalization.Name = "cmbLocalization";
            this.cmbLocalization.Size = new System.Drawing.Size(171, 21);
            this.cmbLocalization.TabIndex = 12;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(16, 310);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(114, 13);
            this.label12.TabIndex = 11;
            this.label12.Text = "Torrador Server Locale:";
            // 
            // btnLogFile
            // 
            this.btnLogFile.Location = new System.Drawing.Point(323, 265);
            this.btnLogFile.Name = "btnLogFile";
            this.btnLogFile.Size = new System.Drawing.Size(75, 23);
            this.btnLogFile.TabIndex = 10;
            this.btnLogFile.Text = "&Change";
            this.btnLogFile.UseVisualStyleBackColor = true;
            this.btnLogFile.Click += new System.EventHandler(this.btnLogFile_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 269);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(43, 13);
            this.label9.TabIndex = 8;
            this.label9.Text = "Log File";
            // 
            // lblLogFile
            // 
            this.lblLogFile.Location = new System.Drawing.Point(143, 266);
            this.lblLogFile.Name = "lblLogFile";
            this.lblLogFile.Size = new System.Drawing.Size(174, 38);
            this.lblLogFile.TabIndex = 9;
            this.lblLogFile.Text = "<InputFile>";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnGantnerConfigFile);
            this.groupBox2.Controls.Add(this.lblGantnerConfigFile);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(6, 178);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(398, 83);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Gantner Integration";
            // 
            // btnGantnerConfigFile
            // 
            this.btnGantnerConfigFile.Location = new System.Drawing.Point(317, 17);
            this.btnGantnerConfigFile.Name = "btnGantnerConfigFile";
            this.btnGantnerConfigFile.Size = new System.Drawing.Size(75, 23);
            this.btnGantnerConfigFile.TabIndex = 10;
            this.btnGantnerConfigFile.Text = "&Change";
            this.btnGantnerConfigFile.UseVisualStyleBackColor = true;
            this.btnGantnerConfigFile.Click += new System.EventHandler(this.btnGantnerConfigFile_Click);
            // 
            // lblGantnerConfigFile
            // 
            this.lblGantnerConfigFile.Location = new System.Drawing.Point(137, 17);
            this.lblGantnerConfigFile.Name = "lblGantnerConfigFile";
            this.lblGantnerConfigFile.Size = new System.Drawing.Size(174, 38);
            this.lblGantnerConfigFile.TabIndex = 9;
            this.lblGantnerConfigFile.Text = "<InputFile>";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(10, 19);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(66, 13);
            this.label6.TabIndex = 8;
            this.label6.Text = "Custom File:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnChangeDevices);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.lblDevicesFileFullName);
            this.groupBox1.Location = new System.Drawing.Point(6, 82);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(398, 79);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Devices";
            // 
            // btnChangeDevices
            // 
            this.btnChangeDevices.Location = new System.Drawing.Point(317, 16);
            this.btnChangeDevices.Name = "btnChangeDevices";
            this.btnChangeDevices.Size = new System.Drawing.Size(75, 23);
            this.btnChangeDevices.TabIndex = 7;
            this.btnChangeDevices.Text = "&Change";
            this.btnChangeDevices.UseVisualStyleBackColor = true;
            this.btnChangeDevices.Click += new System.EventHandler(this.btnChangeDevices_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(10, 20);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(66, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "Custom File:";
            // 
            // lblDevicesFileFullName
            // 
            this.lblDevicesFileFullName.Location = new System.Drawing.Point(137, 17);
            this.lblDevicesFileFullName.Name = "lblDevicesFileFullName";
            this.lblDevicesFileFullName.Size = new System.Drawing.Size(174, 38);
            this.lblDevicesFileFullName.TabIndex = 6;
            this.lblDevicesFileFullName.Text = "<InputFile>";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lblOutputFile);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.lblInputFile);
            this.groupBox3.Location = new System.Drawing.Point(6, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(398, 70);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "File Communicator";
            // 
            // ctlConnectionStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabMain);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ctlConnectionStatus";
            this.Size = new System.Drawing.Size(422, 370);
            this.tabMain.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.grpActivity.ResumeLayout(false);
            this.grpActivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picNetwork)).EndInit();
            this.grpConnection.ResumeLayout(false);
            this.grpConnection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picConnectionQuality)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picConnectionStatus)).EndInit();
            this.tabSettings.ResumeLayout(false);
            this.tabSettings.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblMessagesSent;
        private System.Windows.Forms.Label lblLastMessageReceived;
        private System.Windows.Forms.Label lblLastMessageSent;
        private System.Windows.Forms.Label lblOutputFile;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lblInputFile;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabGeneral;
        private System.Windows.Forms.GroupBox grpActivity;
        private System.Windows.Forms.GroupBox grpConnection;
        private System.Windows.Forms.Label lblConnectionDuration;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox picConnectionQuality;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblConnectionQuality;
        private System.Windows.Forms.Label lblConnectionStatus;
        private System.Windows.Forms.PictureBox picConnectionStatus;
        private System.Windows.Forms.TabPage tabSettings;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblMessagesReceived;
        private System.Windows.Forms.Label lblMostRecent;
        private System.Windows.Forms.Button cmdRepair;
        private System.Windows.Forms.PictureBox picNetwork;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button cmdLog;
        private System.Windows.Forms.Label lblConnectedTo;
        private System.Windows.Forms.Label lblC;
        private System.Windows.Forms.Label lblConnectionType;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnChangeDevices;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label lblDevicesFileFullName;
        private System.Windows.Forms.Button btnGantnerConfigFile;
        private System.Windows.Forms.Label lblGantnerConfigFile;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btnLogFile;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblLogFile;
        private System.Windows.Forms.Button btnLocalization;
        private System.Windows.Forms.ComboBox cmbLocalization;
        private System.Windows.Forms.Label label12;
    }
}
