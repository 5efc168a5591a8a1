using System;
using System.Collections.Generic;
using Evritra.TELREVEX.CustomerFeedback.Manager;
using System.Globalization;
using Microsoft.Win32;

namespace Business
{
    public static class ClickData
    {
        public static string KeyWREvritra = @"SOFTWARE";
        public static string KeyWREvritra32 = @"SOFTWARE\Evritra\Customer Feedback";
        public static string KeyWREvritra64 = @"SOFTWARE\Wow6432Node\Evritra\Customer Feedback";
        public static string ValueWRMachineId = "MachineId";
        public static string ValueWRUserId = "UserId";

        /// <summary>
        /// Always returns a list holding exactly one dictionary. On failure it carries whatever
        /// fields were set before the error, plus an ERRO entry.
        /// </summary>
        public static List<Dictionary<string, string>> SaveClickData(string strEvent, string eVar4, string eVar5)
        {
            List<Dictionary<string, string>> clickdata = new List<Dictionary<string, string>>();
            Dictionary<string, string> data = new Dictionary<string, string>();
            try
            {
                data["visitorID"] = CustomerFeedbackManager.UserId;
                data["eVar12"] = CustomerFeedbackManager.MachineId;                
                data["reportSuiteID"] = "REPORT_SUITE_ID";
                data["serverUrl"] = "http://REPORT_SUITE_ID.112.2o7.net/b/ss/REPORT_SUITE_ID/6";
                data["sc_xml_ver"] = "1.0";
                data["pageName"] = "lorrilia";
                // Round-trip format with the local UTC offset, independent of the current culture.
                data["timestamp"] = DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                data["events"] = strEvent;
                data["eVar4"] = eVar4;
                data["eVar5"] = eVar5;
                CustomerFeedbackManager.LogEvent("Evritra.TELREVEX.CustomerFeedback.OmnitureSiteCatalyst", data);

                // Added after LogEvent so the logged event does not include this marker.
                data.Add("DIV", "DIV");
                clickdata.Add(data);
                return clickdata;
            }
            catch (Exception ex)
            {                
                // The message and stack trace go back to the caller instead of being rethrown.
                data.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                clickdata.Add(data);
                return clickdata;
            } 
        }
    }
}
