/*
 * Shows a small waiting window while one command runs through an OciusPaywareCommunicator.
 * Initialize stores the communicator and command, and OnShown subscribes to its events and opens
 * the status socket. The first Ready status sends the command with TxnConnect. A later Ready, an
 * error status or a socket error arms a two-second timer, and the timer closes the form. Event
 * handlers may run off the UI thread, so their label and timer changes go through
 * InvokeIfRequired. OnFormClosed removes the handlers, while the caller must disconnect the status
 * socket through Cleanup.
 */
using System;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public partial class frmOciusPaywareReports : Form
    {
        public OciusPaywareCommunicator _ociusPaywareCommunicator;
        private Timer _closeMeTimer;

        /// <summary>
        /// Marks the first Ready as the point where the command is sent, so any later Ready counts
        /// as completion.
        /// </summary>
        private bool _requestSent;
        /// <summary>
        /// Set only by CloseMe, so OnFormClosing lets that close through.
        /// </summary>
        private bool _closeMe;
        private string _command = "";

        public frmOciusPaywareReports()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the form is shown, because OnShown and OnFormClosed use the communicator
        /// without a null check. The timer stays disabled until TriggerCloseMe enables it.
        /// </summary>
        public void Initialize(OciusPaywareCommunicator ociusPaywareCommunicator, string command)
        {
            _closeMeTimer = new Timer();
            // The 2000 ms delay keeps the final message on screen for two seconds before the form
            // closes.
            _closeMeTimer.Interval = 2000;
            _closeMeTimer.Enabled = false;
            _closeMeTimer.Tick += _closeMeTimer_Tick;

            _command = command;
            _ociusPaywareCommunicator = ociusPaywareCommunicator;
        }

        private void _closeMeTimer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first means each arming leads to a single close attempt.
            _closeMeTimer.Enabled = false;
            CloseMe();
        }

        private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "ERROR";
                lblDL2.Text = e.Message;

                TriggerCloseMe();
            });
        }

        private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "ERROR";
                lblDL2.Text = e.Message;

                TriggerCloseMe();
            });
        }

        private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL2.Text = e.StatusDescription;
            });
        }

        private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                // Shows the screen message when Utility.ContainsData accepts it, and otherwise
                // falls back to the status description.
                lblDL2.Text = Utility.ContainsData(e.ScreenMessage) ? e.ScreenMessage : e.StatusDescription;
            });

            if (e.StatusCode == StatusCodes.Ready)
            {
                if (!_requestSent)
                {
                    _requestSent = true;
                    _ociusPaywareCommunicator.TxnConnect(_command);
                }
                else
                {
                    TriggerCloseMe();
                }
            }
            else if (e.StatusCode == StatusCodes.ServerConnectionFailed)
            {
                // A failed server connection asks the communicator to reconnect instead of
                // closing, so the form keeps waiting for further status.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer, "");
            }
            else if (e.StatusCode == StatusCodes.LoginRequired ||
                     e.StatusCode == StatusCodes.SubmittingOfflineTxns ||
                     e.StatusCode == StatusCodes.ServerError || 
                     e.StatusCode == StatusCodes.ServiceNotAllowed)
            {
                // These statuses end the run: the description is shown, and the form closes after
                // the timer delay.
                InvokeIfRequired(this, () =>
                {
                    lblDL2.Text = e.StatusDescription; 
                });

                TriggerCloseMe();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Removing the handlers stops later communicator events from reaching this closed
            // form.
            _ociusPaywareCommunicator.OnStatusMessageRecieved -= new OciusPaywareStatusMessageRecievedHandler(_ociusPaywareCommunicator_OnStatusMessageRecieved);
            _ociusPaywareCommunicator.OnTxnMessageRecieved -= new OciusPaywareTxnMessageRecievedHandler(_ociusPaywareCommunicator_OnTxnMessageRecieved);

            _ociusPaywareCommunicator.OnStatusSocketError -= new OciusPaywareStatusSocketErrorHandler(_ociusPaywareCommunicator_OnStatusSocketError);
            _ociusPaywareCommunicator.OnTxnSocketError -= new OciusPaywareTxnSocketErrorHandler(_ociusPaywareCommunicator_OnTxnSocketError);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // A user close is cancelled until CloseMe has set the flag, while closes for other
            // reasons pass through.
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            lblDL1.Text = "PROCESSING";
            lblDL2.Text = "Please wait...";

            // Pumping messages lets the new label texts paint before the socket connect begins.
            Application.DoEvents();
            Application.DoEvents();
            Application.DoEvents();

            // Subscribing here, rather than in Initialize, pairs these with the removals in
            // OnFormClosed.
            _ociusPaywareCommunicator.OnStatusMessageRecieved += new OciusPaywareStatusMessageRecievedHandler(_ociusPaywareCommunicator_OnStatusMessageRecieved);
            _ociusPaywareCommunicator.OnTxnMessageRecieved += new OciusPaywareTxnMessageRecievedHandler(_ociusPaywareCommunicator_OnTxnMessageRecieved);

            _ociusPaywareCommunicator.OnStatusSocketError += new OciusPaywareStatusSocketErrorHandler(_ociusPaywareCommunicator_OnStatusSocketError);
            _ociusPaywareCommunicator.OnTxnSocketError += new OciusPaywareTxnSocketErrorHandler(_ociusPaywareCommunicator_OnTxnSocketError);

            try
            {
                // If the connect throws, the exception message is shown and the form closes after
                // the timer delay.
                _ociusPaywareCommunicator.StatusSocketConnect();
            }
            catch (Exception ex)
            {
                InvokeIfRequired(this, () =>
                {
                    lblDL2.Text = ex.Message;
                });
                TriggerCloseMe();
            }
        }

        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, () => { lblDL1.Text = message; });
        }

        private void TriggerCloseMe()
        {
            // Enabling the timer, instead of closing at once, delays the close so the current
            // message stays readable.
            InvokeIfRequired(this, () => { _closeMeTimer.Enabled = true; });
        }

        private void CloseMe()
        {
            InvokeIfRequired(this, () =>
            {
                _closeMe = true;
                Close();
            });
        }

        /// <summary>
        /// When called off the control's thread, this runs the action synchronously on the UI
        /// thread through Invoke. Otherwise it runs the action directly.
        /// </summary>
        public void InvokeIfRequired(Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// The form never calls this itself, so the caller must call it to disconnect the status
        /// socket opened in OnShown.
        /// </summary>
        public void Cleanup()
        {
            _ociusPaywareCommunicator.StatusSocketDisconnect();
        }
    }
}
