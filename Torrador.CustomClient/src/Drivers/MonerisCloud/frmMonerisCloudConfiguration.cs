/*
 * A WinForms command panel for the cloud terminal. Each button calls one MonerisCloudClient
 * command and shows a "sent" note. When the client's event fires, a result summary replaces that
 * note. The form subscribes to the event when shown and unsubscribes when closed, so Client must
 * be assigned before Show. DisplayMessage marshals label updates onto the UI thread when called
 * from elsewhere, and each message replaces the previous one, so only the latest is visible.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
	public class frmMonerisCloudConfiguration : Form
	{
		#region Properties

		private IContainer components;
		private Button btnBatteryStatus;
		private Button btnUnpair;
		private Button btnPair;
		private Button btnInitialization;
		private Label lblOutput;
		private TextBox txtPair;
		private Button btnBatchClose;
		/// <summary>
		/// Must be set before the form is shown; a null value throws in OnShown.
		/// </summary>
		public MonerisCloudClient Client { get; set; }

		#endregion

		#region Constructors

		public frmMonerisCloudConfiguration()
			: base()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Events

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// The constructor cannot subscribe because Client is assigned through the property
			// only after construction.
			this.Client.OnMonerisCloudResult +=
				new MonerisCloudResultHandler(this.Client_OnMonerisCloudResult);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);

			// A fresh delegate still unsubscribes, because delegates compare equal by target and
			// method.
			this.Client.OnMonerisCloudResult -=
				new MonerisCloudResultHandler(this.Client_OnMonerisCloudResult);
		}

		private void btnPair_Click(object sender, EventArgs e)
		{
			// Pair is the only command that checks its input; with an empty token nothing is sent.
			if (!String.IsNullOrEmpty(this.txtPair.Text))
			{
				this.Client.Pair(this.txtPair.Text);
				// Shown at once because the command runs in the background; the result overwrites
				// this text later.
				this.DisplayMessage("Pair Sent");
			}
			else
			{
				this.DisplayMessage("Enter Pairing Token");
			}
		}

		private void btnInitialization_Click(object sender, EventArgs e)
		{
			this.Client.Initialization();
			this.DisplayMessage("Initialization Sent");
		}

		private void btnUnpair_Click(object sender, EventArgs e)
		{
			this.Client.Unpair();
			this.DisplayMessage("Unpair Sent");
		}

		private void btnBatteryStatus_Click(object sender, EventArgs e)
		{
			this.Client.BatteryStatus();
			this.DisplayMessage("Battery Status Sent");
		}

		private void btnBatchClose_Click(object sender, EventArgs e)
		{
			this.Client.BatchClose();
			this.DisplayMessage("Batch Close Sent");
		}

		/// <summary>
		/// Checks run in order timed out, errored, completed, and the first match wins. If none
		/// holds, only the transaction type name is shown. Purchase and refund types fall through
		/// the switch with just " Completed".
		/// </summary>
		private void Client_OnMonerisCloudResult(object sender, MonerisCloudResultEventArgs e)
		{
			String result = String.Empty;
			var transType = e.Result.Request.TxnType;
			result = transType.ToString();

			if (e.Result.HasTimedout())
			{
				result += " Timed out";
			}
			else if (e.Result.HasErrored())
			{
				result += " Errored " + e.Result.GetError();
			}
			else if (e.Result.HasCompleted())
			{
				result += " Completed";

				transType = e.Result.Request.TxnType;
				switch (transType)
				{
					case MonerisCloudTransactionType.Pair:
					case MonerisCloudTransactionType.Initialization:
						result += e.Result.IsTransactionApproved() ? " Approved" : " Declined";
						break;
					// The battery result shows level and charging state, with no approved or
					// declined text.
					case MonerisCloudTransactionType.BatteryStatus:
						result += Environment.NewLine;
						result += String.Format(
						" Battery Level: {0}{1}",
						e.Result.TransactionReceipt.BatteryPercentageLevel,
						Environment.NewLine);

						result += String.Format(
						" Charging: {0}{1}",
						e.Result.TransactionReceipt.BatteryChargingStatus,
						Environment.NewLine);
						break;
					// Example: an approved close shows "BatchClose Completed Approved", then one
					// line per host and device count or total, each ending in a newline so they
					// stack in the tall label.
					case MonerisCloudTransactionType.BatchClose:
						result += e.Result.IsTransactionApproved() ?
							" Approved" :
							" Declined";
						result += Environment.NewLine;
						result += String.Format(
							" Condition Code: {0}{1}",
							e.Result.TransactionReceipt.ConditionCode,
							Environment.NewLine);
						result += String.Format(
							" Terminal Id: {0}{1}",
							e.Result.TransactionReceipt.TerminalId,
							Environment.NewLine);
						result += String.Format(
							" Batch Number: {0}{1}",
							e.Result.TransactionReceipt.BatchNumber,
							Environment.NewLine);
						result += String.Format(
							" Host Purchase Count: {0}{1}",
							e.Result.TransactionReceipt.HostPurchaseCount,
							Environment.NewLine);
						result += String.Format(
							" Host Purchase Total: {0}{1}",
							e.Result.TransactionReceipt.HostPurchaseTotal,
							Environment.NewLine);
						result += String.Format(
							" Host Refund Count: {0}{1}",
							e.Result.TransactionReceipt.HostRefundCount,
							Environment.NewLine);
						result += String.Format(
							" Host Refund Total: {0}{1}",
							e.Result.TransactionReceipt.HostRefundTotal,
							Environment.NewLine);
						result += String.Format(
							" Host Correction Count: {0}{1}",
							e.Result.TransactionReceipt.HostCorrectionCount,
							Environment.NewLine);
						result += String.Format(
							" Host Correction Total: {0}{1}",
							e.Result.TransactionReceipt.HostCorrectionTotal,
							Environment.NewLine);
						result += String.Format(
							" Host Payment Count: {0}{1}",
							e.Result.TransactionReceipt.HostPaymentCount,
							Environment.NewLine);
						result += String.Format(
							" Host Payment Total: {0}{1}",
							e.Result.TransactionReceipt.HostPaymentTotal,
							Environment.NewLine);
						result += String.Format(
							" Host Payment Correction Count: {0}{1}",
							e.Result.TransactionReceipt.HostPaymentCorrectionCount,
							Environment.NewLine);
						result += String.Format(
							" Host Payment Correction Total: {0}{1}",
							e.Result.TransactionReceipt.HostPaymentCorrectionTotal,
							Environment.NewLine);
						result += String.Format(
							" Host Credit Count: {0}{1}",
							e.Result.TransactionReceipt.HostCreditCount,
							Environment.NewLine);
						result += String.Format(
							" Device Purchase Count: {0}{1}",
							e.Result.TransactionReceipt.DevicePurchaseCount,
							Environment.NewLine);
						result += String.Format(
							" Device Purchase Total: {0}{1}",
							e.Result.TransactionReceipt.DevicePurchaseTotal,
							Environment.NewLine);
						result += String.Format(
							" Device Refund Count: {0}{1}",
							e.Result.TransactionReceipt.DeviceRefundCount,
							Environment.NewLine);
						result += String.Format(
							" Device Refund Total: {0}{1}",
							e.Result.TransactionReceipt.DeviceRefundTotal,
							Environment.NewLine);
						result += String.Format(
							" Device Correction Count: {0}{1}",
							e.Result.TransactionReceipt.DeviceCorrectionCount,
							Environment.NewLine);
						result += String.Format(
							" Device Correction Total: {0}{1}",
							e.Result.TransactionReceipt.DeviceCorrectionTotal,
							Environment.NewLine);
						result += String.Format(
							" Device Payment Count: {0}{1}",
							e.Result.TransactionReceipt.DevicePaymentCount,
							Environment.NewLine);
						result += String.Format(
							" Device Payment Total: {0}{1}",
							e.Result.TransactionReceipt.DevicePaymentTotal,
							Environment.NewLine);
						result += String.Format(
							" Device Payment Correction Count: {0}{1}",
							e.Result.TransactionReceipt.DevicePaymentCorrectionCount,
							Environment.NewLine);
						result += String.Format(
							" Device Payment Correction Total: {0}{1}",
							e.Result.TransactionReceipt.DevicePaymentCorrectionTotal,
							Environment.NewLine);
						result += String.Format(
							" Device Credit Count: {0}{1}",
							e.Result.TransactionReceipt.DeviceCreditCount,
							Environment.NewLine);
						break;
				}
			}

			this.DisplayMessage(result);
		}

		private void DisplayMessage(String message)
		{
			// Invoke is synchronous, so a calling background thread waits until the UI thread has
			// updated the label.
			this.InvokeIfRequired(this, new MethodInvoker(delegate
			{
				// Prefixes a culture-formatted time, for example "14:05:09 >> Pair Sent".
				this.lblOutput.Text = DateTime.Now.ToLongTimeString() + " >> " + message;
			}));
		}

		public void InvokeIfRequired(Control control, MethodInvoker action)
		{
			if (control.InvokeRequired)
			{
				control.Invoke(action);
			}
			else
			{
				action();
			}
		}

		#endregion

		#region Disposal

		/// <summary>
		/// components is never assigned in InitializeComponent, so the null check is what lets
		/// disposal proceed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
					this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Designer

		/// <summary>
		/// Buttons stack at x=25. Pair is narrowed to 229 so txtPair fits beside it on the same
		/// row, and the output label starts at y=190, below Batch Close.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnBatteryStatus = new System.Windows.Forms.Button();
			this.btnUnpair = new System.Windows.Forms.Button();
			this.btnPair = new System.Windows.Forms.Button();
			this.btnInitialization = new System.Windows.Forms.Button();
			this.lblOutput = new System.Windows.Forms.Label();
			this.txtPair = new System.Windows.Forms.TextBox();
			this.btnBatchClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnBatteryStatus
			// 
			this.btnBatteryStatus.Location = new System.Drawing.Point(25, 115);
			this.btnBatteryStatus.Name = "btnBatteryStatus";
			this.btnBatteryStatus.Size = new System.Drawing.Size(335, 25);
			this.btnBatteryStatus.TabIndex = 0;
			this.btnBatteryStatus.Text = "Battery Status";
			this.btnBatteryStatus.UseVisualStyleBackColor = true;
			this.btnBatteryStatus.Click += new System.EventHandler(this.btnBatteryStatus_Click);
			// 
			// btnUnpair
			// 
			this.btnUnpair.Location = new System.Drawing.Point(25, 85);
			this.btnUnpair.Name = "btnUnpair";
			this.btnUnpair.Size = new System.Drawing.Size(335, 25);
			this.btnUnpair.TabIndex = 1;
			this.btnUnpair.Text = "Unpair";
			this.btnUnpair.UseVisualStyleBackColor = true;
			this.btnUnpair.Click += new System.EventHandler(this.btnUnpair_Click);
			// 
			// btnPair
			// 
			this.btnPair.Location = new System.Drawing.Point(25, 25);
			this.btnPair.Name = "btnPair";
			this.btnPair.Size = new System.Drawing.Size(229, 25);
			this.btnPair.TabIndex = 2;
			this.btnPair.Text = "Pair";
			this.btnPair.UseVisualStyleBackColor = true;
			this.btnPair.Click += new System.EventHandler(this.btnPair_Click);
			// 
			// btnInitialization
			// 
			this.btnInitialization.Location = new System.Drawing.Point(25, 55);
			this.btnInitialization.Name = "btnInitialization";
			this.btnInitialization.Size = new System.Drawing.Size(335, 25);
			this.btnInitialization.TabIndex = 3;
			this.btnInitialization.Text = "Initialization";
			this.btnInitialization.UseVisualStyleBackColor = true;
			this.btnInitialization.Click += new System.EventHandler(this.btnInitialization_Click);
			// 
			// lblOutput
			// 
			this.lblOutput.Location = new System.Drawing.Point(25, 190);
			this.lblOutput.Name = "lblOutput";
			this.lblOutput.Size = new System.Drawing.Size(335, 345);
			this.lblOutput.TabIndex = 6;
			// 
			// txtPair
			// 
			this.txtPair.Location = new System.Drawing.Point(260, 27);
			this.txtPair.Name = "txtPair";
			this.txtPair.Size = new System.Drawing.Size(100, 20);
			this.txtPair.TabIndex = 7;
			// 
			// btnBatchClose
			// 
			this.btnBatchClose.Location = new System.Drawing.Point(25, 146);
			this.btnBatchClose.Name = "btnBatchClose";
			this.btnBatchClose.Size = new System.Drawing.Size(335, 25);
			this.btnBatchClose.TabIndex = 8;
			this.btnBatchClose.Text = "Batch Close";
			this.btnBatchClose.UseVisualStyleBackColor = true;
			this.btnBatchClose.Click += new System.EventHandler(this.btnBatchClose_Click);
			// 
			// frmMonerisCloudConfiguration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 561);
			this.Controls.Add(this.btnBatchClose);
			this.Controls.Add(this.txtPair);
			this.Controls.Add(this.lblOutput);
			this.Controls.Add(this.btnInitialization);
			this.Controls.Add(this.btnPair);
			this.Controls.Add(this.btnUnpair);
			this.Controls.Add(this.btnBatteryStatus);
			this.MaximizeBox = false;
			this.Name = "frmMonerisCloudConfiguration";
			this.Text = "Commands";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}
}
