/*
 * Card and gate numbers reported by OnPaxtonCardSwipped; unlike the payment event classes, it does
 * not derive from EventArgs.
 */
namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    public class PaxtonCardSwippedEventArgs
    {
        public int CardNo { get; set; }
        public int GateNo { get; set; }

        public PaxtonCardSwippedEventArgs(int cNo, int gNo)
        {
            CardNo = cNo;
            GateNo = gNo;
        }
    }
}
