using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class InputDevices
    {
        public static List<Dictionary<string, string>> GetInputDevices()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            // Gives one row per PnP entity in the Keyboard, Mouse or HIDClass classes. A single
            // device with several entries therefore gives several rows.
            string query = "SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Keyboard' OR PNPClass = 'Mouse' OR PNPClass = 'HIDClass'";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                item["Status"] = Util.GetValue(mObject["Status"]);
                item["DeviceID"] = Util.GetValue(mObject["DeviceID"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
