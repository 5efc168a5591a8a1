using System;
using System.Collections.Generic;
using Business;
using Business.Alert;

namespace RenvoVel
{
    public static class AlertController
    {
        /// <summary>
        /// Returns one category's alerts as string dictionaries. On any failure it returns a single
        /// entry keyed "ERRO" with the message and stack trace instead of throwing.
        /// </summary>
        public static List<Dictionary<string, string>> GetAlert(string alertCategoryType)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            Dictionary<string, string> dict = new Dictionary<string, string>();

            try
            {
                var businessType = GetBusinessType(alertCategoryType);
                // An unknown category gives a null type here, so CreateInstance throws and the
                // caller gets the "ERRO" entry.
                object businessObject = Activator.CreateInstance(businessType);

                // Every type mapped below needs a public parameterless constructor and must derive
                // from AlertBusiness, or this ends in the catch.
                return Util.ConvertToListDictionary<Entity.Alert>(((AlertBusiness)businessObject).Alerts);
            }
            catch (Exception ex)
            {
                dict.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                list.Add(dict);

                return list;
            }
        }

        private static Type GetBusinessType(string alertCategoryType)
        {
            // Matching is exact and case-sensitive, and a null category falls to default.
            switch (alertCategoryType)
            {
                case "BackupPerformance":
                    return typeof(BackupAlertBusiness);
                case "BatteryPerformance":
                    return typeof(BatteryAlertBusiness);
                case "DeviceManager":
                    return typeof(DeviceManagerAlertBusiness);
                case "FirewallPerformance":
                    return typeof(FirewallAlertBusiness);
                case "HDFreeSpace":
                    return typeof(HardDriveAlertBusiness);
                case "DiagnosticPerformance":
                    return typeof(HardwareScanAlertBusiness);                                        
                case "MemoryPerformance":
                    return typeof(MemoryAlertBusiness);
                case "RecoveryMediaPerformance":
                    return typeof(RecoveryMediaAlertBusiness);
                case "SoftwareUpdatePerformance":
                    return typeof(SoftwareUpdateAlertBusiness);
                case "VirusProtectionPerformance":
                    return typeof(VirusProtectionAlertBusiness);
                case "WarrantyPerformance":
                    return typeof(WarrantyAlertBusiness);
                case "ProductRegistrationPerformance":
                    return typeof(ProductRegistrationAlertBusiness);
                default:
                    return null;
            }
        }
    }
}
