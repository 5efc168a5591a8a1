// Stand-in do WMI (System.Management) para o Mono: as classes públicas que o LORRILIA usa, sobre STUB_HOST_DIR/wmi.xml.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace System.Management
{
    public enum ManagementStatus { NoError = 0, Failed = -2147217407, NotFound = -2147217406, InvalidParameter = -2147217400, InvalidClass = -2147217392, InvalidNamespace = -2147217394, InvalidQuery = -2147217385, InvalidMethod = -2147217363 }

    public class ManagementException : SystemException
    {
        public ManagementException() : base("Generic failure") { ErrorCode = ManagementStatus.Failed; }
        public ManagementException(string message) : base(message) { ErrorCode = ManagementStatus.Failed; }
        public ManagementException(string message, Exception innerException) : base(message, innerException) { ErrorCode = ManagementStatus.Failed; }
        internal ManagementException(string message, ManagementStatus code) : base(message) { ErrorCode = code; }
        public ManagementStatus ErrorCode { get; private set; }
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class EnumerationOptions
    {
        public bool ReturnImmediately { get; set; } = true;
        public bool Rewindable { get; set; } = true;
    }

    public class ObjectQuery
    {
        public ObjectQuery() { }
        public ObjectQuery(string query) { QueryString = query; }
        public string QueryString { get; set; }
        public override string ToString() { return QueryString; }
    }

    // Caminho WMI: [\\servidor\]namespace[:Classe[.Chave=valor,…]]
    public class ManagementPath
    {
        string path = "";
        public ManagementPath() { }
        public ManagementPath(string path) { Path = path; }

        public string Path
        {
            get { return path; }
            set { path = value ?? ""; }
        }

        // Índice do ':' que separa namespace e caminho relativo (antes de qualquer aspa); -1 sem namespace, -2 só namespace.
        int Split()
        {
            int q = path.IndexOfAny(new[] { '"', '\'' });
            var head = q < 0 ? path : path.Substring(0, q);
            var i = head.IndexOf(':');
            if (i >= 0) return i;
            var cut = head.IndexOfAny(new[] { '.', '=' });
            var first = cut < 0 ? head : head.Substring(0, cut);
            return first.Contains("\\") || first.Contains("/") ? -2 : -1;
        }

        public string NamespacePath
        {
            get { var i = Split(); return i == -1 ? "" : i == -2 ? path : path.Substring(0, i); }
            set { var r = RelativePath; path = value + (r.Length > 0 ? ":" + r : ""); }
        }

        public string RelativePath
        {
            get { var i = Split(); return i == -1 ? path : i == -2 ? "" : path.Substring(i + 1); }
        }

        public string ClassName
        {
            get
            {
                var r = RelativePath;
                var i = r.IndexOfAny(new[] { '.', '=' });
                return i < 0 ? r : r.Substring(0, i);
            }
        }

        public bool IsClass { get { return ClassName.Length > 0 && RelativePath == ClassName; } }
        public bool IsInstance { get { return ClassName.Length > 0 && RelativePath != ClassName; } }

        // Chaves do caminho de instância: Nome="x",Outro='y\\z',N=3
        internal List<KeyValuePair<string, string>> Keys()
        {
            var keys = new List<KeyValuePair<string, string>>();
            var r = RelativePath;
            int i = ClassName.Length;
            if (i >= r.Length) return keys;
            if (r[i] == '=' && r.Substring(i) == "=@") return keys;
            i++;
            while (i < r.Length)
            {
                int eq = r.IndexOf('=', i);
                if (eq < 0) throw new ManagementException("Invalid object path", ManagementStatus.InvalidParameter);
                var name = r.Substring(i, eq - i).Trim();
                i = eq + 1;
                var sb = new StringBuilder();
                if (i < r.Length && (r[i] == '"' || r[i] == '\''))
                {
                    char q = r[i++];
                    while (i < r.Length && r[i] != q)
                    {
                        if (r[i] == '\\' && i + 1 < r.Length) i++;
                        sb.Append(r[i++]);
                    }
                    i++;
                }
                else
                    while (i < r.Length && r[i] != ',') sb.Append(r[i++]);
                keys.Add(new KeyValuePair<string, string>(name, sb.ToString()));
                if (i < r.Length && r[i] == ',') i++;
            }
            return keys;
        }

        public override string ToString() { return path; }
    }

    public class ManagementScope
    {
        public ManagementScope() : this(@"root\cimv2") { }
        public ManagementScope(string path) : this(path, new ConnectionOptions()) { }
        public ManagementScope(string path, ConnectionOptions options) { Path = new ManagementPath(path); Options = options; }
        public ManagementScope(ManagementPath path) : this(path == null ? null : path.Path) { }

        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Connect only sets the flag: no server is reached and the namespace is not checked, while
        /// System.Management fails here for an unknown namespace.
        /// </summary>
        public void Connect() { IsConnected = true; }

        internal string Ns { get { return WmiStore.NormNs(Path == null ? null : Path.Path); } }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; set; }
        public bool IsArray { get { return Value is Array; } }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        readonly ManagementBaseObject owner;
        internal PropertyDataCollection(ManagementBaseObject owner) { this.owner = owner; }
        public int Count { get { return owner.Props.Count; } }
        public PropertyData this[string name]
        {
            get
            {
                var p = owner.Props.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (p == null) throw new ManagementException("Not found", ManagementStatus.NotFound);
                return p;
            }
        }
        public IEnumerator<PropertyData> GetEnumerator() { return owner.Props.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal List<PropertyData> props;
        internal string ns = @"root\cimv2", cls;

        internal ManagementBaseObject() { }
        internal ManagementBaseObject(string cls, IEnumerable<KeyValuePair<string, object>> values)
        {
            this.cls = cls;
            props = values.Select(v => new PropertyData(v.Key, v.Value)).ToList();
        }

        internal virtual List<PropertyData> Props { get { return props; } }

        // Uma propriedade que a instância não tem lê-se como null.
        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { SetPropertyValue(propertyName, value); }
        }

        /// <summary>
        /// System.Management throws ManagementException (NotFound) for a property the class lacks,
        /// but here any unknown name reads as null, and __CLASS is the only system property
        /// answered.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            if (string.Equals(propertyName, "__CLASS", StringComparison.OrdinalIgnoreCase)) return cls;
            var p = Props.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Value;
        }

        public void SetPropertyValue(string propertyName, object propertyValue)
        {
            var p = Props.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            // An unknown name is added as a new property here, while System.Management raises a
            // NotFound error.
            if (p != null) p.Value = propertyValue;
            else Props.Add(new PropertyData(propertyName, propertyValue));
        }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection(this); } }

        public ManagementPath ClassPath { get { return new ManagementPath(@"\\.\" + ns + ":" + cls); } }

        public virtual void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal XElement element;   // a instância de wmi.xml por trás deste objeto
        ManagementPath path;

        public ManagementObject() { Scope = new ManagementScope(); }
        public ManagementObject(string path) : this(null, new ManagementPath(path), null) { }
        public ManagementObject(ManagementPath path) : this(null, path, null) { }
        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
            : this(new ManagementScope(scopeString), new ManagementPath(pathString), options) { }
        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            path = path ?? new ManagementPath();
            if (scope == null) scope = new ManagementScope(path.NamespacePath.Length > 0 ? path.NamespacePath : null);
            Scope = scope;
            Options = options;
            this.path = path;
            ns = scope.Ns;
            cls = path.ClassName;
        }

        internal ManagementObject(string ns, XElement element, List<string> select)
        {
            this.ns = ns;
            this.element = element;
            cls = (string)element.Attribute("class");
            Scope = new ManagementScope(ns);
            var all = WmiStore.Props(element);
            if (select == null) props = all.Select(v => new PropertyData(v.Key, v.Value)).ToList();
            else props = select.Select(s => new PropertyData(
                all.Where(v => string.Equals(v.Key, s, StringComparison.OrdinalIgnoreCase)).Select(v => v.Key).FirstOrDefault() ?? s,
                all.Where(v => string.Equals(v.Key, s, StringComparison.OrdinalIgnoreCase)).Select(v => v.Value).FirstOrDefault())).ToList();
        }

        public ManagementScope Scope { get; set; }
        public ObjectGetOptions Options { get; set; }

        public virtual ManagementPath Path
        {
            get { return path ?? new ManagementPath(@"\\.\" + ns + ":" + cls); }
            set { path = value; element = null; props = null; cls = value == null ? null : value.ClassName; }
        }

        internal override List<PropertyData> Props
        {
            get { if (props == null) Get(); return props ?? (props = new List<PropertyData>()); }
        }

        // Liga o objeto à instância que o caminho indica (chaves comparadas sem distinção de maiúsculas).
        public void Get()
        {
            if (path == null || element != null) return;
            var store = WmiStore.Load();
            // A class path gets an empty property list here, while System.Management fills it with
            // the properties the class declares.
            if (path.IsClass) { store.Instances(ns, cls); props = props ?? new List<PropertyData>(); return; }
            var keys = path.Keys();
            var found = store.Instances(ns, cls).FirstOrDefault(e => keys.All(k =>
                e.Elements("p").Any(p => string.Equals((string)p.Attribute("name"), k.Key, StringComparison.OrdinalIgnoreCase)
                                         && string.Equals(p.Value, k.Value, StringComparison.OrdinalIgnoreCase))));
            if (found == null) throw new ManagementException("Not found", ManagementStatus.NotFound);
            element = found;
            props = WmiStore.Props(found).Select(v => new PropertyData(v.Key, v.Value)).ToList();
        }

        // Remove a instância de wmi.xml e grava o arquivo.
        public void Delete()
        {
            Get();
            var store = WmiStore.Load();
            var e = store.Find(element);
            if (e == null) throw new ManagementException("Not found", ManagementStatus.NotFound);
            e.Remove();
            store.Save();
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // Only Win32_Process.Create gets its parameter list, and any other method gets an
            // empty one; System.Management reads the parameters from the class definition and
            // throws for an unknown method.
            if (string.Equals(cls, "Win32_Process", StringComparison.OrdinalIgnoreCase) && string.Equals(methodName, "Create", StringComparison.OrdinalIgnoreCase))
                return new ManagementBaseObject("__PARAMETERS", new[] { "CommandLine", "CurrentDirectory", "ProcessStartupInformation" }
                    .Select(n => new KeyValuePair<string, object>(n, null)));
            return new ManagementBaseObject("__PARAMETERS", new KeyValuePair<string, object>[0]);
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            ManagementBaseObject inParams = null;
            if (args != null && args.Length > 0)
            {
                inParams = GetMethodParameters(methodName);
                for (int i = 0; i < args.Length && i < inParams.props.Count; i++) inParams.props[i].Value = args[i];
            }
            var outParams = InvokeMethod(methodName, inParams, null);
            // Only args[3] is written back, and only with ProcessId; System.Management copies
            // every output parameter into args by position.
            if (args != null && args.Length > 3 && outParams["ProcessId"] != null) args[3] = outParams["ProcessId"];
            return outParams["ReturnValue"];
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            if (string.Equals(cls, "Win32_Process", StringComparison.OrdinalIgnoreCase) && string.Equals(methodName, "Create", StringComparison.OrdinalIgnoreCase))
                return CreateProcess(inParameters);

            XElement method = null;
            if (path == null || path.IsInstance || element != null)
            {
                Get();
                if (element == null) throw new ManagementException("Not found", ManagementStatus.NotFound);
                method = element.Elements("method").FirstOrDefault(m => string.Equals((string)m.Attribute("name"), methodName, StringComparison.OrdinalIgnoreCase));
            }
            else
                WmiStore.Load().Instances(ns, cls);   // classe inexistente → "Invalid class"
            // A method found neither on the instance nor on the class still returns ReturnValue 0,
            // while WMI reports an invalid method.
            if (method == null) method = WmiStore.Load().ClassMethod(ns, cls, methodName);
            var outValues = method == null ? new List<KeyValuePair<string, object>>() : WmiStore.Props(method);
            if (!outValues.Any(v => v.Key == "ReturnValue")) outValues.Add(new KeyValuePair<string, object>("ReturnValue", 0u));
            var outParams = new ManagementBaseObject("__PARAMETERS", outValues);

            // O método Delete de uma instância (Win32_Share.Delete…) remove-a quando devolve 0.
            if (element != null && string.Equals(methodName, "Delete", StringComparison.OrdinalIgnoreCase)
                && Convert.ToInt64(outParams["ReturnValue"], CultureInfo.InvariantCulture) == 0)
                Delete();
            return outParams;
        }

        // Win32_Process.Create: inicia a linha de comando; ReturnValue 0 e ProcessId, ou 9 (caminho não encontrado).
        static ManagementBaseObject CreateProcess(ManagementBaseObject inParams)
        {
            // ProcessStartupInformation is ignored, and the process always starts on this machine
            // under the current user, even when the scope names another server.
            var cmd = (inParams == null ? null : inParams["CommandLine"] as string) ?? "";
            var dir = inParams == null ? null : inParams["CurrentDirectory"] as string;
            cmd = cmd.Trim();
            string file, args = "";
            if (cmd.StartsWith("\""))
            {
                int end = cmd.IndexOf('"', 1);
                file = end < 0 ? cmd.Substring(1) : cmd.Substring(1, end - 1);
                if (end >= 0) args = cmd.Substring(end + 1).Trim();
            }
            else
            {
                int sp = cmd.IndexOf(' ');
                file = sp < 0 ? cmd : cmd.Substring(0, sp);
                if (sp >= 0) args = cmd.Substring(sp + 1).Trim();
            }
            uint ret = 0, pid = 0;
            try
            {
                // O processo não partilha a consola de quem chama (como no WMI): a sua saída é descartada.
                var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                if (!string.IsNullOrEmpty(dir)) psi.WorkingDirectory = dir;
                var p = Process.Start(psi);
                p.OutputDataReceived += delegate { };
                p.ErrorDataReceived += delegate { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                pid = (uint)p.Id;
            }
            catch (Exception e) when (e is ComponentModel.Win32Exception || e is InvalidOperationException || e is IO.IOException)
            {
                ret = 9;
            }
            return new ManagementBaseObject("__PARAMETERS", new[] {
                new KeyValuePair<string, object>("ProcessId", ret == 0 ? (object)pid : null),
                new KeyValuePair<string, object>("ReturnValue", ret) });
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass() { }
        public ManagementClass(string path) : base(path) { }
        public ManagementClass(ManagementPath path) : base(path) { }
        public ManagementClass(string path, ObjectGetOptions options) : base(null, new ManagementPath(path), options) { }
        public ManagementClass(ManagementPath path, ObjectGetOptions options) : base(null, path, options) { }
        public ManagementClass(string scope, string path, ObjectGetOptions options) : base(scope, path, options) { }
        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path, options) { }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Scope.Ns, Wql.Parse("SELECT * FROM " + cls));
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher() : this(new ManagementScope(), new ObjectQuery()) { }
        public ManagementObjectSearcher(string queryString) : this(new ManagementScope(), new ObjectQuery(queryString)) { }
        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope(), query) { }
        public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString)) { }
        public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options) : this(new ManagementScope(scope), new ObjectQuery(queryString), options) { }
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope, query, new EnumerationOptions()) { }
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            Scope = scope ?? new ManagementScope();
            Query = query ?? new ObjectQuery();
            Options = options;
        }

        public ManagementScope Scope { get; set; }
        public ObjectQuery Query { get; set; }
        public EnumerationOptions Options { get; set; }

        // Como no WMI, erros (classe inválida…) aparecem ao enumerar a coleção.
        public ManagementObjectCollection Get()
        {
            // EnumerationOptions are ignored: the items are loaded on first use and kept, so the
            // collection can be enumerated again even when Rewindable is false, which
            // System.Management does not allow.
            return new ManagementObjectCollection(Scope.Ns, null) { query = Query.QueryString };
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
    {
        readonly string ns;
        Wql wql;
        internal string query;
        List<ManagementBaseObject> items;

        internal ManagementObjectCollection(string ns, Wql wql) { this.ns = ns; this.wql = wql; }

        // Lê wmi.xml agora (cada consulta vê o arquivo atual) e filtra pelo WHERE.
        List<ManagementBaseObject> Items
        {
            get
            {
                if (items != null) return items;
                if (wql == null) wql = Wql.Parse(query);
                var store = WmiStore.Load();
                items = new List<ManagementBaseObject>();
                foreach (var e in store.Instances(ns, wql.Class))
                {
                    var all = WmiStore.Props(e);
                    Func<string, object> prop = n => all.Where(v => string.Equals(v.Key, n, StringComparison.OrdinalIgnoreCase)).Select(v => v.Value).FirstOrDefault();
                    if (wql.Match(prop)) items.Add(new ManagementObject(ns, e, wql.Select));
                }
                return items;
            }
        }

        public int Count { get { return Items.Count; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        public void CopyTo(ManagementBaseObject[] objectCollection, int index) { Items.CopyTo(objectCollection, index); }
        public ManagementObjectEnumerator GetEnumerator() { return new ManagementObjectEnumerator(Items); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            readonly List<ManagementBaseObject> list;
            int i = -1;
            internal ManagementObjectEnumerator(List<ManagementBaseObject> list) { this.list = list; }
            public ManagementBaseObject Current { get { return list[i]; } }
            object IEnumerator.Current { get { return Current; } }
            public bool MoveNext() { return ++i < list.Count; }
            public void Reset() { i = -1; }
            public void Dispose() { }
        }
    }
}
