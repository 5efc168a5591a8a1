using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Printers
    {
        public static List<Dictionary<string, string>> GetPrinters()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();
            
            string query = "SELECT * FROM Win32_Printer WHERE Caption <> 'Fax'";

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            using ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Model"] = Util.GetValue(mObject["DriverName"]);
                item["Path"] = Util.GetValue(mObject["DeviceID"]);
                item["IsDefault"] = Util.GetValue(mObject["Default"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
