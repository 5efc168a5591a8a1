// Stand-in do log de eventos do Windows: um canal é o arquivo STUB_HOST_DIR/channels/<nome com '/' como %4>.xml,
// um <Events> com elementos <Event> do XML de eventos do Windows. Nomes de canal sem diferença de maiúsculas.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

[assembly: InternalsVisibleTo("PlaLibrary")]

namespace System.Diagnostics.Eventing.Reader
{
    internal static class Channel
    {
        // Caminho do arquivo do canal: o que já existe (qualquer caixa) ou o nome novo.
        public static string PathOf(string logName)
        {
            var dir = StubHost.File("channels");
            var name = logName.Replace("/", "%4") + ".xml";
            var found = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
                : null;
            return found ?? Path.Combine(dir, name);
        }

        // Carrega o canal sem namespaces (o XML do Windows traz xmlns="http://schemas.microsoft.com/win/2004/08/events/event").
        public static XDocument Load(string file)
        {
            var doc = XDocument.Load(file);
            foreach (var el in doc.Descendants())
            {
                el.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
                el.Name = el.Name.LocalName;
            }
            return doc;
        }

        // Acrescenta um evento ao canal, criando o arquivo se preciso (o stand-in do PLA escreve assim o evento 1003).
        public static void Append(string logName, XElement ev)
        {
            var file = PathOf(logName);
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Events"));
            doc.Root.Add(ev);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            doc.Save(file);
        }
    }
}
