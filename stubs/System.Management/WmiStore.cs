// Stand-in do WMI: o repositório de instâncias (STUB_HOST_DIR/wmi.xml, lido de novo a cada consulta) e os valores tipados.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    internal sealed class WmiStore
    {
        public readonly XDocument Doc;
        public readonly string File;

        WmiStore(XDocument doc, string file) { Doc = doc; File = file; }

        public static WmiStore Load()
        {
            var file = StubHost.File("wmi.xml");
            var doc = IO.File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("wmi"));
            return new WmiStore(doc, file);
        }

        public void Save() { Doc.Save(File); }

        // root\cimv2, root/CIMV2, \\.\root\cimv2, \\localhost\root\cimv2 → "root\cimv2"
        public static string NormNs(string ns)
        {
            if (string.IsNullOrEmpty(ns)) return @"root\cimv2";
            ns = ns.Replace('/', '\\');
            // Any machine name after a leading \\ is dropped here, so a path to a remote computer
            // reads the same local wmi.xml as the local namespace, unlike WMI, which connects to
            // the named machine.
            if (ns.StartsWith(@"\\"))
            {
                var i = ns.IndexOf('\\', 2);
                ns = i < 0 ? "" : ns.Substring(i + 1);
            }
            ns = ns.Trim('\\').ToLowerInvariant();
            return ns.Length == 0 ? @"root\cimv2" : ns;
        }

        XElement Namespace(string ns)
        {
            ns = NormNs(ns);
            return Doc.Root.Elements("namespace").FirstOrDefault(e => NormNs((string)e.Attribute("name")) == ns);
        }

        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        // As instâncias de uma classe; exceção como o WMI se a classe ou o namespace não existe.
        public List<XElement> Instances(string ns, string cls)
        {
            var n = Namespace(ns);
            if (n == null)
            {
                if (NormNs(ns) != @"root\cimv2") throw new ManagementException("Invalid namespace", ManagementStatus.InvalidNamespace);
                throw new ManagementException("Invalid class", ManagementStatus.InvalidClass);
            }
            var list = n.Elements("instance").Where(e => Same((string)e.Attribute("class"), cls)).ToList();
            if (list.Count == 0 && !n.Elements("class").Any(e => Same((string)e.Attribute("name"), cls)))
                throw new ManagementException("Invalid class", ManagementStatus.InvalidClass);
            return list;
        }

        // Métodos declarados na classe (<class name="X"><method …/></class>), para chamadas estáticas.
        public XElement ClassMethod(string ns, string cls, string method)
        {
            var n = Namespace(ns);
            if (n == null) return null;
            return n.Elements("class").Where(e => Same((string)e.Attribute("name"), cls))
                .SelectMany(e => e.Elements("method")).FirstOrDefault(m => Same((string)m.Attribute("name"), method));
        }

        public XElement Find(XElement instance)
        {
            return Doc.Root.Descendants("instance").FirstOrDefault(e => XNode.DeepEquals(e, instance));
        }

        // Propriedades <p> de um elemento, com os tipos .NET que o WMI dá.
        public static List<KeyValuePair<string, object>> Props(XElement e)
        {
            return e.Elements("p").Select(p => new KeyValuePair<string, object>((string)p.Attribute("name"), Value(p))).ToList();
        }

        static object Value(XElement p)
        {
            var type = ((string)p.Attribute("type") ?? "string").ToLowerInvariant();
            if ((string)p.Attribute("null") == "true") return null;
            if (type.EndsWith("[]"))
            {
                var t = type.Substring(0, type.Length - 2);
                var items = p.Elements("v").Select(v => Scalar(t, v.Value)).ToArray();
                var arr = Array.CreateInstance(ClrType(t), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            return Scalar(type, p.Value);
        }

        static Type ClrType(string t)
        {
            switch (t)
            {
                case "boolean": return typeof(bool);
                case "uint8": return typeof(byte);
                case "sint8": return typeof(sbyte);
                case "uint16": return typeof(ushort);
                case "sint16": return typeof(short);
                case "uint32": return typeof(uint);
                case "sint32": return typeof(int);
                case "uint64": return typeof(ulong);
                case "sint64": return typeof(long);
                case "real32": return typeof(float);
                case "real64": return typeof(double);
                default: return typeof(string);
            }
        }

        static object Scalar(string t, string s)
        {
            var c = ClrType(t);
            if (c == typeof(string)) return s;
            s = s.Trim();
            if (s.Length == 0) return null;
            if (c == typeof(bool)) return s == "1" || Same(s, "true");
            return Convert.ChangeType(s, c, CultureInfo.InvariantCulture);
        }
    }
}
