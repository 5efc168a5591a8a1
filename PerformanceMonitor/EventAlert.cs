using System;
using System.Collections.Generic;
using PlaLibrary;
using System.Diagnostics.Eventing.Reader;
using EventViewer;

namespace PerformanceMonitor
{
    /// <summary>
    /// Event filters for the PLA operational log, plus a reader that flattens each event into a
    /// dictionary.
    /// </summary>
    public class EventAlert
    {
        /// <summary>
        /// Plain XPath filters that can be passed directly as the query string of GetEventAlert.
        /// </summary>
        public const string AllAlertEvents = "*";
        public const string AlertsCreatedEvent = "*[System/EventID=1000]";
        public const string AlertsChangedEvent = "*[System/EventID=1001]";
        public const string AlertsDeletedEvent = "*[System/EventID=1002]";
        public const string AlertsStartedEvent = "*[System/EventID=1003]";
        public const string AlertsStoppedEvent = "*[System/EventID=1005]";
        public const string AlertsOccurredEvent = "*[System/EventID=2031]";

        /// <summary>
        /// String.Format templates: {0} is the log path, {1} the Execution predicate or set name,
        /// and {2} the maximum age in milliseconds. "&amp;lt;" is escaped because the query is XML.
        /// For example, {2}=86400000 selects the last 24 hours.
        /// </summary>
        public const string AlertsOccurredEventSpec2 = "<QueryList>" +
              "  <Query Id=\"0\" Path=\"{0}\">" +
              "    <Select Path=\"{0}\">" +
              "        *[System[ " +
              "        TimeCreated[timediff(@SystemTime) &lt;= {2}] and EventID=2031 and Execution[{1}]]]" +
              "    </Select>" +
              "  </Query>" +
              "</QueryList>";

        public const string AlertsIdOccurredEventSpec2 = "<QueryList>" +
              "  <Query Id=\"0\" Path=\"{0}\">" +
              "    <Select Path=\"{0}\">" +
              "        *[System[ " +
              "        TimeCreated[timediff(@SystemTime) &lt;= {2}] and EventID=1003] and UserData/DataCollectorSetStart/Name='{1}']" +
              "    </Select>" +
              "  </Query>" +
              "</QueryList>";

        /// <summary>
        /// Adds a minimum age {3}. With {2}=3600000 and {3}=600000 it matches events between 10
        /// minutes and 1 hour old.
        /// </summary>
        public const string AlertsOccurredEventSpec1 = "<QueryList>" +
              "  <Query Id=\"0\" Path=\"{0}\">" +
              "    <Select Path=\"{0}\">" +
              "        *[System[ " +
              "        TimeCreated[timediff(@SystemTime) &lt;= {2} and timediff(@SystemTime) &gt;= {3}] and EventID=2031 and Execution[{1}]]]" +
              "    </Select>" +
              "  </Query>" +
              "</QueryList>";

        public const string AlertsIdOccurredEventSpec1 = "<QueryList>" +
              "  <Query Id=\"0\" Path=\"{0}\">" +
              "    <Select Path=\"{0}\">" +
              "        *[System[ " +
              "        EventID=1003] and UserData/DataCollectorSetStart/Name='{1}']" +
              "    </Select>" +
              "  </Query>" +
              "</QueryList>";

        public const string EventViewerPath = "Microsoft-Windows-Diagnosis-Pla/Operational";
        public const string EventViewerLORRILIAPath = "LORRILIA";

        /// <summary>
        /// Returns one dictionary per event, each ending with a DIV entry. On failure it appends a
        /// dictionary with ERRO, the path and the query after the events already read, instead of
        /// throwing.
        /// </summary>
        public static List<Dictionary<string,string>> GetEventAlert(string pathEvent, string queryString)
        {
            List<Dictionary<string, string>> lista = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicionario = new Dictionary<string, string>();
            
            try
            {
                using EventLogReader eventLogReader = EventQuery.getEvent(pathEvent, queryString);
                EventRecord eventRecord = eventLogReader.ReadEvent();
                            
                while (eventRecord != null)
                {
                    // Reuses the dictionary that is reset at the end of each pass, so the keys are
                    // always fresh.
                    dicionario.Add("Event ID", eventRecord.Id.ToString());
                    // ProcessId and TimeCreated are nullable. A missing value turns into an empty
                    // string, not an exception. TimeCreated uses the current culture's format.
                    dicionario.Add("Process ID", eventRecord.ProcessId.ToString());
                    dicionario.Add("ThreadId", eventRecord.ThreadId.ToString());
                    dicionario.Add("Time Created", eventRecord.TimeCreated.ToString());
                    // Payload values are keyed Properties[0] through Properties[n-1] in payload
                    // order.
                    for (int i = 1; i <= eventRecord.Properties.Count; i++)
                    {
                        dicionario.Add("Properties[" + (i - 1).ToString() + "]", eventRecord.Properties[i - 1].Value.ToString());
                    }
                    dicionario.Add("Publisher", eventRecord.ProviderName.ToString());
                    dicionario.Add("Decription", eventRecord.FormatDescription().ToString());
                    dicionario.Add("DIV", "DIV");
                    lista.Add(dicionario);
                    // A new dictionary for each event, so rows already in the list are not
                    // modified.
                    dicionario = new Dictionary<string, string>();

                    // Each record is disposed once copied, so handles do not build up over long
                    // result sets.
                    eventRecord.Dispose();
                    eventRecord = eventLogReader.ReadEvent();

                }
            }
            catch (Exception ex)
            {
                dicionario.Add("ERRO", ex.Message);
                dicionario.Add("pathEvent", pathEvent);
                dicionario.Add("queryString", queryString);
                lista.Add(dicionario);
            }
            return lista;
        }
    }
}
