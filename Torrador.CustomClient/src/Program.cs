using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.CustomClient.UI;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient
{
    /// <summary>
    /// Start and shut-down: reads the devices, starts the link and the tray, initialises every
    /// driver, runs until Exit, then ends the link and terminates the drivers.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // A culture saved in the settings applies from this start on.
            CultureInfo culture = new CultureInfo(Utility.GetClientCulture());
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            DeviceCollection devices;
            try
            {
                devices = ConfigurationController.GetConfiguredDevices();
            }
            catch (Exception ex) when (ex is ConfigurationException || ex is System.IO.IOException) // a missing devices file too
            {
                MessageBox.Show(ex.Message, Strings.APP_IDENTIFIER, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Device events raised on other threads are marshalled to this thread through this
            // control, so its handle must exist before any device starts.
            Control invoker = new Control();
            invoker.CreateControl();

            CustomClientProgram program = new CustomClientProgram(devices, invoker);
            // Built before the drivers start, so the balloons they raise while starting are shown.
            frmMain main = new frmMain(program);

            // A driver that fails to start is reported; the others still start.
            foreach (Device device in devices)
            {
                IDriver driver = device as IDriver;
                if (driver == null)
                    continue;
                try
                {
                    driver.DeviceInitialize();
                }
                catch (DriverInitialisationFailure ex)
                {
                    MessageBox.Show(device.ToFriendlyName() + " (" + device.DeviceId + "): " + ex.Message, Strings.APP_IDENTIFIER, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            // frmMain stays hidden; the tray menu's Exit ends this loop.
            Application.Run();

            program.ClearGracefully();
            // The file link writes its queue on a timer that stops with the loop: disposing it writes TERMINATELINK.
            IDisposable link = program.Communicator as IDisposable;
            if (link != null)
                link.Dispose();
            foreach (Device device in devices)
            {
                IDriver driver = device as IDriver;
                if (driver != null)
                {
                    driver.DeviceTerminate();
                }
            }

            main.Dispose();
            invoker.Dispose();
        }
    }
}
