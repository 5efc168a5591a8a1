using System.Collections.Generic;
using System.Management;

namespace Business
{
    /// <summary>
    /// Antivírus que a Central de Segurança do Windows conhece (root\SecurityCenter2, AntiVirusProduct)
    /// </summary>
    public static class AntiVirusBusiness
    {
        // productState: 3 bytes 0xPPEEUU; EE 0x10/0x11 = ligado, UU 0x00 = definições em dia (0x10 = desatualizadas)
        private static int STATE_ENABLED = 0x1000;
        /// <summary>
        /// Example: 0x061100 has 0x1000 set and 0x10 clear, so it is enabled and up to date.
        /// 0x061110 is enabled but out of date.
        /// </summary>
        private static int STATE_OUT_OF_DATE = 0x10;

        public static List<Dictionary<string, string>> GetAntivirusesData()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct");
            using ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject mObject in collection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                int state = Util.GetValueInt(mObject["productState"]);

                item["Installed"] = "True";
                item["Name"] = Util.GetValue(mObject["displayName"]);
                item["Path"] = Util.GetValue(mObject["pathToSignedProductExe"]);
                item["Enabled"] = ((state & STATE_ENABLED) != 0).ToString();
                item["UpToDate"] = ((state & STATE_OUT_OF_DATE) == 0).ToString();
                item["DIV"] = "DIV";
                registers.Add(item);
                // Disposed inside the loop so each WMI object is released before the next one is
                // read.
                mObject.Dispose();
            }

            // With no product found, one placeholder with Installed and Enabled "False" keeps the
            // list non-empty, so VirusProtectionAlertBusiness still raises its alert.
            if (registers.Count == 0)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                item["Installed"] = "False";
                item["Name"] = string.Empty;
                item["Path"] = string.Empty;
                item["Enabled"] = "False";
                item["UpToDate"] = "False";
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
