/*
 * Adapts the APGUSBTillDrawer plug-in to the device interfaces. DeviceInitialize gets the drawer
 * from the builder and connects it, DeviceTest and OpenDrawer open it, and DeviceTerminate cleans
 * it up. Failures while opening are reported through OnNotifyMessage rather than thrown.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Plugins.APGUSBTillDrawer;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// APG USB till drawer, driven through the APGUSBTillDrawer plug-in loaded at run time.
    /// </summary>
    public class DriverAPGUSBTillDrawer : APGUSBTillDrawer, IDriver, IDriverTestable, ISupportsNotifyMessage
    {
        private IAPGUSBTillDrawer _drawer;

        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        /// <summary>
        /// Loads the plug-in and connects to the drawer; a missing plug-in or drawer stops the
        /// device with DriverInitialisationFailure.
        /// </summary>
        public void DeviceInitialize()
        {
            try
            {
                _drawer = APGUSBTillDrawerBuilder.GetTillDrawer();
                _drawer.Connect();
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception type is not passed on.
                throw new DriverInitialisationFailure(e.Message);
            }
        }

        public void DeviceTerminate()
        {
            // The null check lets DeviceTerminate run before initialisation or more than once.
            if (_drawer != null)
            {
                _drawer.CleanUp();
                _drawer = null;
            }
        }

        public void DeviceTest()
        {
            OpenDrawer();
        }

        public override string GetDeviceDetails()
        {
            try
            {
                // Before DeviceInitialize succeeds _drawer is null, so the catch below supplies
                // the fallback text with that exception's message.
                return _drawer.GetDisplayString();
            }
            catch (Exception e)
            {
                return "APG USB Till Drawer (" + e.Message + ")";
            }
        }

        #endregion

        public override void OpenDrawer()
        {
            try
            {
                _drawer.OpenDrawer();
            }
            catch (Exception e)
            {
                // With no subscriber a failed open is dropped silently; callers never see an
                // exception from here.
                if (OnNotifyMessage != null)
                {
                    OnNotifyMessage(this, new NotifyUserMessageEventArgs(ToFriendlyName(), "Till drawer could not be opened. " + e.Message));
                }
            }
        }
    }
}
