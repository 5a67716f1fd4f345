/*
 * Supports a PaymentExpress pinpad with background calls, data types and a small on-disk cache.
 * Three BackgroundWorker subclasses each make one PaymentExpressServiceClient call off the calling
 * thread: a status check, a transaction start or a button press. The value each call returns
 * becomes the Result of the worker's RunWorkerCompleted event. Callers create a worker with the
 * client and its arguments, then call RunWorkerAsync; the button worker also needs a ButtonAction
 * as the argument. PaymentExpressPinpadUtils stores a single pending transaction as JSON in a file
 * under the common application data folder, where GetPendingTransaction can read it back.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling;
using System.Xml.Serialization;
using System.IO;
using Spire.Pdf;
using Spire.Pdf.Graphics;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressPayStatusBackgroundWoker : System.ComponentModel.BackgroundWorker
    {
        string _reference;
        PaymentExpressServiceClient _client;

        public PaymentExpressPayStatusBackgroundWoker(PaymentExpressServiceClient client, string reference)
        {
            this._client = client;
            this._reference = reference;
        }

        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            // Any DoWork handlers attached to the worker run first, before the client call.
            base.OnDoWork(e);

            // If StatusCheck throws, BackgroundWorker puts the exception in the completed event's
            // Error instead of a result.
            e.Result = this._client.StatusCheck(this._reference);
        }
    }

    public class PaymentExpressPayRequestBackgroundWoker : System.ComponentModel.BackgroundWorker
    {
        string _amount;

        string _transactionType;

        string _reference;

        string _merchantReference;

        bool _captureToken;

        PaymentExpressServiceClient _client;

        /// <summary>
        /// All values are stored at construction and passed unchanged to StartTransaction; the
        /// amount stays a string.
        /// </summary>
        public PaymentExpressPayRequestBackgroundWoker(PaymentExpressServiceClient client, string amount, string transactionType, string reference, string merchantReference, bool captureToken)
        {
            this._client = client;
            this._amount = amount;
            this._transactionType = transactionType;
            this._reference = reference;
            this._merchantReference = merchantReference;
            this._captureToken = captureToken;
        }

        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            base.OnDoWork(e);

            e.Result = this._client.StartTransaction(this._amount, this._transactionType, this._reference, this._merchantReference, this._captureToken);
        }
    }


    public class PaymentExpressButtonClickedBackgroundWoker : System.ComponentModel.BackgroundWorker
    {
        string _reference;
        PaymentExpressServiceClient _client;

        public PaymentExpressButtonClickedBackgroundWoker(PaymentExpressServiceClient client, string reference)
        {
            this._client = client;
            this._reference = reference;
        }

        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            base.OnDoWork(e);

            // The ButtonAction must be passed to RunWorkerAsync. Any other argument makes action
            // null, and the member access throws; BackgroundWorker then reports that as the
            // completed Error.
            ButtonAction action = e.Argument as ButtonAction;
            e.Result = this._client.ButtonClicked(this._reference, action.Name, action.Value);
        }
    }

    public class ButtonAction
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Data for an in-flight transaction, written to the cache file by SavePendingTransaction and
    /// read back by GetPendingTransaction.
    /// </summary>
    public class PaymentExpressPendingTransaction
    {
        public string TransactionId { get; set; }
        public decimal Amount { get; set; }
        public string MerchantReference { get; set; }
        public bool ForToken { get; set; }
        public string TransactionType { get; set; }
        public string TerminalId { get; set; }
    }

    public class PaymentExpressReceiptReadyEventArgs : EventArgs
    {
        public string Receipt { get; private set; }

        /// <summary>
        /// Width is nullable and can be changed after construction, while Receipt is set only by
        /// the constructor.
        /// </summary>
        public int? Width { get; set; }
        public PaymentExpressReceiptReadyEventArgs(int? iWidth, string iReceipt)
        {
            this.Receipt = iReceipt;
            this.Width = iWidth;
        }
    }

    /// <summary>
    /// Plain data object, not derived from Exception; it carries an error text and whether a cancel
    /// should follow.
    /// </summary>
    public class PaymentExpressException
    {
        public string Message { get; set; }

        public bool PerformCancel { get; set; }
    }


    public static class PaymentExpressPinpadUtils
    {
        /// <summary>
        /// The folder sits under CommonApplicationData, so every user on the machine shares the
        /// same cache file.
        /// </summary>
        private const string CustomClient_AppFolder = "TorradorCustomClient";
        private const string Cache_File = "PaymentExpress.txt";

        public static string GetStorePath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CustomClient_AppFolder);
        }

        public static string GetFullCacheFilePath()
        {
            return Path.Combine(GetStorePath(), Cache_File);
        }

        public static string GetCacheFileData()
        {
            // A missing file reads as an empty string rather than an error.
            string dataFile = Path.Combine(GetStorePath(), Cache_File);

            if (File.Exists(dataFile))
            {
                return File.ReadAllText(dataFile);
            }
            return "";
        }

        public static PaymentExpressPendingTransaction GetPendingTransaction()
        {
            try
            {
                string data = GetCacheFileData();

                // Only content that Utility.ContainsData accepts is deserialized. Read or parse
                // errors are caught and give null, so null means no usable pending transaction.
                if (Utility.ContainsData(data))
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentExpressPendingTransaction>(data);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static void SavePendingTransaction(PaymentExpressPendingTransaction tran)
        {
            // The whole file is overwritten, so only one pending transaction is kept at a time.
            SaveCacheFileData(Newtonsoft.Json.JsonConvert.SerializeObject(tran));
        }

        public static void ClearPendingTransaction()
        {
            // Clears the transaction by emptying the file rather than deleting it.
            SaveCacheFileData("");
        }

        public static void SaveCacheFileData(string data)
        {
            // WriteAllText creates or replaces the file but not its folder, so the store folder
            // must already exist.
            File.WriteAllText(GetFullCacheFilePath(), data);
        }
    }
}
