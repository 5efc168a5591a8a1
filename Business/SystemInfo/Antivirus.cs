using System.Collections.Generic;
using System.Management;

namespace Business.SystemInfo
{
    public class Antivirus
    {
        public static List<Dictionary<string, string>> GetAntivirus()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            // Each product registered in SecurityCenter2 gives one row. With no product the list
            // is empty.
            string query = "SELECT * FROM AntiVirusProduct";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject mObject in queryCollection)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                // productState: o 2º byte diz se está ligado (0x10), o 3º se as definições estão atualizadas (0x00)
                int productState = Util.GetValueInt(mObject["productState"]);

                item["Name"] = Util.GetValue(mObject["displayName"]);
                // Reads 4-bit fields. For example, productState 0x061100 gives (0x061100 >> 12) &
                // 0xF = 1, so Enabled is true, and (0x061100 >> 4) & 0xF = 0, so UpToDate is true.
                item["Enabled"] = (((productState >> 12) & 0xF) == 1).ToString();
                item["UpToDate"] = (((productState >> 4) & 0xF) == 0).ToString();
                item["Path"] = Util.GetValue(mObject["pathToSignedProductExe"]);
                item["DIV"] = "DIV";
                registers.Add(item);
            }

            return registers;
        }
    }
}
