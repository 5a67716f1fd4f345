namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Its DeviceName is "TillDrawer"; only DeviceDriver identifies the daisy-chained variant.
    /// </summary>
    public class DaisyChainedTillDrawer : Device, ISupportsTillDrawerOpening
    {
        public DaisyChainedTillDrawer()
        {
            DeviceName = "TillDrawer";
            DeviceDriver = "DaisyChainedTillDrawer";
        }

        /// <summary>
        /// Opens a till drawer device attached to the system.
        /// </summary>
        public virtual void OpenDrawer()
        {
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_TILLDRAWER_DAISYCHAINED;
        }
    }
}
