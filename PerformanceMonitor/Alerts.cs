using System;
using System.Collections.Generic;
using System.Linq;
using PlaLibrary;
using EventViewer;

namespace PerformanceMonitor
{
    /// <summary>
    /// Creates, starts and stops PLA data collector sets that raise alerts when counter thresholds
    /// are crossed.
    /// </summary>
    public class Alerts
    {
        /// <summary>
        /// Threshold strings are counter path, "&gt;" and a percentage, in the form AlertThresholds
        /// takes.
        /// </summary>
        public const string AlertMaxMemory90 = @"\Memory\% Committed Bytes In Use>90";
        public const string AlertMaxMemory50 = @"\Memory\% Committed Bytes In Use>50";
        public const string AlertMaxProcess90 = @"\Processor(_Total)\% Processor Time>90";
        public const string AlertMaxProcess50 = @"\Processor(_Total)\% Processor Time>50";

        private string _processId = string.Empty;
        public string ProcessId
        {
            get { return _processId; }
            set { _processId = value; }
        }

        /// <summary>
        /// Never throws. It returns a list with one dictionary: Create, Run and ReturnValue on
        /// success, or ERRO with the exception message on failure.
        /// </summary>
        public List<Dictionary<string, string>> AddAlert(string NameAlert, string ItemCondicao, uint SampleInterval, bool Start)
        {
            List<Dictionary<string, string>> lista = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicionario = new Dictionary<string, string>();
            try
            {
                IDataCollectorSet plaSetUp = new DataCollectorSetClass();
                IAlertDataCollector plaAlert = (IAlertDataCollector)plaSetUp.DataCollectors.CreateDataCollector(DataCollectorType.plaAlert);
                plaAlert.name = NameAlert;
                // Alert triggers are written to the event log that EventAlert reads.
                plaAlert.EventLog = true;
                plaSetUp.DisplayName = plaAlert.name;
                plaSetUp.Description = plaAlert.name;
                plaSetUp.DataCollectors.Add(plaAlert);

                string[] thresholds = new string[1];
                // string.Format with no arguments returns the text unchanged. A lone brace in
                // ItemCondicao still throws FormatException.
                thresholds[0] = string.Format(ItemCondicao);
                plaAlert.AlertThresholds = thresholds;
                // The set is named as its own trigger.
                plaAlert.TriggerDataCollectorSet = plaAlert.name.ToString();
                plaAlert.SampleInterval = SampleInterval;
                plaSetUp.SubdirectoryFormatPattern = "yyyyMMdd\\-NNNNNN";
                plaSetUp.Keywords = new string[1] { plaAlert.name };
                plaSetUp.Security = "O:BAG:DUD:AI(A;;FA;;;SY)(A;;FA;;;BA)(A;;FR;;;LU)(A;;0x1301ff;;;S-1-5-80-2661322625-712705077-2999183737-3043590567-590698655)(A;ID;FA;;;SY)(A;ID;FA;;;BA)(A;ID;0x1200ab;;;LU)(A;ID;FR;;;AU)(A;ID;FR;;;LS)(A;ID;FR;;;NS)";
                // The validate-only commit runs first, so a bad configuration throws before
                // anything is created. The second commit then creates the set or overwrites one
                // with the same name.
                plaSetUp.Commit("service\\" + plaAlert.name, null, CommitMode.plaValidateOnly);
                plaSetUp.Commit("service\\" + plaAlert.name, null, CommitMode.plaCreateOrModify);
                dicionario.Add("Create", "true");
                if (Start)
                {
                    // Run is "false" only when RunAlert reports ERRO. A set that was already
                    // running still counts as "true".
                    dicionario.Add("Run", RunAlert(plaAlert.name)[0].ContainsKey("ERRO") ? "false" : "true");
                }
                else
                {
                    dicionario.Add("Run", "false");
                }
                dicionario.Add("ReturnValue", "true");

                lista.Add(dicionario);
                return lista;
            }
            catch (Exception ex)
            {
                dicionario.Add("ERRO", ex.Message);
                lista.Add(dicionario);
                return lista;
            }
        }

        /// <summary>
        /// Starts the named set only if it is stopped. Any other state is just reported as Current
        /// Status.
        /// </summary>
        public List<Dictionary<string, string>> RunAlert(string NameAlert)
        {
            List<Dictionary<string, string>> lista = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicionario = new Dictionary<string, string>();
            try
            {
                IDataCollectorSet plaSetUp = new DataCollectorSetClass();
                plaSetUp.Query(NameAlert, null);
                dicionario.Add("Current Status", plaSetUp.Status.ToString());
                if (plaSetUp.Status == DataCollectorSetStatus.plaStopped)
                {
                    // true makes the start synchronous, so the status read next reflects the start
                    // attempt.
                    plaSetUp.start(true);
                    dicionario.Add("New Status", plaSetUp.Status.ToString());
                    // The start event is looked up immediately, so it must already be in the log.
                    dicionario.Add("ProcessId save in EventViewer", SaveEventId(NameAlert) ? "true" : "false");
                }
                lista.Add(dicionario);
                return lista;
            }
            catch (Exception ex)
            {
                dicionario.Add("ERRO", ex.Message);
                lista.Add(dicionario);
                return lista;
            }
        }

        /// <summary>
        /// Takes the process ID from the last matching start event (ID 1003) for the set, then
        /// writes a summary to the application log. Any failure gives false, including when no
        /// event matched or the query returned an ERRO row.
        /// </summary>
        private bool SaveEventId(string NameAlert)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("Properties[0]: {0}", NameAlert);

                // An XPath literal cannot escape its own quote character. Names containing an
                // apostrophe are wrapped in double quotes with any double quotes removed; other
                // names use single quotes. For example, a'b becomes "a'b". A null name gives ''.
                string nameLiteral = (NameAlert ?? string.Empty).Contains("'")
                    ? "\"" + NameAlert.Replace("\"", string.Empty) + "\""
                    : "'" + NameAlert + "'";
                List<Dictionary<string, string>> lista = EventAlert.GetEventAlert(EventAlert.EventViewerPath, "*[System/EventID=1003 and UserData/DataCollectorSetStart/Name=" + nameLiteral + "]");
                // Last throws on an empty list, and a query-error row has no "Process ID" key;
                // both end in the false return.
                _processId = lista.Last()["Process ID"];
                dic.Add("Properties[1]: {0}", _processId);

                // Lines are newline-separated key=value pairs closed by a DIV line, the record
                // separator used across these result formats.
                string eventText = "AlertName=" + NameAlert + "\n";
                eventText = eventText + "ProcessId=" + _processId + "\n";
                eventText = eventText + "DIV" + "\n";
                EventQuery.AddEvent(EventAlert.EventViewerLORRILIAPath, "Application", eventText);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops only a running set. For any other state it returns an empty list with no
        /// dictionary.
        /// </summary>
        public List<Dictionary<string, string>> StopAlert(string NameAlert)
        {
            List<Dictionary<string, string>> lista = new List<Dictionary<string, string>>();
            Dictionary<string, string> dicionario = new Dictionary<string, string>();
            try
            {
                IDataCollectorSet plaSetUp = new DataCollectorSetClass();
                plaSetUp.Query(NameAlert, null);
                if (plaSetUp.Status == DataCollectorSetStatus.plaRunning)
                {
                    plaSetUp.Stop(true);
                    dicionario.Add("Stop", "true");
                    dicionario.Add("DIV", "DIV");
                    lista.Add(dicionario);
                    // Replaced so that an ERRO added later is not written into the entry already
                    // in the list.
                    dicionario = new Dictionary<string, string>();
                }
                return lista;
            }
            catch (Exception ex)
            {
                dicionario.Add("ERRO", ex.Message + " - " + ex.StackTrace);
                lista.Add(dicionario);
                return lista;
            }
        }
    }
}
