/*
 * Parses the terminal's reply to a status query, which may carry extra text around its Response
 * element. Only that element is loaded as XML, while DeviceInfo is taken from the raw reply as
 * plain text. Unlike the payment and day close replies, date and time stay as unparsed strings.
 */
using System;
using System.Xml;

namespace Torrador.CustomClient.Drivers
{
    public class NoireClientQueryResponse
    {
        public string TerminalId { get; set; }
        public string ResponseCode { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public NoireAppStatusCode AppStatusCode { get; set; }
        public string DeviceSerialNo { get; set;        }
        public string FreeDRAM { get; set; }
        public string InstallationTime { get; set; }
        public string Language { get; set; }
        public string MerchantAddress1 { get; set; }
        public string MerchantAddress2 { get; set; }
        public string MerchantName { get; set; }
        public string SoftwareVersion { get; set; }
        public string DeviceInfo { get; set; }

        public bool IsSuccess
        {
            get
            {
                return !string.IsNullOrEmpty(ResponseCode) &&
                    ResponseCode == "000";
            }
        }

        public bool HasAppStatusCode
        {
            get
            {
                return AppStatusCode != NoireAppStatusCode.None;
            }
        }

        /// <summary>
        /// Throws on an empty or non-numeric code.
        /// </summary>
        public int ResponseCodeInteger
        {
            get
            {
                return Convert.ToInt32(ResponseCode);
            }
        }

        /// <summary>
        /// Only the first occurrence of each tag is used. If "&lt;Response" starts at 4 and
        /// "&lt;/Response&gt;" at 50, restLength is 50 - 4 + 11 = 57, and the cut covers both tags.
        /// Every failed structural check and every XML or conversion error is rethrown as "Device
        /// Query Failed:" with the raw reply appended.
        /// </summary>
        public static NoireClientQueryResponse FromXml(string xml)
        {
            try
            {
                int indexOfFirstOccurence = xml.IndexOf("<Response");
                if (indexOfFirstOccurence < 0)
                    throw new Exception("Invalid Response Recieved from device Query." + xml);

                int indexOfLastOccurence = xml.IndexOf("</Response>");
                if (indexOfLastOccurence < 0)
                    throw new Exception("Invalid Response Recieved from device Query." + xml);

                int restLength = indexOfLastOccurence - indexOfFirstOccurence + "</Response>".Length;
                if (restLength > xml.Length)
                    throw new Exception("Invalid Response Recieved from device Query." + xml);

                string innerXml = xml.Substring(indexOfFirstOccurence, restLength);

                // Searched in the whole reply, not in the cut-out element.
                indexOfFirstOccurence = xml.IndexOf("<DeviceInfo>");
                if (indexOfFirstOccurence < 0)
                    throw new Exception("Invalid Response Recieved from device Query." + xml);

                // Everything from the first <DeviceInfo> to the end of the reply, with both tags
                // removed, becomes DeviceInfo.
                string deviceInfo = xml.Substring(indexOfFirstOccurence).Replace("<DeviceInfo>", "").Replace("</DeviceInfo>", "");
                XmlDocument xmlDoc = new XmlDocument();

                // Load Xml
                xmlDoc.LoadXml(innerXml);

                // DeviceInfo comes from the raw text above; every other field is read from the
                // loaded Response element.
                return new NoireClientQueryResponse()
                {
                    TerminalId = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TerminalID"),
                    Date = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Date"),
                    Time = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Time"),
                    DeviceSerialNo = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "DeviceSerialNo"),
                    FreeDRAM = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "FreeDRAM"),
                    InstallationTime = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "InstallationTime"),
                    MerchantAddress1 = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "MerchantAddress1"),
                    MerchantAddress2 = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "MerchantAddress2"),
                    MerchantName = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "MerchantName"),
                    Language = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Language"),
                    ResponseCode = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "ResponseCode"),
                    AppStatusCode = NoireClient.GetAppStatusCode(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "AppStatusCode")),
                    DeviceInfo = deviceInfo,
                    SoftwareVersion = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "SoftwareVersion"),
                };
            }
            catch (Exception ex)
            {
                throw new Exception("Device Query Failed:" + ex.Message + xml);
            }
        }
    }
}
