/*
 * Drives a cloud payment terminal without blocking the caller. Each public command combines the
 * current store, token and terminal ids with a transaction type and an optional body, then runs it
 * on a new BackgroundWorker. On the worker, the request is serialized and POSTed. The first reply
 * yields a validation receipt whose URL is polled with GET every PollingInterval ms until the
 * receipt reports completed, error or timed out, or the reply carries an error field. Any
 * exception becomes an Exception-typed result. The finished MonerisCloudResult is delivered only
 * through OnMonerisCloudResult, raised from RunWorkerCompleted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
	#region Events

	public delegate void MonerisCloudResultHandler(
		object sender,
		MonerisCloudResultEventArgs e);

	public class MonerisCloudResultEventArgs : EventArgs
	{
		public MonerisCloudResult Result { get; set; }

		public MonerisCloudResultEventArgs(MonerisCloudResult result)
			: base()
		{
			this.Result = result;
		}
	}

	#endregion

	public class MonerisCloudClient
	{
		#region Events

		/// <summary>
		/// Raised once per command. With no subscriber, the result is dropped.
		/// </summary>
		public event MonerisCloudResultHandler OnMonerisCloudResult;
		
		#endregion

		#region Constructors

		public MonerisCloudClient()
		{

		}

		#endregion

		#region Properties

		public String GatewayUrl { get; set; }

		public String StoreId { get; set; }
		public String ApiToken { get; set; }
		public String TerminalId { get; set; }

		/// <summary>
		/// PollingInterval is the Thread.Sleep delay in ms between GETs. RequestTimeout is in ms
		/// and is applied only when greater than zero.
		/// </summary>
		public Int32 PollingInterval { get; set; }
		public Int32 RequestTimeout { get; set; }

		/// <summary>
		/// Only an exact empty string disables logging. The default null reaches File.AppendText,
		/// which throws, and AddLog swallows that.
		/// </summary>
		public String LogFile { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Like every command here, Pair returns as soon as the worker starts; the outcome arrives
		/// later through the event.
		/// </summary>
		public void Pair(string pairingToken)
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.Pair,
				new MonerisCloudRequestPair(pairingToken));

			this.ProcessRequest(requestRoot);
		}

		public void Initialization()
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.Initialization,
				null);

			this.ProcessRequest(requestRoot);
		}

		public void Unpair()
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.Unpair,
				null);

			this.ProcessRequest(requestRoot);
		}

		public void BatteryStatus()
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.BatteryStatus,
				null);

			this.ProcessRequest(requestRoot);
		}

		public void BatchClose()
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.BatchClose,
				null);

			this.ProcessRequest(requestRoot);
		}

		public void Purchase(
			String orderId,
			String amount,
			String entryMethod)
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.Purchase,
				new MonerisCloudRequestPurchase(
					orderId,
					amount,
					entryMethod,
					null));

			this.ProcessRequest(requestRoot);
		}

		/// <summary>
		/// Only the correction passes a transaction number; Purchase and IndRefund pass null.
		/// </summary>
		public void PurchaseCorrection(
			String orderId,
			String amount,
			String entryMethod,
			String txnNumber)
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.PurchaseCorrection,
				new MonerisCloudRequestPurchase(
					orderId,
					amount,
					entryMethod,
					txnNumber));

			this.ProcessRequest(requestRoot);
		}

		public void IndRefund(
			String orderId,
			String amount,
			String entryMethod)
		{
			MonerisCloudRequestRoot requestRoot = this.BuildRequest(
				MonerisCloudTransactionType.Refund,
				new MonerisCloudRequestPurchase(
					orderId,
					amount,
					entryMethod,
					null));

			this.ProcessRequest(requestRoot);
		}

		/// <summary>
		/// Credentials are copied from the properties at call time, so later changes to them do not
		/// affect a request already started.
		/// </summary>
		private MonerisCloudRequestRoot BuildRequest(
			MonerisCloudTransactionType transactionType,
			MonerisCloudRequestBase request)
		{
			return new MonerisCloudRequestRoot
			{
				StoreId = this.StoreId,
				ApiToken = this.ApiToken,
				TerminalId = this.TerminalId,
				TxnType = transactionType,
				Request = request
			};
		}

		private void ProcessRequest(MonerisCloudRequestRoot requestRoot)
		{
			// A new worker is made per call, so several commands can be in flight at once, each
			// raising its own event.
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(this.BgWorkerRequest_DoWork);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BgWorkerRequest_RunWorkerCompleted);

			worker.RunWorkerAsync(requestRoot);
		}

		private void BgWorkerRequest_DoWork(object sender, DoWorkEventArgs e)
		{
			MonerisCloudResult result = new MonerisCloudResult();
			Boolean isGet = false;
			
			try
			{
				// If the argument is not a request root, the cast yields null and the next line
				// throws, which the catch turns into an Exception result.
				result.Request = e.Argument as MonerisCloudRequestRoot;

				String requestJson = result.Request.SerializeObject();
				String reponseJson = this.Post(requestJson);
				this.AddLog(">> POST - " + reponseJson);
				// Example: the POST reply is not completed, so ValidationReceipt is stored, the
				// worker sleeps and GETs ReceiptUrl; a later GET reports completed, so
				// TransactionReceipt is parsed and the loop ends. The loop has no iteration cap.
				while (!this.IsResponseCompleted(isGet, reponseJson, result))
				{
					Thread.Sleep(this.PollingInterval);
					reponseJson = this.Get(result.ValidationReceipt.ReceiptUrl);
					isGet = true;
					this.AddLog(">> GET - " + reponseJson);
				}
			}
			catch (Exception ex)
			{
				this.AddLog(">> Error - " + ex?.ToString());
				result.ResponseType = MonerisCloudResponseType.Exception;
				result.Error = ex.Message;
			}

			// Set on every path, so the completed handler always gets a result object, possibly
			// only partly filled.
			e.Result = result;
		}

		private void BgWorkerRequest_RunWorkerCompleted(
			object sender,
			RunWorkerCompletedEventArgs e)
		{
			if (this.OnMonerisCloudResult != null)
			{
				this.OnMonerisCloudResult(
					this,
					new MonerisCloudResultEventArgs(
						e.Result as MonerisCloudResult));
			}
		}

		/// <summary>
		/// Reads the reply as a validation root. A non-empty error wins. The POST reply must store
		/// ValidationReceipt because the polling loop reads its ReceiptUrl. If the POST reply is
		/// already done, the method returns true with ResponseType ValidationReceipt and no
		/// TransactionReceipt. A GET reply is parsed a second time as a transaction root only once
		/// it is done. A missing Receipt throws, and the worker catches it.
		/// </summary>
		private Boolean IsResponseCompleted(
			Boolean isGet,
			String response,
			MonerisCloudResult result)
		{
			MonerisCloudResponseValidationRoot validationRoot = 
				JsonConvert.DeserializeObject<MonerisCloudResponseValidationRoot>(response);

			if (!String.IsNullOrEmpty(validationRoot.Error))
			{
				result.ResponseType = MonerisCloudResponseType.Error;
				result.Error = validationRoot.Error;

				return true;
			}

			if (!isGet)
			{
				result.ResponseType = MonerisCloudResponseType.ValidationReceipt;
				result.ValidationReceipt = validationRoot.Receipt;
			}

			if (validationRoot.Receipt.Completed ||
				validationRoot.Receipt.Error ||
				validationRoot.Receipt.TimedOut)
			{
				if (isGet)
				{
					result.ResponseType = MonerisCloudResponseType.TransactionReceipt;
					result.TransactionReceipt = 
						JsonConvert.DeserializeObject<MonerisCloudResponseTransactionRoot>(response).Receipt;
				}

				return true;
			}

			return false;
		}

		private String Post(String postBody)
		{
			// Encoding.ASCII turns any non-ASCII character into '?', and ContentLength is the byte
			// count.
			Byte[] byteArray = Encoding.ASCII.GetBytes(postBody);
			WebRequest request = WebRequest.Create(this.GatewayUrl);
			request.Method = "POST";
			request.ContentLength = byteArray.Length;
			request.ContentType = "application/json";

			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(byteArray, 0, byteArray.Length);
				stream.Close();
			}

			// Set after the body is written, so it governs GetResponse but not the earlier
			// GetRequestStream.
			if (this.RequestTimeout > 0)
			{
				request.Timeout = this.RequestTimeout;
			}

			return this.ProcessWebRequest(request);
		}

		private string Get(string url)
		{
			var request = WebRequest.Create(url);
			request.Method = "GET";

			if (this.RequestTimeout > 0)
			{
				request.Timeout = this.RequestTimeout;
			}

			return this.ProcessWebRequest(request);
		}

		private String ProcessWebRequest(WebRequest request)
		{
			// HttpWebRequest throws WebException for error statuses itself, so this check sees
			// only other non-OK codes such as 201 or 204.
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new Exception(
						"Invalid Status code received from Moneris Cloud. " +
						$"{response.StatusCode}, {response.StatusDescription}");
				}

				using (Stream stream = response.GetResponseStream())
				using (StreamReader reader = new StreamReader(stream, Encoding.Default))
				{
					String json = reader.ReadToEnd();

					reader.Close();
					stream.Close();
					response.Close();

					return json;
				}
			}
		}

		private void AddLog(String message)
		{
			if (this.LogFile == String.Empty)
				return;

			try
			{
				var sw = File.AppendText(this.LogFile);
				sw.WriteLine(DateTime.Now.ToString() + ": " + message);
				sw.Close();
				sw.Dispose();
			}
			catch { }
		}

		#endregion
	}
}
