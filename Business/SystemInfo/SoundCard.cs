using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class SoundCard
    {
        public static List<Dictionary<string, string>> GetSoundCard()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_SoundDevice";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["Status"] = Util.GetValue(mObject["Status"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
