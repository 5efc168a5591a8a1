using Business;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System;
using System.Diagnostics;

namespace RenvoVel
{
    public class WMIPerformance
    {
        /// <summary>
        /// Classe Win32_PerfFormattedData_PerfOS_Memory
        /// Retorna a memoria livre atual do equipamento
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetPerfFormattedData_PerfOS_Memory()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                ManagementObjectSearcher sysInfo = new ManagementObjectSearcher("root\\CIMV2", "SELECT AvailableMBytes FROM Win32_PerfFormattedData_PerfOS_Memory");
                foreach (ManagementObject mObject in sysInfo.Get())
                {

                    dict.Add("AvailableMBytes", Util.GetValue(mObject["AvailableMBytes"]));

                }
                return dict;
            }
            catch (ManagementException erro)
            {
                dict.Add("ERRO", erro.Message + " - " + erro.StackTrace);
                return dict;
            }
        }

        public static List<Dictionary<string, string>> GetPerfFormattedData_PerfOS_Processor()
        {
            List<Dictionary<string, string>> allValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                ManagementObjectSearcher sysInfo = new ManagementObjectSearcher("root\\CIMV2", @"SELECT Name, PercentProcessorTime FROM Win32_PerfFormattedData_PerfOS_Processor");
                foreach (ManagementObject mObject in sysInfo.Get())
                {
                    dict.Add("Name", Util.GetValue(mObject["Name"]));
                    dict.Add("PercentProcessorTime", Util.GetValue(mObject["PercentProcessorTime"]));
                    dict.Add("DIV", "DIV");

                    allValues.Add(dict);
                    dict = new Dictionary<string, string>();
                }
                return allValues;
            }
            catch (ManagementException erro)
            {
                dict.Add("ERRO", erro.Message + " - " + erro.StackTrace);
                allValues.Add(dict);
                return allValues;
            }

        }

        public static List<Dictionary<string, string>> GetAlertsBattery()
        {
            List<Dictionary<string, string>> batteryAlerts = new List<Dictionary<string, string>>(); ;
            List<Dictionary<string, string>> initValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                initValues = InitialValuesBusiness.InitValues();
                if (initValues[0]["MachineTypeExtension"] == "IdeaPad")
                {

                    batteryAlerts = BatteryBusiness.GetAlertsBattery();
                }

                else
                {
                    string cmdOut = Util.RunCmd32("WMI WMIPerformance ", "GetAlertsBattery32");

                    char[] lineSeparators = { '\n', '\r' };

                    char[] keySeparator = { ':' };

                    string[] split = cmdOut.Split(lineSeparators);

                    string[] splitKey;

                    bool hasValues = true;

                    for (int i = 0; i < split.Length; i++)
                    {

                        splitKey = split[i].Split(keySeparator, 2);

                        if (splitKey[0] == "DIV")
                        {
                            dict.Add("DIV", "DIV");
                            batteryAlerts.Add(dict);
                            dict = new Dictionary<string, string>();
                        }
                        else if (hasValues && splitKey[0].Replace("\r", "").Length > 0)
                            dict.Add(splitKey[0], splitKey[1].Replace("\r", "").Replace(":", ""));

                        if (split[i].IndexOf("GetBatteryData32") >= 0)
                            hasValues = true;
                    }



                }


                return batteryAlerts;
            }
            catch (Exception erro)
            {
                dict.Add("ERRO", erro.Message + " - " + erro.StackTrace);
                batteryAlerts.Add(dict);
                return batteryAlerts;
            }
        }

        private static string RunCmd32()
        {
            string ret = string.Empty;
            ProcessStartInfo procStartInfo = new ProcessStartInfo("LorriliaService32.exe");
            procStartInfo.Arguments = "WMI WMIPerformance GetAlertsBattery32";
            procStartInfo.UseShellExecute = false;
            procStartInfo.RedirectStandardInput = true;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.CreateNoWindow = true;
            using (Process proc = Process.Start(procStartInfo))
            {
                StreamWriter myStreamWriter = proc.StandardInput;
                //Streamreader lê a saida do prompt de comando
                StreamReader myStreamReader = proc.StandardOutput;
                myStreamWriter.Close();
                //a gente pega a saida e guarda aqui.
                ret = myStreamReader.ReadToEnd();
            }
            return ret;
        }

        public static List<Dictionary<string, string>> GetAlertsBattery32()
        {
            List<Dictionary<string, string>> allValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                allValues = BatteryBusiness.GetAlertsBattery();
                return allValues;
            }
            catch (Exception erro)
            {
                dict.Add("ERRO", erro.Message + " - " + erro.StackTrace);
                allValues.Add(dict);
                return allValues;
            }
        }

        public static List<Dictionary<string, string>> GetAlertFingerPrint()
        {
            List<Dictionary<string, string>> allValues = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                allValues = FingerPrintBusiness.GetAlertFingerPrint();
                return allValues;
            }
            catch (Exception erro)
            {
                dict.Add("ERRO", erro.Message + " - " + erro.StackTrace);
                allValues.Add(dict);
                return allValues;
            }
        }
    }


}
