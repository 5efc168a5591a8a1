using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Management;
using PerformanceMonitor;

namespace Business
{    
    public static class MemoryPerformanceBusiness
    {
        public const string TimeFromLast24Hours = "86400000";
        /// <summary>
        /// Must match the data collector set name that the 1003 events carry, or GetEventId finds
        /// no process IDs.
        /// </summary>
        public const string AlertMemoryName = "LORRILIA Memory";
        public const int SampleIntervalAlert = 15;
        public const int MinutesWarning = 180;

        public static string TimeFromPresentDay;
        public static string TimeFromYesterDay00h;
        public static string TimeFromYesterDay24h;

        /// <summary>
        /// Runs once per process. The time windows are fixed at first use and are not refreshed
        /// later.
        /// </summary>
        static MemoryPerformanceBusiness()
        {
            // Milliseconds since local midnight. For example, 14:30:00.000 gives 52200000.
            var presentDayTime = DateTime.Now.Hour * 60 * 60 * 1000 + 
                DateTime.Now.Minute * 60 * 1000 +
                DateTime.Now.Second * 1000 + 
                DateTime.Now.Millisecond;
            TimeFromPresentDay = presentDayTime.ToString();

            // Adds one day (86400000 ms), so at 14:30 the value is 138600000, reaching back to
            // yesterday at 00:00.
            var yesterDayTime = (86400000) +
                DateTime.Now.Hour * 60 * 60 * 1000 +
                DateTime.Now.Minute * 60 * 1000 +
                DateTime.Now.Second * 1000 +
                DateTime.Now.Millisecond;

            TimeFromYesterDay00h = yesterDayTime.ToString();
            TimeFromYesterDay24h = presentDayTime.ToString();
        }
             

        public static List<Dictionary<string, string>> GetEventAlertsMemory()
        {
            var result = new List<Dictionary<string, string>>();
            var item = new Dictionary<string, string>();

            var alert = new Alerts();
            try
            {
                // timediff is the age of an event in ms. The window keeps events between yesterday
                // 00:00 and today 00:00, with EventID 2031, from the process IDs that GetEventId
                // returns.
                result = EventAlert.GetEventAlert("Microsoft-Windows-Diagnosis-Pla/Operational",
                  string.Format("<QueryList>" +
                  "  <Query Id=\"0\" Path=\"{0}\">" +
                  "    <Select Path=\"{0}\">" +
                  "        *[System[" +
                  "         TimeCreated[timediff(@SystemTime) &lt;= {2} and timediff(@SystemTime) &gt;= {3}] and EventID=2031 and Execution[{1}]]]" +
                  "    </Select>" +
                  "  </Query>" +
                  "</QueryList>",
                  "Microsoft-Windows-Diagnosis-Pla/Operational",
                  GetEventId(AlertMemoryName), TimeFromYesterDay00h, TimeFromYesterDay24h
                  )
                  );

                return result;
            }
            catch (Exception ex)
            {
                item.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                result.Add(item);
                return result;
            }
        }

        private static string GetEventId(string NameAlert)
        {
            var item = new Dictionary<string, string>();
            string eventId = "";
            var qtd = 0;
            try
            {
                item.Add("Properties[0]", NameAlert);
                var result = EventAlert.GetEventAlert("Microsoft-Windows-Diagnosis-Pla/Operational",
                  string.Format("<QueryList>" +
                  "  <Query Id=\"0\" Path=\"{0}\">" +
                  "    <Select Path=\"{0}\">" +
                  "        *[System[" +
                  "         EventID=1003] and UserData/DataCollectorSetStart/Name='{1}']" +
                  "    </Select>" +
                  "  </Query>" +
                  "</QueryList>",
                  "Microsoft-Windows-Diagnosis-Pla/Operational",
                  AlertMemoryName, TimeFromYesterDay00h, TimeFromYesterDay24h
                  )
                  );

                // With no start event, a single placeholder condition is used.
                if (result.Count == 0)
                {
                    eventId = "@ProcessID=0";
                }

                foreach (var eventRecord in result)
                {
                    // qtd starts at 0 and the test is <=, so at most 21 IDs are added.
                    if (qtd <= 20)
                    {
                        eventId += (eventId.Length > 0 ? " or " : "") + "@ProcessID=" + eventRecord["Process ID"];
                    }
                    qtd = qtd + 1;
                }                
                return eventId;
            }
            catch (Exception)
            {                
                // Any failure falls back to the same single condition as the no-event case.
                return "@ProcessID=0";
            }
        }

        public static List<Dictionary<string, string>> GetMaxMemory()
        {

            var result = new List<Dictionary<string, string>>();
            var properties = new Dictionary<string, string>();
   
            try
            {
                
                var commandOutput = InitialValuesBusiness.GetMaxMemoryCapacity();
                string[] sArrayLines = commandOutput.Split(new char[] { '\n', '\r' });

                foreach (var item in sArrayLines)
                {
                    var lineValue = item.Split(new char[] { ':' }, 2);
                    // The split is limited to 2 parts, so the value keeps any further colons. The
                    // key must be exactly MaxMemoryCapacity.
                    if (lineValue[0].Replace("\r", "").Length > 0 && lineValue[0] == "MaxMemoryCapacity")
                    {
                       var memoryCapacity = Convert.ToInt64(lineValue[1].Replace("\r", "").Replace(":", ""));
                       // Converts KB to bytes. For example, 16777216 KB times 1024 gives
                       // 17179869184.
                       properties["MaxCapacity"] = (memoryCapacity * 1024).ToString();                       
                    }
                }

                properties.Add("DIV", "DIV");

                result.Add(properties);
                return result;
            }
            catch (Exception ex)
            {
                properties.Add("ERRO", ex.Message + " - " + ex.StackTrace);                
                result.Add(properties);
                return result;
            }
        }

       
    }
}
