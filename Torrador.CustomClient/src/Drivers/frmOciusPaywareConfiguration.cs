/*
 * Gives an operator a panel of buttons that each send one fixed text command to the payment
 * driver. Every click handler passes a literal such as "REP,1" through buildCommand, which appends
 * a CR LF terminator, and hands the result to the driver's RequestCustomCommand.
 * SetOciusPaywareCommunicator must be called after construction and before any button is clicked,
 * because the handlers use the stored driver and would throw NullReferenceException while it is
 * still null. The Close button only closes the form.
 */
using System;
using System.Windows.Forms;


namespace Torrador.CustomClient.Drivers
{
    public partial class frmOciusPaywareConfiguration : Form
    {
        OciusPaywareCommunicator _ociusPaywareCommunicator;
        /// <summary>
        /// Target of every command sent from this form; it stays null until
        /// SetOciusPaywareCommunicator runs.
        /// </summary>
        DriverOciusPayware _driverOciusPayware;

        public frmOciusPaywareConfiguration()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Supplies the collaborators after construction, since the parameterless constructor
        /// cannot take them; calling it again replaces both references.
        /// </summary>
        public void SetOciusPaywareCommunicator(OciusPaywareCommunicator ociusPaywareCommunicator, DriverOciusPayware driverOciusPayware)
        {
            _ociusPaywareCommunicator = ociusPaywareCommunicator;
            _driverOciusPayware = driverOciusPayware;
        }

        #region Small Developmment APIs
        private void btnReprintCustomerCopy_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,101"));
        }

        /// <summary>
        /// The button labelled "Z - Report"; each report button differs from the others only in the
        /// number after "REP,", so the whole mapping from buttons to codes lives in these literals.
        /// </summary>
        private void btnReportsZ_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,1"));
        }

        private void btnReportsX_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,2"));
        }

        private void btnReportsTxn_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,3"));
        }

        private void btnReportQ_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,5"));
        }

        private void btnReportsLastPrinted_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,10"));
        }

        private void btnReportsStoredOfflineTxn_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,11"));
        }

        private void btnReportsLiveStore_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,201"));
        }

        private void btnReportsSession_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,202"));
        }

        private void btnReportsSummarySettlement_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,203"));
        }

        private void btnReportsDetailedSettlement_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,204"));
        }

        private void btnReportsSystemInfo_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,103"));
        }

        private void btnReprintMerchantCopy_Click(object sender, EventArgs e)
        {
            _driverOciusPayware.RequestCustomCommand(buildCommand("REP,102"));
        }

        private void btnSubmitOfflineTransactions_Click(object sender, EventArgs e)
        {
            // The trailing comma is kept, so the text sent is "OLS,\r\n" with an empty argument.
            _driverOciusPayware.RequestCustomCommand(buildCommand("OLS,"));
        }

        #endregion
        /// <summary>
        /// Terminates a command line, so "REP,2" becomes "REP,2\r\n"; the += changes only the local
        /// parameter, and the caller's string is left unchanged.
        /// </summary>
        private string buildCommand(string cmd)
        {
            return cmd += "\r\n";
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
