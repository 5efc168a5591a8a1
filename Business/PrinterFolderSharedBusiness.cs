using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace Business
{
    public static class PrinterFolderSharedBusiness
    {
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, int pDefault);

        /// <summary>
        /// Win32_Share Type 1 is a print queue. Each share object is disposed after reading, and
        /// the searcher and collection are disposed when the method ends.
        /// </summary>
        public static List<Dictionary<string, string>> GetPrintersShared()
        {
            List<Dictionary<string, string>> _List = new List<Dictionary<string, string>>();
            Dictionary<string, string> _Dic = new Dictionary<string, string>();

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append("SELECT * FROM Win32_Share WHERE Type = 1");

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", sbSelect.ToString());
            using ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject share in collection)
            {
                _Dic.Add("Name", Util.GetValue(share["Name"]));
                _Dic.Add("Path", Util.GetValue(share["Path"]));
                _Dic.Add("Description", Util.GetValue(share["Description"]));
                _Dic.Add("DIV", "DIV");
                _List.Add(_Dic);

                _Dic = new Dictionary<string, string>();
                // A new dictionary per share keeps Add from throwing on repeated keys.
                share.Dispose();
            }

            return _List;
        }

        public static List<Dictionary<string, string>> GetFoldersShared()
        {
            List<Dictionary<string, string>> _List = new List<Dictionary<string, string>>();
            Dictionary<string, string> _Dic = new Dictionary<string, string>();

            StringBuilder sbSelect = new StringBuilder();
            // Type 0 is a disk share. Print$ is the printer-driver share and is left out.
            sbSelect.Append("SELECT * FROM Win32_Share WHERE Type = 0 and Name <> 'Print$'");

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", sbSelect.ToString());
            using ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject share in collection)
            {
                _Dic.Add("Name", Util.GetValue(share["Name"]));
                _Dic.Add("Path", Util.GetValue(share["Path"]));
                _Dic.Add("Description", Util.GetValue(share["Description"]));
                _Dic.Add("DIV", "DIV");
                _List.Add(_Dic);

                _Dic = new Dictionary<string, string>();
                share.Dispose();
            }

            return _List;
        }

        public static List<Dictionary<string, string>> RemoveShare(string ShareName)
        {
            List<Dictionary<string, string>> _List = new List<Dictionary<string, string>>();
            Dictionary<string, string> _Dic = new Dictionary<string, string>();

            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled. For example, a"b becomes a\"b. A null name becomes empty.
            string escapedName = (ShareName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            ManagementObject share = new ManagementObject("root\\CIMV2", "Win32_Share.Name=\"" + escapedName + "\"", null);
            ManagementBaseObject oRetMethod;

            // The WMI return code is passed back as is, with 0 meaning success. Exceptions reach
            // the caller.
            oRetMethod = share.InvokeMethod("Delete", null, null);

            _Dic.Add("ReturnValue", Util.GetValue(oRetMethod["ReturnValue"]));
            _Dic.Add("DIV", "DIV");
            _List.Add(_Dic);
            return _List;
        }

        public static List<Dictionary<string, string>> PropertiesPrint(string ShareName)
        {
            List<Dictionary<string, string>> _List = new List<Dictionary<string, string>>();
            Dictionary<string, string> _Dic = new Dictionary<string, string>();

            try
            {
                using Process process = new Process();
                process.StartInfo.FileName = "rundll32.exe";
                // Quotes are stripped so the name cannot close the /n argument early.
                process.StartInfo.Arguments = @"PRINTUI.DLL,PrintUIEntry /p /n""" + (ShareName ?? string.Empty).Replace("\"", "") + @"""";
                process.Start();

                // "true" only means rundll32 started. It does not wait for the dialog or check its
                // result.
                _Dic.Add("ReturnValue", "true");
                _Dic.Add("DIV", "DIV");
                _List.Add(_Dic);
                return _List;
            }
            catch
            {
                _Dic.Add("ReturnValue", "false");
                _Dic.Add("DIV", "DIV");
                _List.Add(_Dic);
                return _List;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public Int32 DesiredAccess;
        }
    }
}
