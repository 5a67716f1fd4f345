/*
 * Sends a request to a pinpad over one TCP connection and polls for the reply on a Windows Forms
 * timer. Connect must run before SendPaymentRequest, because both use the TcpClient created in the
 * constructor. SendPaymentRequest writes the bytes and starts a 50 ms poll. Once data is
 * available, a tick reads it and classifies it with ProcessMessage. A frame whose first byte is
 * 0x11 restarts the 15-second heartbeat timer. An exception during a tick ends polling, because
 * the timer is already stopped.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.UI;

namespace Torrador.CustomClient.Drivers
{
  public class ChasePinpadClientIP : IChasePinpadClient
  {
    /// <summary>
    /// Created once here; Connect opens it, and every later write and read goes through its stream.
    /// </summary>
    private TcpClient _tcpClient;
    private Timer _timer = null;
    /// <summary>
    /// The tick handler is empty; only its Stop/Start pair on each heartbeat has any effect.
    /// </summary>
    private Timer _timerHeartBeat = null;

    public string IpAddress { get; set; }
    public int IpPort { get; set; }

    public ChasePinpadClientIP(string ipAddress, int ipPort)
    {
      this.IpAddress = ipAddress;
      this.IpPort = ipPort;

      _timer = new Timer();
      _timer.Tick += _timer_Tick;
      _timer.Enabled = false;


      _timerHeartBeat = new Timer();
      _timerHeartBeat.Interval = 15000;
      _timerHeartBeat.Tick += _timerHeartBeat_Tick;
      _timerHeartBeat.Enabled = false;

      _tcpClient = new TcpClient();

    }
    void _timerHeartBeat_Tick(object sender, EventArgs e)
    {
    }


    void _timer_Tick(object sender, EventArgs e)
    {
      // Stopped first so each request gets exactly one read; the timer is started again only by
      // SendPaymentRequest or while the reply has not yet arrived.
      _timer.Stop();

      Byte[] buffer = new Byte[1024];

      try
      {
        // Checking DataAvailable first keeps the blocking Read off the UI thread until bytes are
        // there.
        if (!_tcpClient.GetStream().DataAvailable)
        {
          _timer.Start();
          return;
        }

        // One read takes whatever has arrived, up to the 1024-byte buffer.
        int readSize = _tcpClient.GetStream().Read(buffer, 0, 1024);

        Byte[] response;


        // Only a heartbeat frame has an effect here: it restarts the heartbeat timer's 15-second
        // count.
        if (buffer != null && readSize != 0 && ProcessMessage(buffer, readSize, out response) == ChasePinpadMessageType.E_HEARTBEAT)
        {
          _timerHeartBeat.Stop();
          _timerHeartBeat.Start();
        }
      }
      catch (Exception )
      {

      }
    }

    public void Connect()
    {
      _tcpClient.Connect(this.IpAddress, this.IpPort);
    }

    public void SendPaymentRequest(string dataString  )
    {

      Byte[] data = null;
      data = Utility.HexStringToByteArray(dataString, 0, 0);

      _tcpClient.GetStream().Write(data, 0, data.Length);
      // The reply is polled for every 50 ms after the request is written and read once it arrives.
      _timer.Interval = 50;
      _timer.Start();
      _timerHeartBeat.Enabled = true;  
    }


 
    /// <summary>
    /// Sorts a frame by its first byte and length. {0x11} of any size is a heartbeat. {0x02,0x30}
    /// with size 2 is a correct frame and gets a 2-byte copy. A single non-0x11 byte is an error
    /// frame.
    /// </summary>
    private ChasePinpadMessageType ProcessMessage(Byte[] message, int size, out Byte[] response)
    {
      response = null;

      if (message[0] == 0x11)  //heartbeat
      {
        return ChasePinpadMessageType.E_HEARTBEAT;
      }
      else if (size >= 2)
      {
        response = new byte[size];
        Array.Copy(message, response, size);

        return ChasePinpadMessageType.E_CORRECTFRAME;
      }


      return ChasePinpadMessageType.E_ERRORFRAME;

    }

  }

}
