using System.Collections.Generic;
using System.Management;
using Util;

namespace Business.SystemInfo
{
    public class FingerPrint
    {
        public static List<Dictionary<string, string>> GetFingerPrint()
        {        

            //--------- Coleta os dados da impressão digital-------------->
            var registers = new List<Dictionary<string, string>>();

            // Matches every signed driver whose device name contains "Finger", so one reader can
            // give several rows, or none.
            string query = "SELECT * FROM Win32_PnPSignedDriver Where DeviceName like '%Finger%'";
            
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", query);

            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                var item = new Dictionary<string, string>();

                item["Name"] = Util.GetValue(mo["Caption"]);
                item["Manufacturer"] = Util.GetValue(mo["Manufacturer"]);
                // The USB fields are always empty strings, but their keys are always present in
                // the row.
                item["DeviceVersion"] = "";
                item["USBVersion"] = "";
                item["USBDeviceSpeed"] = "";
                item["Driver"] = Util.GetValue(mo["DriverName"]);
                item["DriverProvider"] = Util.GetValue(mo["DriverProviderName"]);
                item["DriverVersion"] = Util.GetValue(mo["DriverVersion"]);
                item["DIV"] = "DIV";
                
                registers.Add(item);
            }

            //---------<!-- Coleta os dados da impressão digital--------------

            return registers;
        }
    }
}
