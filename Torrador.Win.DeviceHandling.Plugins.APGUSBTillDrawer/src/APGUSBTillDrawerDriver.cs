using System;
using System.Linq;
using APGCashDrawer;

namespace Torrador.Win.DeviceHandling.Plugins.APGUSBTillDrawer
{
    public class APGUSBTillDrawerDriver : IAPGUSBTillDrawer
    {
        private USBQFDNETSUSN mCashDrawer;
        private string HIDID = "";
        private string FWversion = "";

        /// <summary>
        /// Connect to the APG USB QuickFire II till drawer.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // create the APG till drawer object.
            mCashDrawer = new USBQFDNETSUSN();
            //  this will give us status updates.
            mCashDrawer.AssignCallback(new USBQFDNETSUSN.CallbackDelegate(StatusUpdate), false);
            // power the drawer on.
            mCashDrawer.Configure(0);
            // get drawer props and check if stuff is ok.
            LoadProperties();
            // An empty HIDID after loading means no drawer answered, so Connect throws rather than
            // returning false.
            if (this.HIDID.CompareTo("") == 0)
                throw new Exception("Cannot connect with APU USB Till Drawer");
            return true;
        }
        /// <summary>
        /// Open the attached cash drawer (if any).
        /// </summary>
        /// <returns></returns>
        public int OpenDrawer()
        {
            // Connect must have run first, and CleanUp must not have run since, or mCashDrawer is
            // null here.
            return this.mCashDrawer.OpenDrawer();
        }
        /// <summary>
        /// Return the display string for this device.
        /// </summary>
        /// <returns></returns>
        public string GetDisplayString()
        {
            // get drawer props and return what we need.
            LoadProperties();
            int version = this.mCashDrawer.Version();
            string fwVersion = version.ToString();
            // An empty ID shows as "(Not Connected)" instead of failing, so the status line still
            // builds.
            string idString = this.HIDID.CompareTo("") == 0 ? "(Not Connected)" : this.HIDID;
            String ret="Cash Drawer # " + idString + " (F/W v" + this.FWversion + ") ";
            // The version number must have at least eight digits, or Substring throws. The digits
            // split 1-2-2-3, and parsing drops leading zeros, so 10203004 reads as 1.2.3.4.
            ret += "Version " +
                        Int32.Parse(fwVersion.Substring(0, 1)).ToString() + "." +
                        Int32.Parse(fwVersion.Substring(1, 2)).ToString() + "." +
                        Int32.Parse(fwVersion.Substring(3, 2)).ToString() + "." +
                        Int32.Parse(fwVersion.Substring(5, 3)).ToString();
            return ret;
        }
        /// <summary>
        /// Call the APD driver library and cleanup.
        /// </summary>
        public void CleanUp()
        {
            this.mCashDrawer.AssignCallback(new USBQFDNETSUSN.CallbackDelegate(StatusUpdate), false);
            mCashDrawer.Dispose();
            // After this, Connect must be called again before any other method.
            mCashDrawer = null;
        }

        private void LoadProperties()
        {
            // Both calls overwrite the fields by ref, so each LoadProperties refreshes the values
            // rather than keeping the previous ones.
            mCashDrawer.HIDID(ref HIDID);
            mCashDrawer.FWVersion(ref FWversion);
        }
        /// <summary>
        /// callback function to retrieve yhe status from the till drawer. Since this is a non-op,
        /// we just ignore the parameter
        /// </summary>
        /// <param name="status"></param>
        public void StatusUpdate(int status)
        {
        }
        
    }
}
