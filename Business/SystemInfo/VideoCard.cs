using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class VideoCard
    {
        public static List<Dictionary<string, string>> GetVideoCard()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_VideoController";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Memory"] = Util.ConvertBytesToMegabytes(Util.GetValueFloat(mObject["AdapterRAM"])).ToString("0") + " MB";
                item["DriverVersion"] = Util.GetValue(mObject["DriverVersion"]);
                item["Resolution"] = Util.GetValue(mObject["CurrentHorizontalResolution"]) + " x " + Util.GetValue(mObject["CurrentVerticalResolution"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
