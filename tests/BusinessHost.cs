using System;
using System.IO;
using System.Text;

namespace LORRILIA.Tests
{
    // PC de teste para as classes Business: STUB_HOST_DIR e LocalApplicationData novos (no Mono: XDG_DATA_HOME),
    // wmi.xml com as classes que o código consulta (vazias) e as instâncias dadas.
    internal static class BusinessHost
    {
        /// <summary>
        /// Each class named here is declared with no instance. Add a name when the code under test
        /// queries a new class.
        /// </summary>
        const string Classes = "Win32_PnPEntity Win32_PnPSignedDriver Win32_Battery Win32_Share Win32_Printer Win32_PhysicalMemory " +
                               "Win32_PhysicalMemoryArray Win32_PageFileUsage Win32_ComputerSystemProduct Win32_OperatingSystem Win32_WinSAT";

        public static string Fresh(params string[] instances)
        {
            var dir = Host.Fresh();
            // Set after Host.Fresh so that LocalApplicationData lands inside the fresh folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "appdata"));
            Wmi(Classes, instances);
            return dir;
        }

        // wmi.xml só com as classes declaradas em "classes" (separadas por espaço) e as instâncias; root\default vazio.
        public static void Wmi(string classes, params string[] instances)
        {
            var xml = new StringBuilder("<wmi><namespace name=\"root\\cimv2\">");
            foreach (var cls in classes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                xml.Append("<class name=\"" + cls + "\"/>");
            foreach (var i in instances)
                if (!i.Contains("root\\default"))
                    xml.Append(i);
            // root\default always declares SystemRestore, even with no instances.
            xml.Append("</namespace><namespace name=\"root\\default\"><class name=\"SystemRestore\"/>");
            foreach (var i in instances)
                if (i.Contains("root\\default"))
                    xml.Append(i.Replace(" ns=\"root\\default\"", ""));
            xml.Append("</namespace></wmi>");
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "wmi.xml"), xml.ToString());
        }

        // Instância: pares nome, valor; "Nome:uint32" dá o tipo. Use Default(...) para root\default.
        public static string Inst(string cls, params string[] props)
        {
            var s = new StringBuilder("<instance class=\"" + cls + "\">");
            // props must come in name, value pairs. An odd count makes props[i + 1] throw.
            for (int i = 0; i < props.Length; i += 2)
            {
                // "FreeSpace:uint64" gives name FreeSpace and type uint64. A name without a colon
                // gets no type attribute.
                var name = props[i].Split(':');
                // Only values are XML-escaped ("&" becomes "&amp;"). Names go in as given.
                s.Append("<p name=\"" + name[0] + "\"" + (name.Length > 1 ? " type=\"" + name[1] + "\"" : "") + ">" +
                         System.Security.SecurityElement.Escape(props[i + 1]) + "</p>");
            }
            return s + "</instance>";
        }

        public static string Default(string cls, params string[] props)
        {
            return Inst(cls, props).Replace("<instance ", "<instance ns=\"root\\default\" ");
        }

        // Um evento (XML de evento do Windows) no canal, criado se preciso.
        public static void AddEvent(string channel, int id, DateTime time, int processId, string userData = "")
        {
            var folder = Path.Combine(Environment.GetEnvironmentVariable("STUB_HOST_DIR"), "channels");
            Directory.CreateDirectory(folder);
            // A "/" in a channel name becomes "%4" in the file name, e.g. "A/Operational" gives
            // "A%4Operational.xml".
            var file = Path.Combine(folder, channel.Replace("/", "%4") + ".xml");
            // The closing tag is dropped and written again, so events stay in the order they were
            // added.
            var events = File.Exists(file) ? File.ReadAllText(file).Replace("</Events>", "") : "<Events>";
            // The time is stored in UTC with "Z", e.g. 19:41:37 local at UTC-3 gives
            // 22:41:37.000Z. The provider is the same for every channel.
            events += "<Event><System><Provider Name=\"Microsoft-Windows-Diagnosis-PLA\"/><EventID>" + id + "</EventID>" +
                      "<TimeCreated SystemTime=\"" + time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"/>" +
                      "<Execution ProcessID=\"" + processId + "\" ThreadID=\"1\"/></System>" + userData + "</Event>";
            File.WriteAllText(file, events + "</Events>");
        }

        // Põe stubs/bin (os programas do Windows que o código inicia) no PATH deste processo.
        public static void UseStubPrograms()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // This walks up from the binaries. If no stubs/bin exists, Parent becomes null past
            // the root and this throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "bin")))
                dir = dir.Parent;
            var bin = Path.Combine(dir.FullName, "stubs", "bin");
            var path = Environment.GetEnvironmentVariable("PATH");
            // ":" is the Unix PATH separator. The check keeps repeated calls from adding the
            // folder twice.
            if (!path.StartsWith(bin + ":"))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        }
    }
}
