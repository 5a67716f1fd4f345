namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    public class PaxtonGate
    {
        /// <summary>
        /// Pairs a Torrador gate number with the Paxton door address that produces access events for
        /// it.
        /// </summary>
        public PaxtonGate(int torradorId, int paxtonId)
        {
            TorradorId = torradorId;
            PaxtonId = paxtonId;
        }

        public int TorradorId { get; set; }
        public int PaxtonId { get; set; }
    }

}
