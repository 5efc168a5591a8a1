using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class StartupPrograms
    {
        public static List<Dictionary<string, string>> GetStartupPrograms()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_StartupCommand";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Command"] = Util.GetValue(mObject["Command"]);
                item["Location"] = Util.GetValue(mObject["Location"]);
                item["User"] = Util.GetValue(mObject["User"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
