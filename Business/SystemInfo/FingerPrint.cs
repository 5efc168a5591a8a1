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
            var d = new List<Dictionary<string, string>>();

            string q = "SELECT * FROM Win32_PnPSignedDriver Where DeviceName like '%Finger%'";
            
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", q);

            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                var dic = new Dictionary<string, string>();

                dic["Name"] = Util.GetValue(mo["Caption"]);
                dic["Manufacturer"] = Util.GetValue(mo["Manufacturer"]);
                dic["DeviceVersion"] = "";
                dic["USBVersion"] = "";
                dic["USBDeviceSpeed"] = "";
                dic["Driver"] = Util.GetValue(mo["DriverName"]);
                dic["DriverProvider"] = Util.GetValue(mo["DriverProviderName"]);
                dic["DriverVersion"] = Util.GetValue(mo["DriverVersion"]);
                dic["DIV"] = "DIV";
                
                d.Add(dic);
            }

            //---------<!-- Coleta os dados da impressão digital--------------

            return d;
        }
    }
}
