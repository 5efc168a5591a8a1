using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Motherboard
    {
        public static List<Dictionary<string, string>> GetMotherboard()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_BaseBoard";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Product"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["Version"] = Util.GetValue(mObject["Version"]);
                item["SerialNumber"] = Util.GetValue(mObject["SerialNumber"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
