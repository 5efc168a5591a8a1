using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Processors
    {
        public static List<Dictionary<string, string>> GetProcessors()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_Processor";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Name"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["Cores"] = Util.GetValue(mObject["NumberOfCores"]);
                item["LogicalProcessors"] = Util.GetValue(mObject["NumberOfLogicalProcessors"]);
                // MaxClockSpeed vem em MHz
                item["Speed"] = (Util.GetValueDecimal(mObject["MaxClockSpeed"]) / 1000).ToString("n2") + " GHz";
                item["L2CacheSize"] = Util.GetValue(mObject["L2CacheSize"]) + " KB";
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
