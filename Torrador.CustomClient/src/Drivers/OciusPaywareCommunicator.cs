/*
 * Talks to a payment terminal service over two TCP links. A command link to remoteCmdEP carries
 * comma-separated request and response lines, and a status link to remoteStatusEP only streams
 * progress lines. Login, Logout, SendTxnRecord and ContinueTxn build a command, TxnConnect opens a
 * fresh socket, and TxnConnectCallback starts the read loop before sending. TxnReceiveCallback
 * splits replies into lines, parses each with BuildTxnResponse and raises OnTxnMessageRecieved,
 * while StatusReceiveCallback raises OnStatusMessageRecieved for each status line. Handlers run on
 * socket callback threads, failures go to AddLog and the two error events, and static helpers
 * render an XML voucher as a text receipt.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// One instance owns one command socket and one status socket at a time, plus the unfinished
    /// status text carried between reads. Every public sending method replaces or reuses
    /// clientSock, so calls on one instance share that socket.
    /// </summary>
    public class OciusPaywareCommunicator
    {
        /// <summary>
        /// Separator for every outgoing command. Response parsing, GetStatusMessages and the split
        /// in MaskForLog use a literal ',' instead, so changing this alone would make the outgoing
        /// and incoming field layouts disagree.
        /// </summary>
        private const string SEP = ",";
        /// <summary>
        /// BuildTxnCmd writes this into the third command field with the format {0:00}, so 2 goes
        /// out as "02" and the sale value 1 below as "01".
        /// </summary>
        private const int TranType_Refund = 2;
        private const int TranType_Sale = 1;
        /// <summary>
        /// Added to the modifier when the cardholder is not present. BuildTxnCmd writes the
        /// modifier with {0:0000}, so 1000 goes out as "1000" and the plain value 0 as "0000".
        /// </summary>
        private const int MODIFIER_CNP = 1000;
        /// <summary>
        /// RegisterForAccount values: SendTxnRecord picks 3 when only registering the card and 1
        /// otherwise, and BuildTxnCmd writes the chosen number with ToString.
        /// </summary>
        private const int RegisterCard = 3;
        private const int DoNotRegisterCard = 1;

        /// <summary>
        /// Command socket. Each TxnConnect assigns a new one, ContinueTxn sends on it while it
        /// still polls as connected, and TxnSocketDisconnect closes it and sets it to null.
        /// </summary>
        private Socket clientSock;
        /// <summary>
        /// Status socket. CreateStatusSocket sets it and StatusSocketDisconnect sets it to null.
        /// </summary>
        private Socket statusSock;
        /// <summary>
        /// Both endpoints are fixed by the constructor, and every new command socket connects to
        /// remoteCmdEP.
        /// </summary>
        private IPEndPoint remoteCmdEP;
        private IPEndPoint remoteStatusEP;
        /// <summary>
        /// Raised when setting up, connecting or reading the status link fails. A failure during a
        /// read also ends the status read loop.
        /// </summary>
        public event OciusPaywareStatusSocketErrorHandler OnStatusSocketError;
        /// <summary>
        /// Raised for command link failures. It is also raised for a send attempted on a socket
        /// that no longer polls as connected, and for a response line BuildTxnResponse cannot
        /// parse.
        /// </summary>
        public event OciusPaywareTxnSocketErrorHandler OnTxnSocketError;
        /// <summary>
        /// Raised from inside StatusReceiveCallback, once for each status line whose third field is
        /// an integer.
        /// </summary>
        public event OciusPaywareStatusMessageRecievedHandler OnStatusMessageRecieved;
        /// <summary>
        /// Raised for transaction response lines whose result code and terminate flag match one of
        /// the cases in TxnReceiveCallback; other lines raise nothing.
        /// </summary>
        public event OciusPaywareTxnMessageRecievedHandler OnTxnMessageRecieved;

        /// <summary>
        /// Static, so one list serves every instance. StatusReceiveCallback fills it with the
        /// complete lines of one read, raises events for them and clears it before posting the next
        /// read.
        /// </summary>
        private static List<string> StatusMessages = new List<string>();
        /// <summary>
        /// Holds the text after the last line end of the previous status read. It is put in front
        /// of the next read, so a line split across two reads is handled as one.
        /// </summary>
        private string partialMessage = string.Empty;
        /// <summary>
        /// Log file path. An empty string turns AddLog into a no-op.
        /// </summary>
        private string _logFile = "";

        /// <summary>
        /// Only stores the endpoints and the log path. Nothing connects until StatusSocketConnect
        /// or one of the command methods is called.
        /// </summary>
        public OciusPaywareCommunicator(IPEndPoint cmdEP, IPEndPoint statusEP, string logFile)
        {
            remoteCmdEP = cmdEP;
            remoteStatusEP = statusEP;
            _logFile = logFile;
        }

        /// <summary>
        /// Sends "L2,userId,password,options" on a new command connection. BuildLoginCmd already
        /// ends the text with a line end and TxnSend adds another, so the command goes out followed
        /// by two line ends. The password is the third field, which MaskForLog replaces with ****
        /// before logging. The reply arrives through TxnReceiveCallback, and a Completed result
        /// whose text contains "Login Successful" is reported as LoginSuccess.
        /// </summary>
        public void Login(string userId, string password, string options)
        {
            // BuildLoginCmd reads loginCmd, userId, PIN and options. loginCmd "L2" becomes the
            // first field, which is also the prefix MaskForLog looks for.
            TxnConnect(BuildLoginCmd(new L2LoginCmd()
            {
                login = true,
                userId = userId,
                PIN = password,
                options = options,
                loginCmd = "L2"
            }));
        }

        /// <summary>
        /// Sends the fixed logout command on a new command connection. Success comes back as a
        /// Completed line containing "Logout Successful", which is reported as LogoutSuccess.
        /// </summary>
        public void Logout()
        {
            TxnConnect(BuildLogoutCmd());
        }

        /// <summary>
        /// Builds a TRecord for a sale or refund and sends it on a new command connection. The
        /// amount is written with the invariant culture, so 12.50m always goes out as "12.50" with
        /// a point, whatever the machine's culture. A refund picks transaction type 2 and a sale 1.
        /// cardHolderNotPresent gives modifier 1000 instead of 0, and registerCardOnly picks
        /// RegisterForAccount 3 instead of 1. The outcome comes back as events, not as a return
        /// value.
        /// </summary>
        public void SendTxnRecord(decimal txnAmount, string txnRef, string accountId, bool refund, bool cardHolderNotPresent, bool registerCardOnly)
        {
            // Logged before any connection attempt, so the entry appears even when connecting then
            // fails.
            AddLog(string.Format("SendTxnRecord {0}:{1}:{2}", txnAmount, txnRef, accountId));

            int modifier = 0;
            if (cardHolderNotPresent)
                modifier += MODIFIER_CNP;

            // Fields not set here keep whatever TRecord starts with, and BuildTxnCmd still writes
            // each of them in its fixed position.
            TxnConnect(new TRecord
            {
                TxnValue = txnAmount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                TxnReference = txnRef,
                AccoundID = accountId,
                transType = refund ? TranType_Refund : TranType_Sale,
                modifier = modifier,
                RegisterForAccount = registerCardOnly ? RegisterCard : DoNotRegisterCard
            });
        }

        /// <summary>
        /// Opens a new command socket and sends cmd once the connection completes. BeginConnect
        /// returns at once, so only setup errors are caught here; a refused or failed connection
        /// surfaces in TxnConnectCallback. cmd travels in the StateObject because that is how the
        /// callback reaches it.
        /// </summary>
        public void TxnConnect(string cmd)
        {
            try
            {
                clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Set before connecting, while the socket is still unbound.
                clientSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                clientSock.BeginConnect(remoteCmdEP, new AsyncCallback(TxnConnectCallback), new StateObject() { workSocket = clientSock, cmd = cmd });
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Works like the string overload, but the command text is built here by BuildTxnCmd. An
        /// exception from building it is therefore caught by this catch and reported as a txn
        /// socket error. The record is also kept on the state object alongside the socket.
        /// </summary>
        public void TxnConnect(TRecord txnRecord)
        {
            try
            {
                clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                clientSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                StateObject state = new StateObject();
                state.workSocket = clientSock;
                // Built before BeginConnect, so a formatting failure stops the call before any
                // connection attempt starts.
                state.cmd = BuildTxnCmd(txnRecord);
                state.txnRecord = txnRecord;
                clientSock.BeginConnect(remoteCmdEP, new AsyncCallback(TxnConnectCallback), state);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Runs when the connect attempt finishes. EndConnect rethrows a failed connection, which
        /// the catch turns into OnTxnSocketError, and then no command is sent. The read is posted
        /// before the send, so the receive loop is already running when the service answers.
        /// </summary>
        private void TxnConnectCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                // Complete the connection.
                state.workSocket.EndConnect(ar);
                TxnReceive(state);
                // The same state object serves both the read loop and the send, so SendCallback
                // and TxnReceiveCallback see the same socket.
                TxnSend(state, state.cmd);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Completes the status connection and starts its read loop. Nothing is ever sent on the
        /// status link.
        /// </summary>
        private void StatusConnectCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                // Complete the connection.
                state.workSocket.EndConnect(ar);
                StatusReceive(state);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnStatusSocketError != null)
                    OnStatusSocketError(this, new OciusPaywareStatusSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Posts the first read of the status loop. StatusReceiveCallback posts each later one, so
        /// only one read is outstanding at a time.
        /// </summary>
        private void StatusReceive(StateObject state)
        {
            try
            {
                // Begin receiving the data from the remote device.
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(StatusReceiveCallback), state);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnStatusSocketError != null)
                    OnStatusSocketError(this, new OciusPaywareStatusSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Handles one chunk of the status stream. The chunk is joined to partialMessage and cut
        /// into complete lines, and each line longer than one character is split on commas. Field 2
        /// gives the status code and field 4, if present, the parameters. The code is mapped to a
        /// fixed description and screen prompt and raised as OnStatusMessageRecieved. The loop
        /// stops with only a log entry when the socket is gone or the peer closes. Any exception
        /// also stops it and raises OnStatusSocketError, and restarting needs StatusSocketConnect.
        /// </summary>
        private void StatusReceiveCallback(IAsyncResult ar)
        {
            AddLog("StatusReceiveCallback");
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                // A socket closed or set to null elsewhere ends the loop here without an error
                // event.
                if (state.workSocket == null || !state.workSocket.Connected)
                {
                    AddLog("StatusReceiveCallback>>Disconnected>>");
                    return;
                }

                // Zero bytes means the remote side closed the connection, so no further read is
                // posted.
                int count = state.workSocket.EndReceive(ar);
                if (count <= 0)
                {
                    AddLog("StatusReceiveCallback>>Disconnected>>");
                    return;
                }

                // Decoded as ASCII, so any byte above 127 becomes '?'.
                string message = Encoding.ASCII.GetString(state.buffer, 0, count);
                AddLog("StatusReceiveCallback>>message>>" + message);

                state.sb.Append(message);
                // state.sb is emptied at the end of every pass, so the carried-over text lives
                // only in partialMessage and is added back here exactly once.
                var statusMessages = partialMessage + state.sb.ToString();
                // IndexOf gives -1 when no line end is present. With a two-character line end such
                // as \r\n, sepIndex then becomes 1 and the loop below does not run. For
                // "a,b,7,\r\nx," the line end is at 6 and sepIndex is 8, so "a,b,7," is stored and
                // "x," remains.
                var sepIndex = statusMessages.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
                // sepIndex is at least 2 only when a line end was found, and that is what keeps
                // this loop going.
                while (sepIndex > 1)
                {
                    // Line ends are stripped before the line is stored, so a blank line becomes an
                    // empty entry that the length check below skips.
                    StatusMessages.Add(statusMessages.Substring(0, sepIndex).Replace(Environment.NewLine, string.Empty));
                    statusMessages = statusMessages.Substring(sepIndex, statusMessages.Length - sepIndex);
                    sepIndex = statusMessages.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
                }
                // Whatever follows the last line end, possibly nothing, is kept for the next read.
                partialMessage = statusMessages != string.Empty ? statusMessages : string.Empty;

                foreach (string sMessage in StatusMessages)
                {
                    AddLog("StatusReceiveCallback>>" + sMessage);
                    // Entries of zero or one character are logged above but raise no event.
                    if (sMessage.Length > 1)
                    {
                        // Split keeps empty fields, so positions stay fixed: "x,,7,y,p" gives five
                        // fields, a status code of 7 and Parameters "p". A line with fewer than
                        // three fields throws when field 2 is read. The outer catch then reports
                        // it, and the read loop is not posted again.
                        List<string> statusCmds = GetStatusMessages(sMessage);
                        OciusPaywareStatusMessageArgs sCmd = new OciusPaywareStatusMessageArgs();
                        int val = -1;
                        // A non-numeric code field is only logged as a general error and raises
                        // nothing.
                        if (int.TryParse(statusCmds[2], out val))
                        {
                            // The cast accepts any integer. A value that no case below lists keeps
                            // the description the args object starts with and an empty screen
                            // message.
                            sCmd.StatusCode = (StatusCodes)val;
                            if (statusCmds.Count > 4)
                                sCmd.Parameters = statusCmds[4];

                            // Cases that set no screen text below therefore report an empty
                            // string.
                            sCmd.ScreenMessage = string.Empty;
                            // Each case sets a fixed description and, where the customer needs a
                            // prompt, the screen text; many waiting states share "Please Wait".
                            // Some descriptions differ from the enum name; RejectingTransaction,
                            // for example, is described as "Transaction Declined".
                            switch (sCmd.StatusCode)
                            {
                                case StatusCodes.WaitingForGratuity: sCmd.StatusDescription = "Waiting for Gratuity"; sCmd.ScreenMessage = "Enter Gratuity"; break;
                                case StatusCodes.GratuityBeenEntered: sCmd.StatusDescription = "Gratuity been entered"; break;
                                case StatusCodes.AwaitingCard: sCmd.StatusDescription = "Awaiting Card"; sCmd.ScreenMessage = "Present/Insert Card"; break;
                                case StatusCodes.SwipeCard: sCmd.StatusDescription = "Swipe Card"; sCmd.ScreenMessage = "Swipe/Remove Card"; break;
                                case StatusCodes.CardInserted: sCmd.StatusDescription = "Card Inserted"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.CardRemoved: sCmd.StatusDescription = "Card Removed"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.CardProcessing: sCmd.StatusDescription = "Card Processing"; sCmd.ScreenMessage = "Do Not Remove Card"; break;
                                case StatusCodes.ChangeCard: sCmd.StatusDescription = "Change Card"; sCmd.ScreenMessage = "Use Alternative Payment Method"; break;
                                case StatusCodes.KeyInCardDetailsEntry: sCmd.StatusDescription = "Key in card details entry"; sCmd.ScreenMessage = "Key Card Number"; break;
                                case StatusCodes.WaitingForCashback: sCmd.StatusDescription = "Waiting for Cashback"; sCmd.ScreenMessage = "Enter Cashback"; break;
                                case StatusCodes.PinEntry: sCmd.StatusDescription = "Pin Entry"; sCmd.ScreenMessage = "Enter PIN"; break;
                                case StatusCodes.RiskManagementComplete: sCmd.StatusDescription = "Risk Management Complete"; break;
                                case StatusCodes.AuthorisingTransaction: sCmd.StatusDescription = "Authorising Transaction"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.WaitingForResult: sCmd.StatusDescription = "Waiting for Result"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.AuthResultReceived: sCmd.StatusDescription = "Authorisation Result Received"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.PrintingMerchantReceipt: sCmd.StatusDescription = "Printing Merchant Receipt"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.SigConfirmationRequired: sCmd.StatusDescription = "Signature Confirmation Required"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.ContinueRequired: sCmd.StatusDescription = "Continue Required"; break;
                                case StatusCodes.ConfirmAuthCode: sCmd.StatusDescription = "Confirm Authroisation Code"; sCmd.ScreenMessage = "Confirm Authorisation Code"; break;
                                case StatusCodes.ConfirmingTransaction: sCmd.StatusDescription = "Confirming Transaction"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.RejectingTransaction: sCmd.StatusDescription = "Transaction Declined"; sCmd.ScreenMessage = "Declined"; break;
                                case StatusCodes.FinalResultReceived: sCmd.StatusDescription = "Final Result Received"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.VoiceReferral: sCmd.StatusDescription = "Voice Referral Required"; sCmd.ScreenMessage = "Referral"; break;
                                case StatusCodes.RemoveCard: sCmd.StatusDescription = "Request to Remove Card"; sCmd.ScreenMessage = "Remove Card"; break;
                                case StatusCodes.DownloadingFile: sCmd.StatusDescription = "Downloading config file"; sCmd.ScreenMessage = "Loading"; break;
                                case StatusCodes.UpdatingPED: sCmd.StatusDescription = "Updating PED with new config file"; sCmd.ScreenMessage = "Loading"; break;
                                case StatusCodes.CardDataRetrieval: sCmd.StatusDescription = "Receiving Card Data"; break;
                                case StatusCodes.StartingTransaction: sCmd.StatusDescription = "Starting Transaction"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.PerformingDownload: sCmd.StatusDescription = "Performing config file download"; sCmd.ScreenMessage = "Loading"; break;
                                case StatusCodes.RequestingReport: sCmd.StatusDescription = "Requesting Report"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.ExpiryDateRequired: sCmd.StatusDescription = "Expriry date input required"; sCmd.ScreenMessage = "Enter Expiry Date MM/YY"; break;
                                case StatusCodes.StartDateRequired: sCmd.StatusDescription = "Start date input required"; sCmd.ScreenMessage = "Valid From MM/YY"; break;
                                case StatusCodes.AVSHouseNumberRequired: sCmd.StatusDescription = "House number input required"; sCmd.ScreenMessage = "Enter House Number"; break;
                                case StatusCodes.AVSPostCodeRequired: sCmd.StatusDescription = "Post Code input required"; sCmd.ScreenMessage = "Enter Post Code"; break;
                                case StatusCodes.CSCRequired: sCmd.StatusDescription = "Card CSC entry required"; sCmd.ScreenMessage = "Enter Card Security Code"; break;
                                case StatusCodes.LoginRequired: sCmd.StatusDescription = "Account log in required"; break;
                                case StatusCodes.Ready: sCmd.StatusDescription = "Device is ready"; sCmd.ScreenMessage = "Ready"; break;
                                case StatusCodes.CardNotAccepted: sCmd.StatusDescription = "Card Not Accepted"; sCmd.ScreenMessage = "Not Accepted"; break;
                                case StatusCodes.TransactionCancelled: sCmd.StatusDescription = "Transaction has been cancelled"; sCmd.ScreenMessage = "Transaction Void"; break;
                                case StatusCodes.PrintingCustomerReceipt: sCmd.StatusDescription = "Printing customer receipt"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.InitialisingPED: sCmd.StatusDescription = "Initialising PED"; sCmd.ScreenMessage = "Please Wait"; break;
                                case StatusCodes.PEDUnavailable: sCmd.StatusDescription = "PED is unavailable"; break;
                                case StatusCodes.CardApplicationSelection: sCmd.StatusDescription = "Card application input required"; sCmd.ScreenMessage = "Select Payment Type"; break;
                                case StatusCodes.RetryDownload: sCmd.StatusDescription = "Retry file download"; break;
                                case StatusCodes.RestartAfterSoftwareUpdate: sCmd.StatusDescription = "Restart after software update"; break;
                                case StatusCodes.UnsafeDownload: sCmd.StatusDescription = "Unsafe Download"; break;
                                case StatusCodes.UnexpectedLogin: sCmd.StatusDescription = "Unexpected Login"; break;
                                case StatusCodes.RegisterForAccountOnFile: sCmd.StatusDescription = "Register for account on file"; break;
                                case StatusCodes.AwaitingTokenId: sCmd.StatusDescription = "Awaiting token ID"; break;
                                case StatusCodes.DownloadComplete: sCmd.StatusDescription = "Download complete"; break;
                                case StatusCodes.DownloadStillBeenPrepared: sCmd.StatusDescription = "Download still been prepared"; break;
                                case StatusCodes.ServerConnectionFailed: sCmd.StatusDescription = "Server connection failed"; break;
                                case StatusCodes.ResumeDownload: sCmd.StatusDescription = "Resume Download"; break;
                                case StatusCodes.CardError: sCmd.StatusDescription = "Card Error"; break;
                                case StatusCodes.UpdateTransactionValueDecision: sCmd.StatusDescription = "Update Transaction Value Decision"; break;
                                case StatusCodes.InvalidAmount: sCmd.StatusDescription = "Invalid amount entered"; break;
                                case StatusCodes.MerchantRefRequired: sCmd.StatusDescription = "Merchant Reference Required"; break;
                                case StatusCodes.EnterAmount: sCmd.StatusDescription = "Enter Amount"; sCmd.ScreenMessage = "Please Enter Amount"; break;
                                case StatusCodes.ConfirmAuthorisation: sCmd.StatusDescription = "Confirm Autorisation"; break;
                                case StatusCodes.CardExpired: sCmd.StatusDescription = "Card Expired"; sCmd.ScreenMessage = "Card has Expired"; break;
                                case StatusCodes.InvalidAccount: sCmd.StatusDescription = "Invalid Account"; break;
                                case StatusCodes.InvalidCaptureMethod: sCmd.StatusDescription = "Invalid Caputre Method"; break;
                                case StatusCodes.InvalidCardNumber: sCmd.StatusDescription = "Invalid Card Number"; break;
                                case StatusCodes.InvalidConfiguration: sCmd.StatusDescription = "Invalid Configuration"; break;
                                case StatusCodes.InvalidExpiryDate: sCmd.StatusDescription = "Invalid Expiry Date"; break;
                                case StatusCodes.InvalidTrack2Format: sCmd.StatusDescription = "Invalid Track 2 Format"; break;
                                case StatusCodes.InvalidTransactionType: sCmd.StatusDescription = "Invalid Transaction Type"; break;
                                case StatusCodes.KeyedEntryNotAllowed: sCmd.StatusDescription = "Keyed Entry Not Allowed"; break;
                                case StatusCodes.CardSchemeNotRecognised: sCmd.StatusDescription = "Card Scheme Not Recognised"; break;
                                case StatusCodes.TransactionTypeNotAllowed: sCmd.StatusDescription = "Transaction Type Not Allowed"; break;
                                case StatusCodes.InvalidCardSecurityCode: sCmd.StatusDescription = "Invalid Card Security Number"; break;
                                case StatusCodes.MerchantReceipt: sCmd.StatusDescription = "Merchant Receipt Received"; break;
                                case StatusCodes.InvalidAuthCode: sCmd.StatusDescription = "Invalid Authorisation Code"; break;
                                case StatusCodes.PinBlocked: sCmd.StatusDescription = "Pin Blocked"; sCmd.ScreenMessage = "Pin is Blocked"; break;
                                case StatusCodes.PinTryLimitExceeded: sCmd.StatusDescription = "Pin Try Limit Exceeded"; sCmd.ScreenMessage = "Pin try limit Exceeded"; break;
                                case StatusCodes.CannotContinueTransaction: sCmd.StatusDescription = "Cannot Continue Transaction"; sCmd.ScreenMessage = "Transaction Cancelled"; break;
                                case StatusCodes.PromptForAuthCode: sCmd.StatusDescription = "Prompt for Authorisation Code"; break;
                                case StatusCodes.InvalidAuthorisationCode: sCmd.StatusDescription = "Invalid Authorisation Code"; break;
                                case StatusCodes.OfflineTxnFailed: sCmd.StatusDescription = "Offline Transaction Failed"; break;
                                case StatusCodes.ContactlessInitSuccess: sCmd.StatusDescription = "Initialisation of Contactless Successful"; break;
                                case StatusCodes.PinEntered: sCmd.StatusDescription = "Pin Entered"; sCmd.ScreenMessage = "Pin Entered"; break;
                                case StatusCodes.CardSwiped: sCmd.StatusDescription = "Card Swiped"; sCmd.ScreenMessage = "Card Swiped"; break;
                                case StatusCodes.CancellingTransaction: sCmd.StatusDescription = "Cancelling Transaction"; sCmd.ScreenMessage = "Cancelling Transaction"; break;
                                case StatusCodes.CardPresented: sCmd.StatusDescription = "Card Presented"; sCmd.ScreenMessage = "Card Presented"; break;
                                case StatusCodes.ServerError: sCmd.StatusDescription = "Server Error"; break;
                                case StatusCodes.OptionalDownloadAvailable: sCmd.StatusDescription = "Optional Download Available"; break;
                                case StatusCodes.CardNotRecognised: sCmd.StatusDescription = "Card Not Recognised"; sCmd.ScreenMessage = "Card Not Recognised"; break;
                                case StatusCodes.CardSchemeNotAllowTxn: sCmd.StatusDescription = "Card Scheme Does Not Allow Transaction"; break;
                                case StatusCodes.ConnectionFailedDownload: sCmd.StatusDescription = "Connection Failed On Download"; break;
                                case StatusCodes.OfflineStoreIsFull: sCmd.StatusDescription = "Offline Store Is Full"; break;
                                case StatusCodes.BarcodeInitialisation: sCmd.StatusDescription = "Barcode Initialisation"; break;
                                case StatusCodes.BarcodeResult: sCmd.StatusDescription = "Barcode Result Received"; break;
                                case StatusCodes.BarcodeClosed: sCmd.StatusDescription = "Barcode Closed"; break;
                                case StatusCodes.BarcodeScanItem: sCmd.StatusDescription = "Barcode Scan Item"; sCmd.ScreenMessage = "Scan Barcode"; break;
                                case StatusCodes.AwaitingKBDCapture: sCmd.StatusDescription = "Awaiting Keyboard Capture"; break;
                                case StatusCodes.AwaitingNFCSmartCard: sCmd.StatusDescription = "Awaiting NFC Card Read"; break;
                                case StatusCodes.CustomerReceipt: sCmd.StatusDescription = "Customer Receipt Received"; break;
                                // Only sets a description. A Disconnect status does not stop this
                                // read loop, which goes on until the socket itself closes.
                                case StatusCodes.Disconnect: sCmd.StatusDescription = "Disconnected"; break;
                            }


                            // Handlers run inside this callback, so the next read is not posted
                            // until every handler for every line in this chunk has returned.
                            if (OnStatusMessageRecieved != null)
                                OnStatusMessageRecieved(this, sCmd);
                        }
                        else
                        {
                            AddLog("StatusRecieveCallback>>GeneralError");
                        }
                    }
                }
                // Emptied because the unfinished text is already held in partialMessage; keeping
                // it here as well would feed it into the next pass twice.
                Clear(state.sb);

                // Cleared so that lines already raised are not raised again with the next chunk.
                StatusMessages.Clear();

                // Posts the next read with the same state object, which keeps the loop going.
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(StatusReceiveCallback), state);
            }
            catch (Exception ex)
            {
                // Reached on any failure in this pass, including a short line or a handler that
                // throws. Because the next read is not posted, the status loop ends here.
                AddLog(ex.Message + ":" + ex.StackTrace);

                if (OnStatusSocketError != null)
                    OnStatusSocketError(this, new OciusPaywareStatusSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Handles one chunk of the command stream and parses every complete line in it. Only
        /// EndReceive is wrapped in the try. A disposed socket, as after TxnSocketDisconnect or
        /// CloseCtrl, ends the loop silently, and a socket error is reported and also ends it. The
        /// same state object is passed to the next read, so a tail without a line end carries over
        /// in its builder.
        /// </summary>
        private void TxnReceiveCallback(IAsyncResult ar)
        {
            AddLog("TxnReceiveCallback");
            StateObject state = (StateObject)ar.AsyncState;
            int count = 0;

            try
            {
                count = state.workSocket.EndReceive(ar);
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
                return;
            }

            AddLog("TxnReceiveCallback>>Count>>" + count.ToString());

            // Zero bytes means the remote side closed. The loop ends with only a log entry and no
            // event.
            if (count > 0)
            {
                // Decoded with Encoding.Default, the system code page, unlike the ASCII decoding
                // of the status stream.
                state.sb.Append(Encoding.Default.GetString(state.buffer, 0, count));
                // Bytes keep building up in state.sb until a line end arrives. Then each
                // complete line is parsed as one transaction response.
                while (state.sb.ToString().Contains(Environment.NewLine))
                {
                    string pending = state.sb.ToString();
                    // Length of the first line including its line end. For "0,1\r\n5," with \r\n
                    // this is 5, which leaves "5," after it.
                    int lineEnd = pending.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
                    // From here to the end of the pass, state.sb holds only this one line. That is
                    // why each event below can pass state.sb.ToString() as the raw line in
                    // Parameters.
                    state.sb.Clear().Append(pending, 0, lineEnd);
                    // Text made only of line ends is thrown away without parsing. The builder
                    // is still cleared below, so it does not join the next response.
                    if (state.sb.ToString().Replace(Environment.NewLine, "").Length > 1)
                    {
                        // The raw line still ends with its line end, so after the split inside
                        // BuildTxnResponse the last field carries it too.
                        string rawString = state.sb.ToString();

                        AddLog("TxnReceiveCallback>>sb>>" + rawString);

                        // BuildTxnResponse throws if the first field is not an integer or
                        // there are fewer than 18 fields. That is reported through
                        // OnTxnSocketError, the line is dropped and the next one is read.
                        TRecordResponse response;
                        try
                        {
                            response = BuildTxnResponse(rawString);
                        }
                        catch (Exception ex)
                        {
                            AddLog(ex.Message + ":" + ex.StackTrace);
                            if (OnTxnSocketError != null)
                                OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
                            Clear(state.sb);
                            // The unread tail has to be restored here because continue skips the
                            // clearing at the bottom of the loop; without it the following lines
                            // would be lost.
                            state.sb.Append(pending, lineEnd, pending.Length - lineEnd);
                            continue;
                        }
                        // Each case maps a response result code, often only together with the
                        // terminate flag, to one event. Combinations that no case covers raise
                        // nothing, and the line is simply dropped.
                        switch (response.Result)
                        {
                            // Raised whatever the terminate flag says.
                            case TxnResponseCodes.TimeoutWaitingForCard:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.TimeoutWaitingForCard, Parameters = state.sb.ToString(), StatusDescription = "Timeout Waiting For Card", TRecord = response });
                                break;

                            case TxnResponseCodes.CancelledTxn:
                                // Only a final line (terminate flag "1") is reported, and field 17
                                // of the response is passed as the screen message.
                                if (response.TerminateLoop == "1")
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.TransactionCancelled, ScreenMessage = response.CustomerVerificationMethod, Parameters = state.sb.ToString(), StatusDescription = "Transaction Cancelled", TRecord = response });
                                break;

                            // The branches are tried in this order. Login and logout texts are
                            // matched case-sensitively and regardless of the terminate flag. The
                            // rest need flag "1" and compare lowercased text, so "Offline Upload
                            // Successfull" gives OfflineUploadSuccess, but any text containing
                            // "complete" is taken as a reprint first. A final line that matches
                            // none of them counts as a successful payment, and a non-final one
                            // raises nothing.
                            case TxnResponseCodes.Completed:
                                if (response.CustomerVerificationMethod.Contains("Logout Successful"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.LogoutSuccess, StatusDescription = "Logout Success", TRecord = response });
                                }
                                else if (response.CustomerVerificationMethod.Contains("Login Successful"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.LoginSuccess, StatusDescription = "Login Success", TRecord = response });
                                }
                                else if ((response.TerminateLoop == "1") && response.CustomerVerificationMethod.ToLower().Contains("complete"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.ReprintSuccess, Parameters = state.sb.ToString(), StatusDescription = "Receipt Reprint Succesfull", TRecord = response });
                                }
                                else if ((response.TerminateLoop == "1") && response.CustomerVerificationMethod.ToLower().Contains("offline upload successfull"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.OfflineUploadSuccess, Parameters = state.sb.ToString(), StatusDescription = "Offline Txn Upload Success", TRecord = response });
                                }
                                else if ((response.TerminateLoop == "1") && response.CustomerVerificationMethod.ToLower().Contains("offline upload failed"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.OfflineUploadFailed, Parameters = state.sb.ToString(), StatusDescription = "Offline Txn Upload Failed", TRecord = response });
                                }
                                else if ((response.TerminateLoop == "1") && response.CustomerVerificationMethod.ToLower().Contains("no offline txns"))
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.NoOfflineTxns, Parameters = state.sb.ToString(), StatusDescription = "No Offline Txns", TRecord = response });
                                }
                                else if (response.TerminateLoop == "1")
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.SuccesfullPayment, Parameters = state.sb.ToString(), StatusDescription = "Succesfull Payment", TRecord = response });
                                }
                                break;

                            // Declined here and Rejected further down both become
                            // UnsuccesfullPayment, and only on the final line.
                            case TxnResponseCodes.Declined:
                                if (response.TerminateLoop == "1")
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.UnsuccesfullPayment, Parameters = state.sb.ToString(), StatusDescription = "Unsuccesfull Payment", TRecord = response });
                                }
                                break;

                            // PedUserNotLoggedIn, PedUserAlreadyLoggedIn, ReprintReportFailed,
                            // UnspecifiedError2, EFTNotConfigured and CardSchemeNotRecognised each
                            // raise their event whatever the terminate flag says.
                            case TxnResponseCodes.PedUserNotLoggedIn:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.PedUserNotLoggedIn, Parameters = state.sb.ToString(), StatusDescription = "Ped User Not Logged In", TRecord = response });
                                break;

                            case TxnResponseCodes.PedUserAlreadyLoggedIn:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.PedUserAlreadyLoggedIn, Parameters = state.sb.ToString(), StatusDescription = "Ped User Already Logged In", TRecord = response });
                                break;

                            case TxnResponseCodes.ReprintReportFailed:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.RePrintFailed, Parameters = state.sb.ToString(), StatusDescription = "Receipt Reprint Failed", TRecord = response });
                                break;

                            // Reported under the ServiceNotAllowed status.
                            case TxnResponseCodes.UnspecifiedError2:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.ServiceNotAllowed, Parameters = state.sb.ToString(), StatusDescription = "Service Not Allowed", TRecord = response });
                                break;

                            case TxnResponseCodes.Authorised:
                                // An interim Authorised line (flag "0") asks the caller to confirm
                                // the auth code. The final Authorised line raises nothing.
                                if (response.TerminateLoop == "0")
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.ConfirmAuthCode, Parameters = state.sb.ToString(), StatusDescription = "Confirm Auth", TRecord = response });
                                }
                                break;

                            case TxnResponseCodes.EFTNotConfigured:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.EFTNotConfigured, Parameters = state.sb.ToString(), StatusDescription = "EFT Not Configured", TRecord = response });
                                break;

                            case TxnResponseCodes.CardSchemeNotRecognised:
                                if (OnTxnMessageRecieved != null)
                                    OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.CardSchemeNotRecognised, Parameters = state.sb.ToString(), StatusDescription = "Card Scheme Not Recognised", TRecord = response });
                                break;

                            case TxnResponseCodes.Rejected:
                                if (response.TerminateLoop == "1")
                                {
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.UnsuccesfullPayment, Parameters = state.sb.ToString(), StatusDescription = "Unsuccesfull Payment", TRecord = response });
                                }
                                break;

                            default:
                                // Other codes are reported only when they are negative and final.
                                // The description is field 17 of the response and, unlike the
                                // other cases, no TRecord is attached. Positive unlisted codes
                                // raise nothing.
                                if ((response.TerminateLoop == "1") && ((int)response.Result < 0))
                                    if (OnTxnMessageRecieved != null)
                                        OnTxnMessageRecieved(this, new OciusPaywareStatusMessageArgs() { StatusCode = StatusCodes.UnsuccesfullPayment, Parameters = state.sb.ToString(), StatusDescription = response.CustomerVerificationMethod });
                                break;
                        }
                    }
                    // The line is cleared once it has been seen, whether or not a response
                    // was parsed from it; text after its line end is kept for the next one.
                    Clear(state.sb);
                    state.sb.Append(pending, lineEnd, pending.Length - lineEnd);
                }
                // Posted only after every complete line in this chunk has been handled, so the
                // handlers for one chunk finish before the next chunk is read.
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(TxnReceiveCallback), state);
            }
            else AddLog("TxnReceiveCallback>>ShutingDown>>");
        }

        /// <summary>
        /// Completes an asynchronous disconnect whose state is a StateObject, and reports a failure
        /// as a txn socket error.
        /// </summary>
        private void DisconnectCallback(IAsyncResult ar)
        {
            AddLog("DisconnectCallback");
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                state.workSocket.EndDisconnect(ar);
            }
            catch (Exception ex)
            {
                AddLog("DisconnectCallback Error:" + ex.Message + "Stack Trace:" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// There is no catch here. A failure to post the first read goes to the catch in
        /// TxnConnectCallback, and then the command is not sent.
        /// </summary>
        private void TxnReceive(StateObject state)
        {
            // Begin receiving the data from the remote device.
            state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(TxnReceiveCallback), state);
        }

        /// <summary>
        /// Poll waits up to 1000 microseconds (1 ms) and reports readable when data is waiting or
        /// when the peer has closed. Readable with nothing Available therefore means closed, which
        /// gives false. Otherwise the socket's Connected flag decides, and a null socket counts as
        /// not connected.
        /// </summary>
        private bool IsSocketConnected(Socket s)
        {
            if (s != null)
                if (s.Poll(1000, SelectMode.SelectRead) && (s.Available == 0)) return false;
                else return s.Connected;
            else return false;
        }

        /// <summary>
        /// Sends data plus a line end on the socket in state, but only if it still polls as
        /// connected. Otherwise nothing is sent, and the caller learns of it only through
        /// OnTxnSocketError because the method returns nothing. Completion is logged in
        /// SendCallback.
        /// </summary>
        private void TxnSend(StateObject state, string data)
        {
            try
            {
                if (IsSocketConnected(state.workSocket))
                {
                    // Logged through MaskForLog, so the login password and any MGRPIN= value are
                    // starred out in the log file.
                    AddLog("Send>>" + MaskForLog(data));
                    // ASCII encoding turns any non-ASCII character into '?'. Commands from
                    // BuildLoginCmd, BuildLogoutCmd and BuildTxnCmd already end in a line end, so
                    // they go out with two.
                    byte[] byteData = Encoding.ASCII.GetBytes(data + Environment.NewLine);
                    state.workSocket.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), state);
                }
                else
                {
                    AddLog("Socket not open for sending. cmd:" + MaskForLog(data));
                    if (OnTxnSocketError != null)
                        OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs("Socket not open for sending"));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        /// <summary>
        /// Hides secrets in a command before it is logged. A login line keeps every field but the
        /// third, so "L2,u,p,o" becomes "L2,u,****,o". Otherwise everything from the first
        /// "MGRPIN=" on is replaced, so "CONTTXN,n,MGRPIN=x" becomes "CONTTXN,n,MGRPIN=****". Any
        /// other text, and null, comes back unchanged.
        /// </summary>
        private static string MaskForLog(string data)
        {
            if (data == null)
                return data;

            if (data.StartsWith("L2" + SEP))
            {
                string[] parts = data.Split(',');
                // A login line with two or fewer fields has no password field and falls through to
                // the MGRPIN check.
                if (parts.Length > 2)
                {
                    parts[2] = "****";
                    return string.Join(SEP, parts);
                }
            }

            int pinIndex = data.IndexOf("MGRPIN=");
            // Anything after the value is dropped along with it, since the whole tail is cut.
            if (pinIndex >= 0)
                return data.Substring(0, pinIndex) + "MGRPIN=****";

            return data;
        }

        /// <summary>
        /// Finishes a send started by TxnSend. The byte count is only logged, and a failed send is
        /// reported as a txn socket error.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                // Complete sending the data to the remote device.
                int bytesSent = state.workSocket.EndSend(ar);
                AddLog(string.Format("Sent {0} bytes to server", bytesSent));
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnTxnSocketError != null)
                    OnTxnSocketError(this, new OciusPaywareTxnSocketErrorEventArgs(ex.Message));
            }
        }

        //*********************************
        //Parsing
        //*********************************
        public string BuildLoginCmd(L2LoginCmd login)
        {
            // Joins the four fields with no escaping, so a comma inside userId, PIN or options
            // would shift the fields the line splits into.
            return login.loginCmd + SEP + login.userId + SEP + login.PIN + SEP + login.options + Environment.NewLine;
        }

        public string BuildLogoutCmd()
        {
            // Fixed logout line, which already ends with a line end.
            return "O,0" + Environment.NewLine;
        }

        /// <summary>
        /// Writes the 30 TRecord fields in a fixed order separated by SEP, followed by a line end.
        /// The order is the wire layout, so moving or adding a field shifts every later position. A
        /// null field passed directly comes out empty. The type field uses {0:00} and the modifier
        /// {0:0000}, so a refund with no cardholder present contains ",02,1000,".
        /// </summary>
        public static string BuildTxnCmd(TRecord txnRecord)
        {
            var output = string.Empty;
            // The catch only rethrows, so an exception reaches the caller unchanged, and
            // TxnConnect(TRecord) catches it.
            try
            {
                output = string.Concat(txnRecord.msgType, SEP,
                        txnRecord.accNumber, SEP,
                        string.Format("{0:00}", txnRecord.transType), SEP,
                        string.Format("{0:0000}", txnRecord.modifier), SEP,
                        txnRecord.PoSRoutingBillID, SEP,
                        txnRecord.PANTrack2, SEP,
                        txnRecord.CSC, SEP,
                        txnRecord.ExpiryDate, SEP,
                        txnRecord.IssueNumber, SEP,
                        txnRecord.StartDate, SEP,
                        txnRecord.TxnValue, SEP,
                        txnRecord.CashBackValue, SEP,
                        txnRecord.BankAccNo, SEP,
                        txnRecord.SortCode, SEP,
                        txnRecord.ChequeNo, SEP,
                        txnRecord.ChequeType, SEP,
                        txnRecord.CardholderName, SEP,
                        txnRecord.CardholderBillingAddress, SEP,
                        txnRecord.EFTSN, SEP,
                        txnRecord.AuthSource, SEP,
                        txnRecord.AuthCode, SEP,
                        txnRecord.TxnDateTime, SEP,
                        txnRecord.TxnReference, SEP,
                        txnRecord.AccoundID, SEP,
                        txnRecord.Gratuity, SEP,
                        txnRecord.NDIValue, SEP,
                        txnRecord.RegisterForAccount.ToString(), SEP,
                        txnRecord.TokenID.ToString(), SEP,
                        txnRecord.SupressDonation.ToString(), SEP,
                        txnRecord.SupressGratuity.ToString(),
                        Environment.NewLine);
                return output;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends "CONTTXN,&lt;id&gt;", followed by "," and data when Utility.ContainsData accepts
        /// the data. ReplaceAccount data is first prefixed with "MGRPIN=" and
        /// VoiceReferalAuthorised data with "AUTHCODE=". The line goes on the current command
        /// socket if it still polls as connected, and otherwise on a new connection. A true result
        /// only means the send or connect was started, and failures arrive later as events.
        /// Exceptions from building the line propagate after the exit log.
        /// </summary>
        public bool ContinueTxn(OciusContinueActionIDs continueId, string data = "")
        {
            // ReplaceAccount data is masked because it becomes the MGRPIN value.
            AddLog("Entered ContinueTxn(" + continueId.ToString() + "," + (continueId == OciusContinueActionIDs.ReplaceAccount ? "****" : data) + ")");
            bool result = false;

            string continueMsg = string.Empty;
            try
            {
                if (data == string.Empty)
                    continueMsg = "CONTTXN," + ((int)continueId).ToString() + ",";

                if (continueId == OciusContinueActionIDs.ReplaceAccount)
                    data = "MGRPIN=" + data;

                if (continueId == OciusContinueActionIDs.VoiceReferalAuthorised)
                    data = "AUTHCODE=" + data;

                // The id is written as its integer value, so an action whose value is 4 gives
                // "CONTTXN,4".
                continueMsg = "CONTTXN," + ((int)continueId).ToString();

                // Only append data if it contains some data!
                if (Utility.ContainsData(data))
                    continueMsg = continueMsg + SEP + data;

                // Reusing the open socket keeps the running TxnReceiveCallback loop, so the reply
                // is read by the same loop that read the original transaction.
                if (clientSock != null && this.IsSocketConnected(clientSock))
                {
                    // A fresh state object only carries the socket to TxnSend and SendCallback;
                    // the read loop keeps its own state and buffer.
                    StateObject state = new StateObject();
                    state.workSocket = clientSock;
                    state.cmd = continueMsg;
                    this.TxnSend(state, continueMsg);
                }
                else
                {
                    // With no usable socket, the line is sent on a new command connection, which
                    // also starts a new read loop.
                    this.TxnConnect(continueMsg);
                }
                return result = true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs both on return and when an exception is thrown. result stays false in the
                // second case, so the log shows which one happened.
                AddLog("Exiting ContinueTxn - Result = " + result.ToString());
            }
        }

        /// <summary>
        /// Formats the amount to be sent to the host
        /// </summary>
        private bool FormatAmount(string amount, out string formattedAmount)
        {
            // Parses with NumberStyles.AllowDecimalPoint only, so a sign, a thousands separator or
            // surrounding spaces make it fail, and the current culture decides the decimal
            // separator. Where that separator is a point, "12.50" becomes "12.50", while "-1" or "
            // 5" returns false with an empty string.
            bool result = false;

            try
            {
                decimal decAmount = decimal.Parse(amount, System.Globalization.NumberStyles.AllowDecimalPoint);
                formattedAmount = decAmount.ToString();
                return result = true;
            }
            catch
            {
                formattedAmount = string.Empty;
                return result;
            }
        }

        /// <summary>
        /// Parses one comma-separated response line into a TRecordResponse. A comma inside any
        /// field shifts all later fields. Fields 0 to 17 are always copied. Later fields are copied
        /// only for exactly 31, 32 or 33 fields, or for 40 or more, and each set adds to the one
        /// before; other counts leave them unset. The last field keeps any line end the caller left
        /// on the text.
        /// </summary>
        public static TRecordResponse BuildTxnResponse(string txnResponse)
        {
            const int dateIndex = 9;

            TRecordResponse txnResult = new TRecordResponse();
            string[] parsedResponse = txnResponse.Split(',');
            // The cast accepts any integer, even one that no TxnResponseCodes member names, and
            // such values reach the default case in TxnReceiveCallback.
            txnResult.Result = (TxnResponseCodes)int.Parse(parsedResponse[0]);
            txnResult.TerminateLoop = parsedResponse[1];
            txnResult.TotalTxnValueProcessed = parsedResponse[2];
            txnResult.CashbackValue = parsedResponse[3];
            txnResult.GratuityValue = parsedResponse[4];
            txnResult.PAN = parsedResponse[5];
            txnResult.ExpiryDate = parsedResponse[6];
            txnResult.IssueNo = parsedResponse[7];
            txnResult.StartDate = parsedResponse[8];

            // Only a 14-character field is read as a date: characters 0-3 are the year, 4-5 the
            // month, 6-7 the day, 8-9 the hour, 10-11 the minute and 12-13 the second. Non-digits
            // or out-of-range parts throw, and any other length leaves TxnDateTime unset.
            if (parsedResponse[dateIndex].Length == 14)
            {
                var year = int.Parse(parsedResponse[dateIndex].Substring(0, 4));
                var month = int.Parse(parsedResponse[dateIndex].Substring(4, 2));
                var day = int.Parse(parsedResponse[dateIndex].Substring(6, 2));
                var hour = int.Parse(parsedResponse[dateIndex].Substring(8, 2));
                var minutes = int.Parse(parsedResponse[dateIndex].Substring(10, 2));
                var sec = int.Parse(parsedResponse[dateIndex].Substring(12, 2));
                txnResult.TxnDateTime = new DateTime(year, month, day, hour, minutes, sec);
            }

            txnResult.MerchantNumber = parsedResponse[10];
            txnResult.TerminalID = parsedResponse[11];
            txnResult.SchemeName = parsedResponse[12];
            txnResult.FloorLimit = parsedResponse[13];
            txnResult.EFTSeqNumber = parsedResponse[14];
            txnResult.AuthCode = parsedResponse[15];
            txnResult.ReferralTelNo = parsedResponse[16];
            txnResult.CustomerVerificationMethod = parsedResponse[17];

            // Fields 18 to 30 are copied only when the line has exactly 31 fields. Lines of 18 to
            // 30 fields keep only the first 18.
            if (parsedResponse.Length == 31)
            {
                txnResult.CaptureMethod = parsedResponse[18];
                txnResult.TxnCurrencyCode = parsedResponse[19];
                txnResult.OriginalTxnValue = parsedResponse[20];
                txnResult.OriginalCashbackValue = parsedResponse[21];
                txnResult.OriginalGratuityValue = parsedResponse[22];
                txnResult.OriginalTxnCurrencyCode = parsedResponse[23];
                txnResult.BarclaycardFreedomDiscValue = parsedResponse[24];
                txnResult.BarclaycardFreedomRedemptionValue = parsedResponse[25];
                txnResult.AccountonFileRegResult = parsedResponse[26];
                txnResult.TokenID = parsedResponse[27];
                txnResult.AVSPostCodeResult = parsedResponse[28];
                txnResult.AVSHouseNumberResult = parsedResponse[29];
                txnResult.CSCResult = parsedResponse[30];
            }

            if (parsedResponse.Length == 32)
            {
                txnResult.CaptureMethod = parsedResponse[18];
                txnResult.TxnCurrencyCode = parsedResponse[19];
                txnResult.OriginalTxnValue = parsedResponse[20];
                txnResult.OriginalCashbackValue = parsedResponse[21];
                txnResult.OriginalGratuityValue = parsedResponse[22];
                txnResult.OriginalTxnCurrencyCode = parsedResponse[23];
                txnResult.BarclaycardFreedomDiscValue = parsedResponse[24];
                txnResult.BarclaycardFreedomRedemptionValue = parsedResponse[25];
                txnResult.AccountonFileRegResult = parsedResponse[26];
                txnResult.TokenID = parsedResponse[27];
                txnResult.AVSPostCodeResult = parsedResponse[28];
                txnResult.AVSHouseNumberResult = parsedResponse[29];
                txnResult.CSCResult = parsedResponse[30];
                txnResult.CardNumberHash = parsedResponse[31];
            }

            if (parsedResponse.Length == 33)
            {
                txnResult.CaptureMethod = parsedResponse[18];
                txnResult.TxnCurrencyCode = parsedResponse[19];
                txnResult.OriginalTxnValue = parsedResponse[20];
                txnResult.OriginalCashbackValue = parsedResponse[21];
                txnResult.OriginalGratuityValue = parsedResponse[22];
                txnResult.OriginalTxnCurrencyCode = parsedResponse[23];
                txnResult.BarclaycardFreedomDiscValue = parsedResponse[24];
                txnResult.BarclaycardFreedomRedemptionValue = parsedResponse[25];
                txnResult.AccountonFileRegResult = parsedResponse[26];
                txnResult.TokenID = parsedResponse[27];
                txnResult.AVSPostCodeResult = parsedResponse[28];
                txnResult.AVSHouseNumberResult = parsedResponse[29];
                txnResult.CSCResult = parsedResponse[30];
                txnResult.CardNumberHash = parsedResponse[31];
                txnResult.VGISReference = parsedResponse[32];
            }

            // With 40 or more fields, everything up to field 39 is filled and anything beyond is
            // ignored. Lines of 34 to 39 fields match none of these blocks.
            if (parsedResponse.Length >= 40)
            {
                txnResult.CaptureMethod = parsedResponse[18];
                txnResult.TxnCurrencyCode = parsedResponse[19];
                txnResult.OriginalTxnValue = parsedResponse[20];
                txnResult.OriginalCashbackValue = parsedResponse[21];
                txnResult.OriginalGratuityValue = parsedResponse[22];
                txnResult.OriginalTxnCurrencyCode = parsedResponse[23];
                txnResult.BarclaycardFreedomDiscValue = parsedResponse[24];
                txnResult.BarclaycardFreedomRedemptionValue = parsedResponse[25];
                txnResult.AccountonFileRegResult = parsedResponse[26];
                txnResult.TokenID = parsedResponse[27];
                txnResult.AVSPostCodeResult = parsedResponse[28];
                txnResult.AVSHouseNumberResult = parsedResponse[29];
                txnResult.CSCResult = parsedResponse[30];
                txnResult.CardNumberHash = parsedResponse[31];
                txnResult.VGISReference = parsedResponse[32];
                txnResult.Trac1DisData = parsedResponse[33];
                txnResult.CharityDonationValue = parsedResponse[34];
                txnResult.CharityMerchantNo = parsedResponse[35];
                txnResult.OriginalCharityDonationValue = parsedResponse[36];
                txnResult.TransactionID = parsedResponse[37];
                txnResult.AuthServerName = parsedResponse[38];
                txnResult.CardSchemeNo = parsedResponse[39];
            }
            return txnResult;
        }

        /// <summary>
        /// Starts an asynchronous connect of a new status socket. Setup errors are reported here
        /// with a prefix, and a failed connection is reported later from StatusConnectCallback.
        /// </summary>
        private void CreateStatusSocket()
        {
            statusSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            statusSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                StateObject state = new StateObject();
                statusSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                state.workSocket = statusSock;
                statusSock.BeginConnect(remoteStatusEP, new AsyncCallback(StatusConnectCallback), state);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ":" + ex.StackTrace);
                if (OnStatusSocketError != null)
                    OnStatusSocketError(this, new OciusPaywareStatusSocketErrorEventArgs("Error connecting to status socket. Error: " + ex.Message));
            }
        }

        /// <summary>
        /// Each call polls the socket for up to 1 ms through IsSocketConnected, and a null socket
        /// counts as not connected.
        /// </summary>
        public bool IsStatusSocketConencted()
        {
            if (statusSock != null)
            {
                return this.IsSocketConnected(statusSock);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same check for the command socket. It is false after TxnSocketDisconnect, which sets the
        /// socket to null.
        /// </summary>
        public bool IsTxnSocketConencted()
        {
            if (clientSock != null)
            {
                return this.IsSocketConnected(clientSock);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shuts down and closes each socket that reports Connected, command socket first, and only
        /// logs any exception. Closing makes a pending command read complete on a disposed socket,
        /// which TxnReceiveCallback treats as a silent end of its loop. Unlike the two Disconnect
        /// methods, this leaves the fields holding the closed sockets.
        /// </summary>
        public void CloseCtrl()
        {
            AddLog("CloseCtrl");
            try
            {
                if (clientSock.Connected)
                {
                    clientSock.Shutdown(SocketShutdown.Both);
                    clientSock.Close();
                }
                if (statusSock.Connected)
                {
                    statusSock.Shutdown(SocketShutdown.Both);
                    statusSock.Close();
                }
            }
            catch (Exception ex)
            {
                AddLog("CloseCtrl>>" + ex.Message);
            }
        }

        /// <summary>
        /// Split keeps empty fields, so "a,,b" gives three entries and field positions stay fixed.
        /// </summary>
        private List<string> GetStatusMessages(string message)
        {
            List<string> output = new List<string>();
            foreach (var part in message.Split(','))
                output.Add(part);
            return output;
        }

        /// <summary>
        /// Public entry point for opening the status link. Call it again to restart a read loop
        /// that has ended.
        /// </summary>
        public void StatusSocketConnect()
        {
            CreateStatusSocket();
        }

        /// <summary>
        /// Closes the status socket only when it still polls as connected, then sets the field to
        /// null so IsStatusSocketConencted reports false.
        /// </summary>
        public void StatusSocketDisconnect()
        {
            if ((IsSocketConnected(statusSock) == true))
            {
                AddLog("StatusSocket>>Close");
                statusSock.Shutdown(SocketShutdown.Both);
                statusSock.Close();
                statusSock = null;
            }
        }

        /// <summary>
        /// Same for the command socket. A pending read then ends through the
        /// ObjectDisposedException branch of TxnReceiveCallback, which returns without an event.
        /// </summary>
        public void TxnSocketDisconnect()
        {
            if ((IsSocketConnected(clientSock) == true))
            {
                AddLog("TxnSocket>>Close");
                clientSock.Shutdown(SocketShutdown.Both);
                clientSock.Close();
                clientSock = null;
            }
        }

        /// <summary>
        /// Parses the XML voucher and lays it out as text. Parse errors propagate to the caller,
        /// since only BuildReceiptData catches its own exceptions.
        /// </summary>
        public static string BuildCustomerReceiptData(string receiptData)
        {
            return BuildReceiptData(BuildCustomerReceipt(receiptData));
        }

        /// <summary>
        /// Drops text before the first '&lt;' and after the last '&gt;', so
        /// "x&lt;a&gt;..&lt;/a&gt;\r\n" is reduced to "&lt;a&gt;..&lt;/a&gt;". Text with no '&lt;'
        /// throws from Substring, because IndexOf gives -1.
        /// </summary>
        public static OciusPaywareVoucherDetails BuildCustomerReceipt(string receiptData)
        {
            OciusPaywareVoucherDetails customerReceipt = new OciusPaywareVoucherDetails();
            receiptData = receiptData.Substring(receiptData.IndexOf("<"), receiptData.Length - receiptData.IndexOf("<"));
            receiptData = receiptData.Substring(0, receiptData.LastIndexOf(">") + 1);

            using (StringReader stringReader = new System.IO.StringReader(receiptData))
            using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // Maps the XML onto the voucher type. A layout the type does not match makes
                // Deserialize throw an InvalidOperationException.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(OciusPaywareVoucherDetails));
                customerReceipt = (OciusPaywareVoucherDetails)xmlSerializer.Deserialize(xmlReader);
            }
            return customerReceipt;
        }

        public static string BuildReceiptData(OciusPaywareVoucherDetails receipt)
        {
            try
            {
                List<string> sReceipt = new List<string>();
                if (receipt == null)
                    return "<nothing to print>";

                //String CARD HOLDER COPY RECEIPT
                int linelength = 31;
                string ch_copy = "*** CARDHOLDER COPY ***";
                // Centring pads to (31 - length) / 2 + length. The 23-character heading gets (31 -
                // 23) / 2 = 4 leading spaces and ends at column 27.
                sReceipt.Add(ch_copy.PadLeft(((linelength - ch_copy.Length) / 2) + ch_copy.Length) + Environment.NewLine);

                sReceipt.Add(string.Empty + Environment.NewLine);

                sReceipt.Add(receipt.Header + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);

                var dashedLine = string.Empty;
                sReceipt.Add(dashedLine.PadLeft(linelength, '-') + Environment.NewLine);
                sReceipt.Add(receipt.CardScheme + Environment.NewLine);
                sReceipt.Add(receipt.PAN + Environment.NewLine);
                sReceipt.Add(receipt.TxnType + Environment.NewLine);
                sReceipt.Add(receipt.CaptureMethod + Environment.NewLine);

                sReceipt.Add(string.Empty + Environment.NewLine);
                sReceipt.Add(receipt.CreditDebitMessage.PadLeft(((linelength - receipt.CreditDebitMessage.Length) / 2) + receipt.CreditDebitMessage.Length) + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                // The label sits on the left and the value on the right: the label is padded so
                // that currency plus amount end at column 31. With a one-character currency and
                // "12.50", "Amount:" is padded to 25. A value longer than 31 characters gives a
                // negative width, PadRight throws, and the catch returns the error text.
                sReceipt.Add("Amount:".PadRight(linelength - (receipt.CurrencyAbbreviation.Length + receipt.Amount.Length)) + receipt.CurrencyAbbreviation + receipt.Amount + Environment.NewLine);
                sReceipt.Add("TOTAL:".PadRight(linelength - (receipt.CurrencyAbbreviation.Length + receipt.Amount.Length)) + receipt.CurrencyAbbreviation + receipt.Amount + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                // Text longer than the line is not cut. The computed width is then below its
                // length, and PadLeft returns it unchanged.
                sReceipt.Add(receipt.CVM.PadLeft(((linelength - receipt.CVM.Length) / 2) + receipt.CVM.Length) + Environment.NewLine);
                sReceipt.Add(receipt.KeepText1.PadLeft(((linelength - receipt.KeepText1.Length) / 2) + receipt.KeepText1.Length) + Environment.NewLine);
                sReceipt.Add(receipt.KeepText2.PadLeft(((linelength - receipt.KeepText2.Length) / 2) + receipt.KeepText2.Length) + Environment.NewLine);
                // PTID, MID and TID are right-aligned the same way, each label padded to 31 minus
                // the value's length.
                sReceipt.Add("PTID:".PadRight(linelength - receipt.PTID.Length) + receipt.PTID + Environment.NewLine);
                sReceipt.Add("MID:".PadRight(linelength - receipt.MID.Length) + receipt.MID + Environment.NewLine);
                sReceipt.Add("TID:".PadRight(linelength - receipt.TID.Length) + receipt.TID + Environment.NewLine);
                // Convert.ToDateTime parses with the current culture, and the date and time lines
                // below are formatted with it too. The same voucher can therefore print
                // differently on machines with other settings.
                DateTime txnDate = Convert.ToDateTime(receipt.TxnDateTime);
                sReceipt.Add("DATE:".PadRight(linelength - txnDate.ToShortDateString().Length) + txnDate.ToShortDateString() + Environment.NewLine);
                sReceipt.Add("TIME:".PadRight(linelength - txnDate.ToLongTimeString().Length) + txnDate.ToLongTimeString() + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);

                string hifenline = string.Empty;
                sReceipt.Add(hifenline.PadLeft(32,'-') + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);

                // The account-on-file block is printed only when AccountOnFile reads "true" in any
                // letter case.
                if (receipt.AccountOnFile.ToLower() == "true")
                {
                    sReceipt.Add(string.Empty + Environment.NewLine);
                    sReceipt.Add("Account On File");
                    sReceipt.Add("Registration Details");
                    sReceipt.Add("Result::".PadRight(linelength - receipt.TokenRegistrationResult.Length) + receipt.TokenRegistrationResult + Environment.NewLine);
                    sReceipt.Add("Token ID::".PadRight(linelength - receipt.TokenID.Length) + receipt.TokenID + Environment.NewLine);
                    string hifenline2 = string.Empty;
                    sReceipt.Add(hifenline2.PadLeft(linelength, '-') + Environment.NewLine);
                    sReceipt.Add(string.Empty + Environment.NewLine);
                }
                // The auth code, reference, AID and app sequence lines use the same right
                // alignment and are printed whether or not the account-on-file block was.
                sReceipt.Add("Authcode:".PadRight(linelength - receipt.AuthCode.Length) + receipt.AuthCode + Environment.NewLine);
                sReceipt.Add("Ref:".PadRight(linelength - receipt.Reference.Length) + receipt.Reference + Environment.NewLine);
                sReceipt.Add("AID:".PadRight(linelength - receipt.AID.Length) + receipt.AID + Environment.NewLine);
                sReceipt.Add("App Seq:".PadRight(linelength - receipt.AppSeq.Length) + receipt.AppSeq + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                string hifenline3 = string.Empty;
                sReceipt.Add(hifenline3.PadLeft(linelength, '-') + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                // The footer is centred with the same formula as the heading.
                sReceipt.Add(receipt.Footer.PadLeft(((linelength - receipt.Footer.Length) / 2) + receipt.Footer.Length) + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                sReceipt.Add(string.Empty + Environment.NewLine);
                // Most lines already carry their own line end, so they are joined without a
                // separator.
                return string.Concat(sReceipt);
            }
            catch (Exception ex)
            {
                return "<error printing>:" + ex.Message;
            }
        }

        /// <summary>
        /// Appends one line, stamped with the local time, to the log file. The file is opened and
        /// closed on every call. Any failure to open or write is swallowed, so logging never
        /// interrupts the socket code, but that entry is lost.
        /// </summary>
        public void AddLog(string message)
        {
            if (_logFile == string.Empty)
                return;

            try
            {
                System.IO.StreamWriter sw = System.IO.File.AppendText(_logFile);
                sw.WriteLine(DateTime.Now.ToString() + ": " + message);
                sw.Close();
                sw.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Setting Length to 0 empties the builder while keeping its allocated capacity for the
        /// next chunk.
        /// </summary>
        public void Clear(StringBuilder sb)
        {
            sb.Length = 0;
        }
    }
}
