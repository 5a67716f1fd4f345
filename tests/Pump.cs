/*
 * Waits for a condition by pumping the WinForms message queue every 20 ms until it holds or a
 * timeout passes, and creates unique temporary folders; the assembly attribute makes the tests run
 * one at a time.
 */
using System;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the WinForms message loop until a condition holds (timers and BeginInvoke need it).</summary>
    static class Pump
    {
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            // The condition is checked before any pumping, so one that already holds returns true
            // at once; a timeout returns false and does not throw.
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static string TempDir()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cctest-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
