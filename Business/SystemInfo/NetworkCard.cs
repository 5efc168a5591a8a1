using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class NetworkCard
    {
        public static List<Dictionary<string, string>> GetNetworkCard()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter = True";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["AdapterType"] = Util.GetValue(mObject["AdapterType"]);
                item["MACAddress"] = Util.GetValue(mObject["MACAddress"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
