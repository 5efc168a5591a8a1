using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Business.SystemInfo
{
    public class Battery
    {
        /// <summary>
        /// Lista de propriedades da bateria
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetBattery()
        {
            List<Dictionary<string, string>> registers = new List<Dictionary<string, string>>();

            List<Dictionary<string, string>> datas = GetBatteryData();

            // An empty or error result is passed through unchanged. The error check looks only at
            // the first entry.
            if (datas.Count == 0 || datas[0].ContainsKey("ERRO"))
                return datas;

            // The flag is read from the first entry only and compared with the lowercase string
            // "false". When it matches, one blank row is returned so the caller still gets a row.
            if (datas[0]["BatterySoftwareInstaled"] == "false")
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                item["Name"] = "";
                item["Type"] = "";
                item["BarCodingNumber"] = "";
                item["SerialNumber"] = "";
                item["DIV"] = "DIV";
                registers.Add(item); 
            }
            else
            {
                foreach (Dictionary<string, string> propertyList in datas)
                {
                    // Entries with an empty DeviceName give no row.
                    if (propertyList["DeviceName"] != "")
                    {
                        Dictionary<string, string> item = new Dictionary<string, string>();
                        item["Name"] = propertyList["DeviceName"];
                        item["Type"] = propertyList["BatteryNo"];
                        item["BarCodingNumber"] = propertyList["BarCodingNumber"];
                        item["SerialNumber"] = propertyList["BarCodingNumber"];
                        item["DIV"] = "DIV";
                        registers.Add(item);
                    }
                }                
            }

            return registers;
        }

        /// <summary>
        /// retorna as propriedades da bateria
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetBatteryData()
        {
            List<Dictionary<string, string>> batteryInfoLists = new List<Dictionary<string, string>>();
            Dictionary<string, string> properties = new Dictionary<string, string>();

            try
            {
                // Output lines look like "key:value". A line whose key is "DIV" closes the current
                // entry and starts a new one.
                string retorno = Util.RunCmd32("WMI WMIController ", "GetBatteryData32");
                char[] splitter = { '\n', '\r' };
                char[] cfSplitter = { ':' };
                string[] lines = retorno.Split(splitter);
                string[] lineSplit;
                bool hasValues = true;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Splits at the first colon only, so colons inside the value stay in
                    // lineSplit[1].
                    lineSplit = lines[i].Split(cfSplitter, 2);

                    if(lineSplit[0] == "DIV")
                    {
                        properties.Add("DIV","DIV");
                        batteryInfoLists.Add(properties);
                        properties = new Dictionary<string, string>();
                    }
                    else if (hasValues && lineSplit[0].Replace("\r", "").Length > 0)
                    {
                        // Removes carriage returns and any colons from the value. Add throws on a
                        // key repeated within one entry, and any exception ends parsing in the
                        // catch.
                        properties.Add(lineSplit[0], lineSplit[1].Replace("\r", "").Replace(":", "")??"");
                    }
                    if (lines[i].IndexOf("GetBatteryData32") >= 0)
                    {
                        hasValues = true;
                    }
                }
                // Keys after the last DIV line still form a final entry.
                if (properties.Count > 0)
                {
                    batteryInfoLists.Add(properties);
                }

                BatteryBusiness.WorkarroundPathSoftware(batteryInfoLists);
                
                return batteryInfoLists;
            }
            catch (Exception exception)
            {
                // On failure, the current, partly filled entry gets an ERRO key. It is appended
                // after any entries already completed.
                properties.Add("ERRO", exception.Message + " - " + exception.StackTrace);
                batteryInfoLists.Add(properties);
                return batteryInfoLists;
            }
        }

        /// <summary>
        /// Executa o LorriliaService32 com o método informado e retorna a saída
        /// </summary>
        /// <param name="strMethod"></param>
        /// <returns></returns>
        private static string RunCmd32(string strMethod)
        {
            string retorno = string.Empty;
            ProcessStartInfo startInfo = new ProcessStartInfo(@"LorriliaService32.exe");
            startInfo.Arguments = "WMI WMIController " + strMethod;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            using (Process proc = Process.Start(startInfo))
            {
                System.IO.StreamWriter sw = proc.StandardInput;
                System.IO.StreamReader sr = proc.StandardOutput;
                // Closing stdin first lets the child see end of input. ReadToEnd then waits until
                // the child closes its output.
                sw.Close();
                retorno = sr.ReadToEnd();
            }
            return retorno;
        }
    }
}
