using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class HardDrives
    {
        public static List<Dictionary<string, string>> GetHardDrive()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_DiskDrive";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                // Divides bytes by 1073741824 (2^30) and formats with two decimals in the current
                // culture. For example, 512110190592 bytes gives "476.94 GB".
                item["Size"] = (Util.GetValueDecimal(mObject["Size"]) / 1073741824).ToString("n2") + " GB";
                item["InterfaceType"] = Util.GetValue(mObject["InterfaceType"]);
                item["MediaType"] = Util.GetValue(mObject["MediaType"]);
                item["SerialNumber"] = Util.GetValue(mObject["SerialNumber"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
