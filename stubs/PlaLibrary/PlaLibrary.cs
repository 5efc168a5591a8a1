// Stand-in de Performance Logs and Alerts (PlaLibrary, o COM "pla.dll" do Windows): só o que PerformanceMonitor.Alerts chama.
// Cada conjunto gravado por Commit é o arquivo STUB_HOST_DIR/pla/<nome>.xml (o nome sem o prefixo "service\"),
// achado de novo por Query. start marca o conjunto em execução e escreve o evento 1003 no canal
// Microsoft-Windows-Diagnosis-PLA/Operational do stand-in do log de eventos, como o Windows; Stop o marca parado.
// Os eventos de limite (2031) não são gerados: entram pelo arquivo do canal.
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PlaLibrary
{
    public enum DataCollectorType
    {
        plaPerformanceCounter = 0,
        plaTrace = 1,
        plaConfiguration = 2,
        plaAlert = 3,
        plaApiTrace = 4
    }

    public enum CommitMode
    {
        plaCreateNew = 1,
        plaModify = 2,
        plaCreateOrModify = 3,
        plaUpdateRunningInstance = 16,
        plaFlushTrace = 32,
        plaValidateOnly = 4096
    }

    public enum DataCollectorSetStatus
    {
        plaStopped = 0,
        plaRunning = 1,
        plaCompiling = 2,
        plaPending = 3,
        plaUndefined = 4
    }

    public interface IDataCollector
    {
        string name { get; set; }
    }

    public interface IAlertDataCollector : IDataCollector
    {
        bool EventLog { get; set; }
        string[] AlertThresholds { get; set; }
        string TriggerDataCollectorSet { get; set; }
        uint SampleInterval { get; set; }
    }

    public interface IDataCollectorCollection
    {
        IDataCollector CreateDataCollector(DataCollectorType type);
        void Add(IDataCollector collector);
    }

    public interface IDataCollectorSet
    {
        IDataCollectorCollection DataCollectors { get; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string SubdirectoryFormatPattern { get; set; }
        string[] Keywords { get; set; }
        string Security { get; set; }
        DataCollectorSetStatus Status { get; }
        void Commit(string name, string server, CommitMode mode);
        void Query(string name, string server);
        void start(bool synchronous);
        void Stop(bool synchronous);
    }

    internal class AlertDataCollector : IAlertDataCollector
    {
        public string name { get; set; }
        public bool EventLog { get; set; }
        public string[] AlertThresholds { get; set; }
        public string TriggerDataCollectorSet { get; set; }
        public uint SampleInterval { get; set; }
    }

    internal class DataCollectorCollection : System.Collections.Generic.List<IDataCollector>, IDataCollectorCollection
    {
        public IDataCollector CreateDataCollector(DataCollectorType type)
        {
            // Only plaAlert collectors can be created; Windows also creates performance counter,
            // trace, configuration and API trace collectors.
            if (type != DataCollectorType.plaAlert) throw new NotSupportedException("Only alert collectors: " + type);
            return new AlertDataCollector();
        }

        void IDataCollectorCollection.Add(IDataCollector collector) { Add(collector); }
    }

    public class DataCollectorSetClass : IDataCollectorSet
    {
        private const string Channel = "Microsoft-Windows-Diagnosis-PLA/Operational";
        private readonly DataCollectorCollection _collectors = new DataCollectorCollection();
        private XElement _set;

        public IDataCollectorCollection DataCollectors { get { return _collectors; } }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string SubdirectoryFormatPattern { get; set; }
        public string[] Keywords { get; set; }
        public string Security { get; set; }

        public DataCollectorSetStatus Status
        {
            get { return _set == null ? DataCollectorSetStatus.plaUndefined : (DataCollectorSetStatus)Enum.Parse(typeof(DataCollectorSetStatus), (string)_set.Attribute("Status")); }
        }

        private static string FileOf(string name)
        {
            return StubHost.File("pla", name.Substring(name.LastIndexOf('\\') + 1) + ".xml");
        }

        public void Commit(string name, string server, CommitMode mode)
        {
            // Validação: cada limite é "<contador>" seguido de > ou < e um número.
            foreach (var alert in _collectors.OfType<IAlertDataCollector>())
                foreach (var threshold in alert.AlertThresholds ?? new string[0])
                    if (!Regex.IsMatch(threshold, @"^\\.+[<>]\s*-?[0-9.]+$"))
                        throw new COMException("The alert threshold is not valid: " + threshold, unchecked((int)0x80070057));
            // The server argument is ignored, and the mode is checked only for plaValidateOnly, so
            // plaCreateNew also overwrites an existing set, where Windows reports that the set
            // already exists.
            if (mode == CommitMode.plaValidateOnly) return;

            var file = FileOf(name);
            var status = File.Exists(file) ? (string)XElement.Load(file).Attribute("Status") : DataCollectorSetStatus.plaStopped.ToString();
            _set = new XElement("DataCollectorSet",
                new XAttribute("Name", name), new XAttribute("Status", status),
                new XElement("DisplayName", DisplayName), new XElement("Description", Description),
                new XElement("SubdirectoryFormatPattern", SubdirectoryFormatPattern), new XElement("Security", Security),
                (Keywords ?? new string[0]).Select(k => new XElement("Keyword", k)),
                _collectors.OfType<IAlertDataCollector>().Select(a => new XElement("AlertDataCollector",
                    new XAttribute("Name", a.name), new XAttribute("EventLog", a.EventLog),
                    new XAttribute("SampleInterval", a.SampleInterval), new XAttribute("TriggerDataCollectorSet", a.TriggerDataCollectorSet ?? ""),
                    (a.AlertThresholds ?? new string[0]).Select(t => new XElement("AlertThreshold", t)))));
            Save();
        }

        public void Query(string name, string server)
        {
            var file = FileOf(name);
            if (!File.Exists(file)) throw new COMException("Data Collector Set was not found.", unchecked((int)0x80300002));
            // Only DisplayName and Description, plus the Status attribute, are read back; unlike
            // Windows, DataCollectors, Keywords, Security and the other properties keep whatever
            // this object held before.
            _set = XElement.Load(file);
            DisplayName = (string)_set.Element("DisplayName");
            Description = (string)_set.Element("Description");
        }

        public void start(bool synchronous)
        {
            // The synchronous flag is ignored here and in Stop, and nothing is collected: only the
            // stored status changes.
            SetStatus(DataCollectorSetStatus.plaRunning);
            var name = (string)_set.Attribute("Name");
            System.Diagnostics.Eventing.Reader.Channel.Append(Channel, new XElement("Event",
                new XElement("System",
                    new XElement("Provider", new XAttribute("Name", "Microsoft-Windows-Diagnosis-PLA")),
                    new XElement("EventID", 1003),
                    new XElement("TimeCreated", new XAttribute("SystemTime", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'"))),
                    new XElement("Execution", new XAttribute("ProcessID", Process.GetCurrentProcess().Id)),
                    new XElement("Channel", Channel)),
                new XElement("UserData",
                    new XElement("DataCollectorSetStart", new XElement("Name", name.Substring(name.LastIndexOf('\\') + 1))))));
        }

        public void Stop(bool synchronous)
        {
            SetStatus(DataCollectorSetStatus.plaStopped);
        }

        private void SetStatus(DataCollectorSetStatus status)
        {
            if (_set == null) throw new COMException("Data Collector Set was not found.", unchecked((int)0x80300002));
            _set.SetAttributeValue("Status", status);
            Save();
        }

        private void Save()
        {
            var file = FileOf((string)_set.Attribute("Name"));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            _set.Save(file);
        }
    }
}
