/*
 * Describes a till drawer as a Device with fixed name and driver strings and its own display
 * label, and joins till drawer opening through ISupportsTillDrawerOpening.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class APGUSBTillDrawer : Device, ISupportsTillDrawerOpening
    {
        public APGUSBTillDrawer()
            : base()
        {
            DeviceName = "APGUSBTillDrawer";
            DeviceDriver = "APGUSBTillDrawer";
        }

        //
        // ISupportsTillDrawerOpening
        //
        public virtual void OpenDrawer()
        {}

        //
        // ToFriendlyName()
        //
        public override string ToFriendlyName()
        {
          return "APG USB Till Drawer";
        }

    }
}
