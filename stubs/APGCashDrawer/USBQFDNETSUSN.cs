// STAND-IN for the APG USB cash-drawer SDK (APGCashDrawer.USBQFDNETSUSN), a vendor library for a USB
// device that can't be had here. Only the members the APG plug-in calls. The drawer is a folder
// (APG_DRAWER_DIR, default <temp>/apgdrawer): it is present when the folder exists, its id and firmware
// are read from files "hidid" and "firmware" there, and each OpenDrawer appends a line to "opened".
using System;
using System.IO;

namespace APGCashDrawer
{
    public class USBQFDNETSUSN : IDisposable
    {
        public delegate void CallbackDelegate(int status);

        private CallbackDelegate _callback;
        private readonly string _folder = Environment.GetEnvironmentVariable("APG_DRAWER_DIR")
            ?? Path.Combine(Path.GetTempPath(), "apgdrawer");

        private string Read(string name, string fallback)
        {
            string file = Path.Combine(_folder, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : fallback;
        }

        public void AssignCallback(CallbackDelegate callback, bool enable)
        {
            _callback = enable ? callback : null;
        }

        /// <summary>0 when the drawer answered</summary>
        public int Configure(int mode)
        {
            return Directory.Exists(_folder) ? 0 : -1;
        }

        public int OpenDrawer()
        {
            if (!Directory.Exists(_folder))
                return -1;
            File.AppendAllText(Path.Combine(_folder, "opened"), DateTime.Now.ToString("s") + Environment.NewLine);
            _callback?.Invoke(1);
            return 0;
        }

        public int Version()
        {
            return int.Parse(Read("version", "10203004"));
        }

        public int HIDID(ref string hidId)
        {
            hidId = Directory.Exists(_folder) ? Read("hidid", "APG0001") : "";
            return hidId.Length > 0 ? 0 : -1;
        }

        public int FWVersion(ref string fwVersion)
        {
            fwVersion = Directory.Exists(_folder) ? Read("firmware", "1.0") : "";
            return 0;
        }

        public void Dispose()
        {
            _callback = null;
        }
    }
}
