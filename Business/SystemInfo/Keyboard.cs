using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Keyboard
    {
        /// <summary>
        /// Gives one row per Win32_Keyboard instance. Layout and NumberOfFunctionKeys are passed
        /// through as text.
        /// </summary>
        public static List<Dictionary<string, string>> GetKeyboard()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            string query = "SELECT * FROM Win32_Keyboard";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mObject["Caption"]);
                item["Description"] = Util.GetValue(mObject["Description"]);
                item["Layout"] = Util.GetValue(mObject["Layout"]);
                item["NumberOfFunctionKeys"] = Util.GetValue(mObject["NumberOfFunctionKeys"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
