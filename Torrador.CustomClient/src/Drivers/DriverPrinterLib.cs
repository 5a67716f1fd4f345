using System;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Text;
using Torrador.CustomClient.Drivers;

namespace Torrador.CustomClient.Drivers
{   /// <summary>
    /// Property class used to hold y the printer information
    /// </summary>
    class PrinterInfo
    {
        /// <summary>
        /// Method used to get the printer information for the specified printer
        /// </summary>
        /// <param name="printername">Printer name</param>
        public void GetPrinterInfo(string printername)
        {
            ManagementScope scope = new ManagementScope("\\root\\cimv2");
            scope.Connect();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_Printer");

            foreach (ManagementObject printer in searcher.Get())
            {
                // Names are compared case-insensitively here, unlike the exact match the drivers
                // use against InstalledPrinters.
                if (printername.ToLower() == printer["Name"].ToString().ToLower())
                {
                    string horizontal = printer["HorizontalResolution"].ToString();
                }
            }
        }
    }

    /// <summary>
    /// Helper class used to send raw data to a printer
    /// </summary>
    class RawPrinterHelper
    {
        /// <summary>
        /// Document information passed to the spooler
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DOCINFOA
        {
            /// <summary>
            /// The spooler reads these as ANSI strings. Field order must follow the native
            /// DOC_INFO_1 layout because the class is marshalled sequentially.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// The A entry points take ANSI strings, matching CharSet.Ansi and the LPStr fields of
        /// DOCINFOA.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Sends a block of unmanaged bytes to the printer
        /// </summary>
        /// <param name="szPrinterName">Printer name</param>
        /// <param name="pBytes">Pointer to the bytes</param>
        /// <param name="dwCount">Number of bytes</param>
        /// <returns>True when the bytes were written</returns>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount)
        {
            int dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool success = false;

            di.pDocName = "Contoso Receipt";
            // RAW makes the spooler pass the bytes to the printer unchanged, so printer control
            // codes reach the device as they are.
            di.pDataType = "RAW";

            // Each step runs only if the previous one succeeded, and each opened stage is closed
            // in reverse order. Success reflects only WritePrinter's return value, not whether
            // dwWritten equals dwCount.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Level 1 tells the spooler that di is a DOC_INFO_1 structure.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        success = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            if (!success)
            {
                Marshal.GetLastWin32Error();
            }
            return success;
        }

        /// <summary>
        /// Sends the contents of a file to the printer
        /// </summary>
        /// <param name="szPrinterName">Printer name</param>
        /// <param name="szFileName">File to send</param>
        /// <returns>True when the file was written</returns>
        public static bool SendFileToPrinter(string szPrinterName, string szFileName)
        {
            FileStream fs = new FileStream(szFileName, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);
            IntPtr pUnmanagedBytes = new IntPtr(0);
            // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue bytes.
            // The whole file is held in memory twice, once managed and once unmanaged.
            int nLength = Convert.ToInt32(fs.Length);
            byte[] bytes = br.ReadBytes(nLength);
            br.Close();
            // WritePrinter takes a pointer, so the bytes are copied to unmanaged memory and freed
            // once the send returns.
            pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
            Marshal.Copy(bytes, 0, pUnmanagedBytes, nLength);
            bool success = SendBytesToPrinter(szPrinterName, pUnmanagedBytes, nLength);
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
            return success;
        }

        /// <summary>
        /// Sends a string to the printer, encoded with the given code page
        /// </summary>
        /// <param name="szPrinterName">Printer name</param>
        /// <param name="szString">Text to send</param>
        /// <param name="codePage">Code page, or 0 for the system ANSI code page</param>
        /// <returns>True when the string was written</returns>
        public static bool SendStringToPrinter(string szPrinterName, string szString, int codePage)
        {
            IntPtr pBytes;
            // On the code page path this is replaced by the encoded byte count. For example, "€5"
            // in code page 65001 is 4 bytes from 2 characters.
            int dwCount = szString.Length;
            if (codePage > 0)
            {
                // Encoding.GetEncoding throws for a code page number the system does not know.
                byte[] bytes = Encoding.GetEncoding(codePage).GetBytes(szString);
                dwCount = bytes.Length;
                pBytes = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, pBytes, bytes.Length);
            }
            else
            {
                // Zero uses the system ANSI code page via StringToCoTaskMemAnsi.
                pBytes = Marshal.StringToCoTaskMemAnsi(szString);
            }
            bool success = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            // Each buffer must be freed by the allocator that created it: CoTaskMem for the ANSI
            // path, HGlobal for the encoded path.
            if (codePage == 0)
            {
                Marshal.FreeCoTaskMem(pBytes);
            }
            else
            {
                Marshal.FreeHGlobal(pBytes);
            }
            return success;
        }
    }
}
