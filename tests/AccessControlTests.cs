using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrador.Win.DeviceHandling.Gantner;
using Torrador.Win.DeviceHandling.Plugins.Paxton;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Access control: the Paxton plug-in over the Net2 stand-in, and (through the program) the
    /// Gantner, Paxton and ievo drivers over their stand-ins, all on free loopback ports.
    /// </summary>
    [Collection("GAT")]
    public class AccessControlTests
    {
        private readonly GantnerTests.TempFolder _folder;

        public AccessControlTests(GantnerTests.TempFolder folder)
        {
            _folder = folder;
        }

        [Fact]
        public void GatFramesAreCutFromTheStreamHoweverTheyArrive()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string none = Path.Combine(_folder.Path, "none.xml");
            File.WriteAllText(none, "");
            var client = new GantnerClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "pw", "Till", none);
            var cards = new List<string>();
            client.CardDetected += (s, e) => { lock (cards) cards.Add(e.DeviceId + ":" + e.CardNo); };
            Assert.True(client.Connect());
            using (TcpClient gat = listener.AcceptTcpClient())
            {
                Func<string, string> card = n => "{\"Caption\":\"CR_CardDetectedNotification\",\"IsNotification\":true,\"UniqueDeviceId\":\"W1\",\"Parameters\":{\"CardUniqueNumber\":\"" + n + "\"}}";
                var zipped = new MemoryStream();
                using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                    gzip.Write(Encoding.UTF8.GetBytes(card("3")), 0, card("3").Length);
                // Bytes before a frame are dropped, a frame may come in pieces, several in one read,
                // and a "*ziped*" frame carries base64 gzip.
                byte[] bytes = Encoding.UTF8.GetBytes("noise\x02" + card("1") + "\x03\x02" + card("2") + "\x03\x02*ziped*" + Convert.ToBase64String(zipped.ToArray()) + "\x03");
                gat.GetStream().Write(bytes, 0, 30);
                Thread.Sleep(200);
                gat.GetStream().Write(bytes, 30, bytes.Length - 30);
                Assert.True(Pump.Until(() => { lock (cards) return cards.Count == 3; }, 5000));
            }
            Assert.Equal(new[] { "W1:1", "W1:2", "W1:3" }, cards);
            client.Disconnect();
            listener.Stop();
        }
        /// <summary>A Net2 stand-in with operator "gate" (password "pw") and doors "12" at 5, "13" at 7, "Front" at 6.</summary>
        private static Net2Server.Net2Server StartNet2()
        {
            var net2 = new Net2Server.Net2Server(0);
            net2.Operators[1] = "admin";
            net2.Operators[2] = "gate";
            net2.Passwords[2] = "pw";
            net2.Doors[5] = "12";
            net2.Doors[7] = "13";
            net2.Doors[6] = "Front";
            net2.Start();
            return net2;
        }

        [Fact]
        public void PaxtonRefusesAWrongOperatorPassword()
        {
            var net2 = StartNet2();
            IPaxton paxton = PaxtonBuilder.GetPaxton();
            var ex = Assert.Throws<Exception>(() => paxton.Connect("127.0.0.1", net2.Port, "gate", "wrong", ""));
            Assert.Contains("Authentication Failure", ex.Message);
            paxton.CleanUp();
            net2.Stop();
        }

        [Fact]
        public void PaxtonGatesAreTheDoorsNamedWithANumber()
        {
            var net2 = StartNet2();
            IPaxton paxton = PaxtonBuilder.GetPaxton();
            var swipes = new List<PaxtonCardSwippedEventArgs>();
            paxton.OnPaxtonCardSwipped += (s, e) => { lock (swipes) swipes.Add(e); };
            Assert.True(paxton.Connect("127.0.0.1", net2.Port, "gate", "pw", ""));

            Assert.True(paxton.MonitorGate(12));
            Assert.False(paxton.MonitorGate(6));        // "Front" is no gate, its address is no gate number
            Assert.Equal(new[] { 5 }, net2.Monitored);
            net2.PresentCard(5, 777, eventType: 20);    // only "access denied, invalid card" is a swipe
            net2.PresentCard(5, 4321);
            Assert.True(Pump.Until(() => { lock (swipes) return swipes.Count > 0; }, 5000));
            Assert.Equal(4321, swipes[0].CardNo);
            Assert.Equal(12, swipes[0].GateNo);
            Assert.Single(swipes);
            paxton.CleanUp();
            net2.Stop();
        }
    }
}
