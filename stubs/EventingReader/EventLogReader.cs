// Stand-in de System.Diagnostics.Eventing.Reader (o Mono não tem): lê os eventos de um canal guardado como arquivo
// (ver Channel.cs) e aplica a consulta com System.Xml.XPath: "*", um filtro XPath ou um <QueryList> cujo <Select> traz
// um; timediff(@SystemTime) dá os milissegundos entre o evento e agora.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogException : Exception
    {
        public EventLogException(string message) : base(message) { }
        public EventLogException(string message, Exception inner) : base(message, inner) { }
    }

    public class EventLogQuery
    {
        internal readonly string Path;
        internal readonly PathType Type;
        internal readonly string Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Type = pathType;
            Query = query;
        }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventRecord> _events = new Queue<EventRecord>();

        public EventLogReader(EventLogQuery eventQuery)
        {
            var query = (eventQuery.Query ?? "*").Trim();
            if (!query.StartsWith("<"))
            {
                Select(eventQuery.Path, eventQuery.Type, query);
                return;
            }
            XElement list;
            try { list = XElement.Parse(query); }
            catch (XmlException ex) { throw new EventLogException("The specified query is invalid.", ex); }
            // Only <Select> elements are read, so <Suppress> elements, which Windows uses to drop
            // matching events, have no effect in this stub.
            foreach (var select in list.Descendants("Select"))
            {
                var path = (string)select.Attribute("Path") ?? (string)select.Parent.Attribute("Path") ?? eventQuery.Path;
                Select(path, eventQuery.Type, select.Value.Trim());
            }
        }

        private void Select(string path, PathType type, string xpath)
        {
            // With PathType.FilePath the path must name an XML file in the channel format, while
            // Windows reads an exported .evtx log there.
            var file = type == PathType.FilePath ? path : Channel.PathOf(path);
            // A missing channel raises the base EventLogException here, while Windows raises its
            // subclass EventLogNotFoundException, so code that catches only that subclass misses
            // this case.
            if (!File.Exists(file))
                throw new EventLogException("The specified channel could not be found. Check channel configuration.");
            var nav = Channel.Load(file).Root.CreateNavigator();
            try
            {
                var expr = XPathExpression.Compile(xpath);
                expr.SetContext(new EventQueryContext());
                foreach (XPathNavigator node in nav.Select(expr))
                    _events.Enqueue(new EventRecord((XElement)node.UnderlyingObject));
            }
            catch (XPathException ex) { throw new EventLogException("The specified query is invalid.", ex); }
        }

        public EventRecord ReadEvent()
        {
            return _events.Count > 0 ? _events.Dequeue() : null;
        }

        public void Dispose() { }
    }

    public class EventProperty
    {
        internal EventProperty(object value) { Value = value; }
        public object Value { get; private set; }
    }

    public class EventRecord : IDisposable
    {
        private readonly XElement _event;

        internal EventRecord(XElement ev) { _event = ev; }

        public void Dispose() { }

        private XElement System { get { return _event.Element("System"); } }

        private int? Execution(string name)
        {
            var a = System.Element("Execution")?.Attribute(name);
            return a == null ? (int?)null : int.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        public int Id { get { return int.Parse(System.Element("EventID").Value, CultureInfo.InvariantCulture); } }
        public int? ProcessId { get { return Execution("ProcessID"); } }
        public int? ThreadId { get { return Execution("ThreadID"); } }
        public string ProviderName { get { return (string)System.Element("Provider")?.Attribute("Name"); } }

        public DateTime? TimeCreated
        {
            get
            {
                var t = System.Element("TimeCreated")?.Attribute("SystemTime");
                return t == null ? (DateTime?)null : EventQueryContext.ParseTime(t.Value).ToLocalTime();
            }
        }

        // Os valores de EventData/Data, ou os elementos do bloco de UserData, na ordem.
        public IList<EventProperty> Properties
        {
            get
            {
                var data = _event.Element("EventData")?.Elements("Data")
                           ?? _event.Element("UserData")?.Elements().FirstOrDefault()?.Elements()
                           ?? Enumerable.Empty<XElement>();
                return data.Select(d => new EventProperty(d.Value)).ToList();
            }
        }

        // Sem a tabela de mensagens do provedor: RenderingInfo/Message, se o evento trouxer, ou os valores separados por ", ".
        public string FormatDescription()
        {
            var message = _event.Element("RenderingInfo")?.Element("Message");
            return message != null ? message.Value : string.Join(", ", Properties.Select(p => p.Value));
        }
    }

    // Contexto XPath com a função timediff() das consultas do Windows.
    internal class EventQueryContext : XsltContext, IXsltContextFunction
    {
        internal static DateTime ParseTime(string systemTime)
        {
            return DateTime.Parse(systemTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] argTypes)
        {
            if (prefix == "" && name == "timediff") return this;
            throw new XPathException("Unknown function " + name + "()");
        }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            var nodes = (XPathNodeIterator)args[0];
            if (!nodes.MoveNext()) return double.NaN;
            return (DateTime.UtcNow - ParseTime(nodes.Current.Value)).TotalMilliseconds;
        }

        public int Minargs { get { return 1; } }
        public int Maxargs { get { return 1; } }
        public XPathResultType ReturnType { get { return XPathResultType.Number; } }
        public XPathResultType[] ArgTypes { get { return new[] { XPathResultType.NodeSet }; } }

        public override IXsltContextVariable ResolveVariable(string prefix, string name) { throw new XPathException("Unknown variable $" + name); }
        public override int CompareDocument(string baseUri, string nextbaseUri) { return 0; }
        public override bool PreserveWhitespace(XPathNavigator node) { return true; }
        public override bool Whitespace { get { return true; } }
    }
}
