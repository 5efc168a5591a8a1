using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;

namespace Business
{
    /// <summary>
    /// Garantia da máquina: as datas que o software da Evritra guarda por número de série
    /// (SOFTWARE\Evritra\Warranty\&lt;SerialNumber&gt;, StartDate e EndDate no formato yyyy-MM-dd)
    /// </summary>
    public static class WarrantyBusiness
    {
        private static string WARRANTY = @"Warranty\";
        private static string DATE_FORMAT = "yyyy-MM-dd";

        public static List<Dictionary<string, string>> GetWarrantyData()
        {
            List<Dictionary<string, string>> results = new List<Dictionary<string, string>>();

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT SerialNumber FROM Win32_BIOS");
            foreach (ManagementObject mObject in searcher.Get())
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                string serial = Util.GetValue(mObject["SerialNumber"]).Trim();
                string endDate = serial == string.Empty ? string.Empty : EvritraRegistry.GetValue(WARRANTY + serial, "EndDate");
                DateTime end;

                item["SerialNumber"] = serial;
                item["StartDate"] = serial == string.Empty ? string.Empty : EvritraRegistry.GetValue(WARRANTY + serial, "StartDate");
                item["Warranty"] = endDate;
                item["ValidWarranty"] = (DateTime.TryParseExact(endDate, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out end) && end >= DateTime.Today).ToString();
                item["DIV"] = "DIV";
                results.Add(item);
            }

            return results;
        }
    }
}
