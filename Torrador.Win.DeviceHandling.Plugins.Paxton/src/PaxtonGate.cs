namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    // 19/11/12 REL v4.0.0 Create Paxlock interface
    public class PaxtonGate
    {
        /// <summary>
        /// Pairs a Torrador gate number with the Paxton door address that produces access events for
        /// it.
        /// </summary>
        public PaxtonGate(int lId, int tId)
        {
            TorradorId = lId;
            PaxtonId = tId;
        }

        public int TorradorId { get; set; }
        public int PaxtonId { get; set; }
    }

}
