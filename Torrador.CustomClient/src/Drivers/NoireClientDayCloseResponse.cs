/*
 * Parses the terminal's XML reply to a day close using the NoireClient helpers. Host and terminal
 * totals are kept as raw strings, while date, time, batch status and app status are converted to
 * typed values.
 */
using System;
using System.Xml;

namespace Torrador.CustomClient.Drivers
{
    public class NoireClientDayCloseResponse
    {
        public string TerminalId { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }
        public string ResponseCode { get; set; }
        public NoireBatchStatus BatchStatus { get; set; }
        public string HostCount { get; set; }
        public string HostNet { get; set; }
        public string TerminalCount { get; set; }
        public string TermianlNet { get; set; }
        public NoireAppStatusCode AppStatusCode { get; set; }

        /// <summary>
        /// False when the terminal reported no status flags.
        /// </summary>
        public bool HasAppStatusCode
        {
            get
            {
                return AppStatusCode != NoireAppStatusCode.None;
            }
        }

        /// <summary>
        /// Success only for the exact code "000".
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return !string.IsNullOrEmpty(ResponseCode) && 
                    ResponseCode == "000";
            }
        }

        /// <summary>
        /// Each field is read by name from a child of the root element, TermianlNet included.
        /// Malformed XML or a failing conversion is rethrown as a plain Exception that includes the
        /// raw XML.
        /// </summary>
        public static NoireClientDayCloseResponse FromXml(string xml)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                // Load Xml
                xmlDoc.LoadXml(xml);

                return new NoireClientDayCloseResponse()
                {
                    TerminalId = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TerminalID"),
                    Date = NoireClient.ConvertToDate(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Date")),
                    Time = NoireClient.ConvertToTime(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Time")),
                    ResponseCode = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "ResponseCode"),
                    BatchStatus = NoireClient.GetBatchStatus(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "BatchStatus")),
                    HostCount = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "HostCount"),
                    HostNet = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "HostNet"),
                    TerminalCount = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TerminalCount"),
                    TermianlNet = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TermianlNet"),
                    AppStatusCode = NoireClient.GetAppStatusCode(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "AppStatusCode")),
                };

            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Day Close Response. Xml:" + xml + " Details:" + ex.Message);
            }
        }


    }
}
