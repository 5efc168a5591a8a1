using System.Collections.Generic;
using System.Management;

namespace Business
{
    public class ProcessorBusiness
    {
        /// <summary>
        /// Processadores da máquina (Win32_Processor), um registro por soquete
        /// </summary>
        public static List<Dictionary<string, string>> GetCPU()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor");

                // One row per processor socket. Clock speeds are in MHz.
                foreach (ManagementObject mo in searcher.Get())
                {
                    properties.Add("DeviceID", Util.GetValue(mo["DeviceID"]));
                    properties.Add("Name", Util.GetValue(mo["Name"]));
                    properties.Add("NumberOfCores", Util.GetValue(mo["NumberOfCores"]));
                    properties.Add("NumberOfLogicalProcessors", Util.GetValue(mo["NumberOfLogicalProcessors"]));
                    properties.Add("MaxClockSpeed", Util.GetValue(mo["MaxClockSpeed"]));
                    properties.Add("CurrentClockSpeed", Util.GetValue(mo["CurrentClockSpeed"]));
                    properties.Add("DIV", "DIV");
                    results.Add(properties);
                    // A new dictionary per row. After a ManagementException the rows already read
                    // stay, followed by one ERRO row.
                    properties = new Dictionary<string, string>();
                }
                return results;
            }
            catch (ManagementException er)
            {
                properties.Add("ERRO", er.Message + " - " + er.StackTrace);
                results.Add(properties);
                return results;
            }
        }
    }
}
