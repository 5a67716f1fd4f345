/*
 * Turns a payment or refund into a hex request string and sends it through ChasePinpadClientIP to
 * the IpAddress and IpPort inherited from ChasePinpad. DeviceInitialize must run first, because it
 * creates and connects the client. A request is Utility.ConvertToHex of a two-character
 * transaction code, followed by fields. Each field is "1C" plus the converted three-digit tag and
 * value. Of RequestPayment's parameters, only refund, amount and merchantReference reach the
 * message.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.Properties;
using Torrador.CustomClient.UI;
using System.Net.Sockets;

namespace Torrador.CustomClient.Drivers
{
  /// <summary>
  /// Summary description for Chase Pinpad.
  /// </summary>
  public class DriverChasePinpad : ChasePinpad, IDriver
  {
    private Timer _timer;
    /// <summary>
    /// Stays null until DeviceInitialize creates and connects it.
    /// </summary>
    private ChasePinpadClientIP _pinpadClient = null;


    #region Constructor

    public DriverChasePinpad()
    {
      _timer = new Timer();
      _timer.Tick += _timer_Tick;
      _timer.Enabled = false;
    }

    #endregion

    #region IDriver Members


    public override string ToFriendlyName()
    {
      return "Chase Pinpad";
    }

    public override string GetDeviceDetails()
    {
      return string.Format("{0}:{1}", this.IpAddress, this.IpPort);
    }

    public override string GetDeviceDescription()
    {
      return string.Format("{0}:{1}", this.IpAddress, this.IpPort);
    }

    public void DeviceInitialize()
    {
      _pinpadClient = new ChasePinpadClientIP(this.IpAddress, this.IpPort);
      _pinpadClient.Connect();
    }

    public void DeviceTerminate()
    {

    }
    #endregion



    /// <summary>
    /// Request a payment from the Pinpad using the selected protocol
    /// </summary>
    /// <param name="amount"></param>
    /// <param name="refund"></param>
    public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
    {
      // A refund sends transaction code "03"; every other request sends "00".
      string transactionCode = refund ? "03" : "00";
      // The amount goes out in minor units with no decimal point: 12.50 formatted as "12.50"
      // becomes "1250".
      string dataStr = BuildPaymentRequest(transactionCode, GetAmountFormated(amount.ToString("0.00", CultureInfo.InvariantCulture)), merchantReference);



      _pinpadClient.SendPaymentRequest(dataStr);

    }



    #region "Public Methods"
    private void _timer_Tick(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Left-pads the tag's decimal text to three digits: 1 gives "001" and 10 gives "010". Values
    /// of three or more digits are returned unchanged.
    /// </summary>
    public string FormatTagThreeDigit(int inTag)
    {
      string sTag = inTag.ToString();
      if (sTag.Length == 1)
      {
        return string.Format("00{0}", sTag);
      }
      else if (sTag.Length == 2)
      {
        return string.Format("0{0}", sTag);
      }
      else
      {
        return sTag;
      }
    }
    /// <summary>
    /// An empty value still produces a field holding only the "1C" prefix.
    /// </summary>
    public string FormatField(string asciiString)
    {
      string s = "1C";
      if (asciiString.Length > 0)
      {
        s += Utility.ConvertToHex(asciiString);
      }
      return s;
    }

    private string GetAmountFormated(string szValue)
    {

      // Removes "$", "£", "," and ".", turns spaces into zeros, then drops leading zeros. "0.05"
      // becomes "005", then "5". "0.00" becomes "" and falls back to "0" below.
      string szAmount = szValue.Replace("$", "").Replace("£", "").Replace(",", "").Replace(".", "").Replace(' ', '0').TrimStart('0');
      if (szAmount == "") szAmount = "0";
      return szAmount;
    }

    /// <summary>
    /// A refund of 12.50 with reference "AB" is built as ConvertToHex("03") +
    /// FormatField("0011250") + FormatField("010AB"). An empty amount or reference leaves out that
    /// field.
    /// </summary>
    public string BuildPaymentRequest(string szTnxCode, string szAmount, string sCustRef)
    {
      string message = "";

      message = message + "" + Utility.ConvertToHex(szTnxCode);

      //Amount
      if (szAmount != "")
      {
        string sTag = FormatTagThreeDigit(1);
        message = message + FormatField(sTag + szAmount);
      }

      //Marchant Reply Code
      if (sCustRef != "")
      {
        string sTag = FormatTagThreeDigit(10);
        message = message + FormatField(sTag + sCustRef);
      }

      return message;
    }

  }
  #endregion




}
