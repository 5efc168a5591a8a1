using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class CdRomDrive
    {
        /// <summary>
        /// Gives one row per optical drive. Name comes from Caption. The list is empty when no
        /// drive is present.
        /// </summary>
        public static List<Dictionary<string, string>> GetDiskDrive()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_CDROMDrive";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Drive"] = Util.GetValue(mObject["Drive"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["MediaType"] = Util.GetValue(mObject["MediaType"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
