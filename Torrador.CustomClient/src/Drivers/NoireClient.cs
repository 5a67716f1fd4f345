using System;
using System.Text;
using Torrador.Win.DeviceHandling.Devices;

#region Additional namespaces
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
#endregion

namespace Torrador.CustomClient.Drivers { 
    /// <summary>
    /// Noire is a credit and debit card reader.
    /// </summary>
    public class NoireClient
    {
        #region Timeout Constants

        /// <summary>
        /// 6 minutes
        /// </summary>
        private const int Timeout_PairDevice    = 6 * 1000 * 60;             

        /// <summary>
        /// 6 seconds
        /// </summary>
        private const int Timeout_QueryDevice   = 6 * 1000;

        /// <summary>
        /// 6 minutes
        /// </summary>
        private const int Timeout_BusinessClose = 6 * 1000 * 60;            

        /// <summary>
        /// 20 seconds
        /// </summary>
        private const int Timeout_Tms           = 20 * 1000;            

        #endregion

        /// <summary>
        /// Constructor method for the Nore payment terminal class.
        /// </summary>
        /// <param name="noire"></param>
        public NoireClient(Noire noire)
        {
            // This is needed to handle the Invalid header return value - is needed on terminals even though
            // it shows as sucessful transaction.
            SetAllowUnsafeHeaderParsing20();            
            this.Noire = noire;
        }

        /// <summary>
        /// Provides all external configuration to driver.
        /// </summary>
        private Noire Noire { get; set; }

        /// <summary>
        /// Low level method for sending a request to the payment device.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postString"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public string Post(string url, string postString, int timeout)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            if (timeout > 0) {request.Timeout = timeout;}
            request.Credentials = new NetworkCredential(this.Noire.LoginName, this.Noire.Password);

            byte[] byteArray = Encoding.ASCII.GetBytes(postString);
            request.ContentLength = byteArray.Length;
            using (Stream dataStream = request.GetRequestStream()) 
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception(string.Format("Invalid Status code received from the payment device. {0}, {1}", response.StatusCode, response.StatusDescription));
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStream, System.Text.Encoding.Default))
                    {
                        string result = sr.ReadToEnd();
                        sr.Close();
                        responseStream.Close();
                        response.Close();

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Low level method for sending a request to the payment device.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public string Get(string url, int timeout)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "GET";

            if (timeout > 0) {request.Timeout = timeout;}
            request.Credentials = new NetworkCredential(this.Noire.LoginName, this.Noire.Password);

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception(string.Format("Invalid Status code received from the payment device. {0}, {1}", response.StatusCode, response.StatusDescription));
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStream, Encoding.Default))
                    {
                        string result = sr.ReadToEnd();
                        sr.Close();
                        responseStream.Close();
                        response.Close();

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Used for pairing the POS terminal with the terminal. This process will exchange encryption keys and 
        /// configure the device to the TDMS.
        /// </summary>
        /// <returns></returns>
        public OciusTransactionResult InitializeDevice()
        {
            string url = string.Format("http://{0}/cgi-bin/initialize?date={1}&ip={2}&port={3}&terminalid={4}&clearmem={5}",
                                        this.Noire.TerminalIpAddress, 
                                        DateTime.Now.ToString("yyyyMMddHHmmss"), 
                                        this.Noire.TDMSIpAddress, 
                                        this.Noire.TDMSIpAddressPort, 
                                        this.Noire.TerminalId, 
                                        "no");

            string res = Get(url, Timeout_PairDevice);
            if (string.IsNullOrEmpty(res))
                throw new Exception("No response received from the device.");

            string[] resValues = res.Split('=');
            int outValue;
            if (resValues.Length != 2 || !int.TryParse((string)resValues.GetValue(1), out outValue))
                throw new Exception(string.Format("Invalid response received. {0}", res));

            return (OciusTransactionResult)outValue;
        }

        /// <summary>
        /// Used for card processing.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NoireCardPaymentResponse CollectPayment(NoireCardPaymentRequest request)
        {
            string url = string.Format("http://{0}/cgi-bin/cardpayment", this.Noire.TerminalIpAddress);
            string requestXml = NoireCardPaymentRequest.ToXml(request);

            AddLog(">> POST - " + requestXml.ToString());
            string res = Post(url, requestXml, this.Noire.Timeout * 1000);
            AddLog(">> RESULT - " + res.ToString());

            return NoireCardPaymentResponse.FromXml(res);
        }

        /// <summary>
        /// Used internally to determine if the POS to device connection is working.
        /// </summary>
        /// <returns></returns>
        public NoireClientQueryResponse Query()
        {
            string url = string.Format("http://{0}/cgi-bin/admin/query?terminalId={1}&tranID={2}&info=0",
                                        this.Noire.TerminalIpAddress, 
                                        this.Noire.TerminalId, 
                                        Guid.NewGuid().ToString());

            return NoireClientQueryResponse.FromXml(Get(url, Timeout_QueryDevice));
        }

        /// <summary>
        /// Used to close the daily totals.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public NoireClientDayCloseResponse CloseDay(NoireClientDayCloseRequest request)
        {
            string url = string.Format("http://{0}/cgi-bin/cardpayment", this.Noire.TerminalIpAddress);
            string bscReqString = NoireClientDayCloseRequest.ToXml(request);

            return NoireClientDayCloseResponse.FromXml(Post(url, bscReqString, Timeout_BusinessClose));
        }

        /// <summary>
        /// Used to synchronise the POS device key and encryption keys.
        /// </summary>
        /// <returns></returns>
        public int Sync()
        {
            return tms("sync");
        }

        public int Host1Download()
        {
            return tms("Host1Download");
        }

        public int Host2Download()
        {
            return tms("Host2Download");
        }

        /// <summary>
        /// Method used to verify the device is alive.
        /// </summary>
        /// <returns></returns>
        public string IsAlive()
        {
            string url = string.Format("http://{0}/cgi-bin/cardpayment", this.Noire.TerminalIpAddress);
            return Get(url, Timeout_QueryDevice);
        }

        private int tms(string function)
        {
            string url = string.Format("http://{0}/cgi-bin/admin/tms?function={1}&type=partial&ip={2}&port={3}",
                                        this.Noire.TerminalIpAddress, 
                                        function,
                                        this.Noire.TDMSIpAddress, 
                                        this.Noire.TDMSIpAddressPort);
            
            string res = Get(url, Timeout_Tms);
            string[] resValues = res.Split('=');
            int outValue;
            if (resValues.Length != 2 || !int.TryParse((string)resValues.GetValue(1), out outValue))
                throw new Exception(string.Format("Invalid response received. {0}", res));
            return outValue;
        }

        /// <summary>
        /// Convert a date string into a date. Dates are in the format YYYYMMDD: 20060324 is March 24th 2006.
        /// </summary>
        /// <param name="dateString"></param>
        /// <returns></returns>
        public static DateTime ConvertToDate(string dateString)
        {
            if (dateString == string.Empty)
                return DateTime.MinValue;

            string year = dateString.Substring(0, 4);
            string month = dateString.Substring(4, 2);
            string day = dateString.Substring(6, 2);

            int iyear = Convert.ToInt32(year);
            int imonth = Convert.ToInt32(month);
            int iday = Convert.ToInt32(day);

            return new DateTime(iyear, imonth, iday, 0, 0, 0);
        }

        /// <summary>
        /// Convert a time string into a date. Time are in the format HHMMSS: 221000 = 10pm.
        /// </summary>
        /// <param name="timeString"></param>
        /// <returns></returns>
        public static TimeSpan ConvertToTime(string timeString)
        {
            if (timeString == string.Empty)
                return TimeSpan.MinValue;

            string hour = timeString.Substring(0, 2);
            string minute = timeString.Substring(2, 2);
            string second = timeString.Substring(4, 2);

            int shour = Convert.ToInt32(hour);
            int sminute = Convert.ToInt32(minute);
            int ssecond = Convert.ToInt32(second);

            return new TimeSpan(shour, sminute, ssecond);
        }

        /// <summary>
        /// Helper method for retrieving xml formatted values from the device response.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetResponseValueOrEmpty(XmlElement element, string name)
        {
            XmlNode node = element.SelectSingleNode(name);
            if (node != null)
                return node.InnerText;
            else
                return "";
        }

        /// <summary>
        /// Helper method for converting string values into a decimal object.
        /// Note: The payment device will return amounts in cents.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static decimal ConvertToAmount(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return Convert.ToDecimal(value) / 100;
            return decimal.Zero;
        }

        /// <summary>
        /// Helper method. All Response codes are hexadecimal values.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static NoireAppStatusCode GetAppStatusCode(string code)
        {
            return (NoireAppStatusCode)(int.Parse(code, NumberStyles.HexNumber));
        }

        /// <summary>
        /// Helper method for converting a batch status code.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static NoireBatchStatus GetBatchStatus(string code)
        {
            return (NoireBatchStatus)(int.Parse(code));
        }

        /// <summary>
        /// Main debug logging technique.
        /// To use this logger, ensure the client is configured for a specific log file.
        /// </summary>
        /// <param name="message"></param>
        public void AddLog(string message)
        {
            if (Noire.Logfile == string.Empty)
                return;

            try
            {
                System.IO.StreamWriter file = System.IO.File.AppendText(Noire.Logfile);
                file.WriteLine(DateTime.Now.ToString() + ": " + message);
                file.Close();
                file.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Method for handling an expection thrown from the terminal webservice.
        /// </summary>
        /// <returns></returns>
        private static bool SetAllowUnsafeHeaderParsing20()
        {
            Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (aNetAssembly != null)
            {
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    object anInstance = aSettingsType.InvokeMember("Section", BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
