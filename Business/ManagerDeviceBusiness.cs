using System.Collections.Generic;
using System.Management;

namespace Business
{
    /*Gerenciador de dispositivos: os dispositivos com problema (ConfigManagerErrorCode diferente de 0)*/
    public static class ManagerDeviceBusiness
    {
        /// <summary>
        /// Has no catch, so WMI exceptions reach the caller. Returns an empty list when every
        /// device reports code 0.
        /// </summary>
        public static List<Dictionary<string, string>> GetDeviceManager()
        {
            List<Dictionary<string, string>> lstDevices = new List<Dictionary<string, string>>();
            Dictionary<string, string> device = new Dictionary<string, string>();

            // The filter runs in WQL, so only devices with a nonzero error code are returned.
            string query = "SELECT Name, DeviceID, Description, Manufacturer, Status, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);

            foreach (ManagementObject mObject in searcher.Get())
            {
                device = new Dictionary<string, string>();
                device["Name"] = Util.GetValue(mObject["Name"]);
                device["DeviceID"] = Util.GetValue(mObject["DeviceID"]);
                device["Description"] = Util.GetValue(mObject["Description"]);
                device["Manufacturer"] = Util.GetValue(mObject["Manufacturer"]);
                device["Status"] = Util.GetValue(mObject["Status"]);
                // Stored under ErrorCode, not under the WMI property name.
                device["ErrorCode"] = Util.GetValue(mObject["ConfigManagerErrorCode"]);
                device["DIV"] = "DIV";
                lstDevices.Add(device);
            }

            return lstDevices;
        }
    }
}
