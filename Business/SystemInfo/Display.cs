using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Display
    {
        /// <summary>
        /// Gives one row per Win32_DesktopMonitor instance. Width and height are passed through as
        /// text, without units or conversion.
        /// </summary>
        public static List<Dictionary<string, string>> GetDisplay()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_DesktopMonitor";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Manufacturer"] = Util.GetValue(mObject["MonitorManufacturer"]);
                item["ScreenWidth"] = Util.GetValue(mObject["ScreenWidth"]);
                item["ScreenHeight"] = Util.GetValue(mObject["ScreenHeight"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
