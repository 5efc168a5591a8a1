using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using Microsoft.Win32;
using PowerManagerInterface;
using WindowsRegistry;

namespace Business
{
    /*Dados e alertas das baterias (Win32_Battery) e presença do Power Manager*/
    public static class BatteryBusiness
    {
        /// <summary>
        /// Its default value holds the pwmui.exe path, which WorkarroundPathSoftware reads.
        /// </summary>
        private const string KEY_PWMUI = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\pwmui.exe";
        private const int WARRANTY_MONTHS = 12;

        // Baterias com o Power Manager instalado (ThinkPad): inclui a garantia de 12 meses a partir da instalação.
        public static List<Dictionary<string, string>> GetBatteryData()
        {
            return ReadBatteries(true);
        }

        // IdeaPad (sem Power Manager): os mesmos dados, sem a garantia.
        public static List<Dictionary<string, string>> GetBatteryDataIdea()
        {
            return ReadBatteries(false);
        }

        // Baterias que não estão funcionando (Status do WMI diferente de OK).
        public static List<Dictionary<string, string>> GetAlertsBattery()
        {
            List<Dictionary<string, string>> lstNotWorking = new List<Dictionary<string, string>>();
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Name, Status FROM Win32_Battery");
            using ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject mObject in collection)
            {
                string status = Util.GetValue(mObject["Status"]);
                // Any Status other than exactly "OK" is listed as not working.
                if (status != "OK")
                {
                    Dictionary<string, string> alert = new Dictionary<string, string>();
                    alert["Type"] = "CRITICAL";
                    alert["DeviceName"] = Util.GetValue(mObject["Name"]);
                    alert["Name"] = "BatteryNotWorking";
                    alert["Status"] = status;
                    alert["DIV"] = "DIV";
                    lstNotWorking.Add(alert);
                }
            }
            return lstNotWorking;
        }

        public static bool IsInstalledPM()
        {
            // Either the App Paths entry or a non-empty SmartBattery install path counts as
            // installed.
            return RegistryClass.GetRegistry(KEY_PWMUI) != null || !string.IsNullOrEmpty(new SmartBattery().GetPwrMgrInstallPath());
        }

        // O processo 32 bits lê o registro pela visão Wow6432Node: o caminho do Power Manager é refeito aqui (64 bits).
        public static void WorkarroundPathSoftware(List<Dictionary<string, string>> batteries)
        {
            string path = string.Empty;
            RegistryKey key = RegistryClass.GetRegistry(KEY_PWMUI);
            if (key != null)
            {
                path = Util.GetValue(key.GetValue(""));
            }
            else
            {
                // Without the App Paths key, the path is rebuilt from the SmartBattery install
                // folder. If that is empty too, every entry gets an empty PathSoftware.
                string folder = new SmartBattery().GetPwrMgrInstallPath();
                if (!string.IsNullOrEmpty(folder))
                    path = Path.Combine(folder, "pwmui.exe");
            }

            foreach (Dictionary<string, string> battery in batteries)
            {
                // Entries carrying "ERRO" are left unchanged.
                if (!battery.ContainsKey("ERRO"))
                {
                    // "DIV" continua sendo a última chave do registro.
                    bool div = battery.Remove("DIV");
                    battery["PathSoftware"] = path;
                    if (div)
                        battery["DIV"] = "DIV";
                }
            }
        }

        private static List<Dictionary<string, string>> ReadBatteries(bool warranty)
        {
            List<Dictionary<string, string>> lstBatteries = new List<Dictionary<string, string>>();
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Battery");
            using ManagementObjectCollection collection = searcher.Get();
            int index = 0;
            foreach (ManagementObject mObject in collection)
            {
                Dictionary<string, string> battery = new Dictionary<string, string>();
                decimal design = Util.GetValueDecimal(mObject["DesignCapacity"]);
                decimal full = Util.GetValueDecimal(mObject["FullChargeCapacity"]);
                string installDate = Util.GetValue(mObject["InstallDate"]);
                DateTime installed = DateTime.MinValue;
                // Only the first eight characters of InstallDate are parsed, as yyyyMMdd. A
                // shorter or unparsable value, or warranty false, leaves hasDate false and
                // installed at MinValue.
                bool hasDate = warranty && installDate.Length >= 8 && DateTime.TryParseExact(installDate.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out installed);
                // Adding 12 months to MinValue does not overflow, and the result is used only when
                // hasDate is true.
                DateTime warrantyEnd = installed.AddMonths(WARRANTY_MONTHS);

                // Always "true", also for GetBatteryDataIdea, since both share this method.
                battery["BatterySoftwareInstaled"] = "true";
                // ID counts from 0 and BatteryNo from 1, in WMI enumeration order.
                battery["ID"] = index.ToString();
                battery["BarCodingNumber"] = Util.GetValue(mObject["DeviceID"]);
                battery["BatteryNo"] = (index + 1).ToString();
                battery["Condition"] = Util.GetValue(mObject["Status"]);
                battery["DesignCapacity"] = Util.GetValue(mObject["DesignCapacity"]);
                battery["FullChargeCapacity"] = Util.GetValue(mObject["FullChargeCapacity"]);
                battery["DeviceName"] = Util.GetValue(mObject["Name"]);
                battery["AtualCharge"] = Util.GetValue(mObject["EstimatedChargeRemaining"]);
                // Example: design 50000 and full 42500 give "85". Decimal Math.Round rounds halves
                // to even, so 84.5 gives "84". Empty when DesignCapacity is 0.
                battery["Capacity"] = design > 0 ? Math.Round(full * 100 / design).ToString(CultureInfo.InvariantCulture) : string.Empty;
                battery["Warranty"] = hasDate ? warrantyEnd.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : string.Empty;
                // Lowercase "true" or "false"; the warranty is still valid on its end day.
                battery["ValidWarranty"] = (hasDate && warrantyEnd >= DateTime.Today).ToString().ToLower();
                // O WMI não informa se a bateria é original.
                battery["OriginalBattery"] = string.Empty;
                battery["DIV"] = "DIV";
                lstBatteries.Add(battery);
                index++;
                mObject.Dispose();
            }
            return lstBatteries;
        }
    }
}
