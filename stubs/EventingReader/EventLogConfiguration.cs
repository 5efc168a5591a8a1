// Stand-in de EventLogConfiguration: LogMode e MaximumSizeInBytes do canal ficam como atributos do <Events> do seu
// arquivo (STUB_HOST_DIR/channels), gravados por SaveChanges.
using System;
using System.IO;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader
{
    public enum EventLogMode
    {
        Circular = 0,
        AutoBackup = 1,
        Retain = 2
    }

    public class EventLogConfiguration : IDisposable
    {
        private readonly string _file;

        public EventLogConfiguration(string logName)
        {
            _file = Channel.PathOf(logName);
            // A missing channel file leaves Circular and 0 here without an error, while the
            // Windows class throws EventLogNotFoundException for an unknown log.
            if (!File.Exists(_file)) return;
            var root = XDocument.Load(_file).Root;
            LogMode = (EventLogMode)Enum.Parse(typeof(EventLogMode), (string)root.Attribute("LogMode") ?? "Circular");
            MaximumSizeInBytes = (long?)root.Attribute("MaximumSizeInBytes") ?? 0;
        }

        public EventLogMode LogMode { get; set; }
        public long MaximumSizeInBytes { get; set; }

        public void SaveChanges()
        {
            var doc = File.Exists(_file) ? XDocument.Load(_file) : new XDocument(new XElement("Events"));
            doc.Root.SetAttributeValue("LogMode", LogMode);
            doc.Root.SetAttributeValue("MaximumSizeInBytes", MaximumSizeInBytes);
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            doc.Save(_file);
        }

        public void Dispose() { }
    }
}
