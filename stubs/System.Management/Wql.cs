// Stand-in do WMI: avaliador de WQL (SELECT * | p1, p2 FROM classe [WHERE …]) sobre as instâncias de wmi.xml.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal sealed class Wql
    {
        public string Class;
        public List<string> Select;   // null = *
        Func<Func<string, object>, bool> where;

        List<string> tok = new List<string>();
        int pos;

        public bool Match(Func<string, object> prop) { return where == null || where(prop); }

        public static Wql Parse(string text)
        {
            var q = new Wql();
            try
            {
                q.Lex(text ?? "");
                // Only SELECT queries are parsed, so ASSOCIATORS OF and REFERENCES OF queries,
                // which WMI accepts, end in an Invalid query exception in this stub.
                q.Expect("SELECT");
                if (q.Peek() == "*") { q.pos++; }
                else
                {
                    q.Select = new List<string>();
                    do q.Select.Add(q.Ident()); while (q.Accept(","));
                }
                q.Expect("FROM");
                q.Class = q.Ident();
                // A WHERE clause is the only clause read after the class name, so a WITHIN or
                // GROUP clause from a WMI event query leaves tokens behind and gives Invalid query
                // here.
                if (q.Accept("WHERE")) q.where = q.Or();
                if (q.pos != q.tok.Count) throw new FormatException();
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
            {
                throw new ManagementException("Invalid query", ManagementStatus.InvalidQuery);
            }
            return q;
        }

        // Tokens: palavras, números, literais (guardados com a aspa inicial), operadores.
        void Lex(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder("'");
                    i++;
                    while (i < s.Length && s[i] != c)
                    {
                        if (s[i] == '\\' && i + 1 < s.Length) i++;
                        sb.Append(s[i++]);
                    }
                    if (i >= s.Length) throw new FormatException();
                    i++;
                    tok.Add(sb.ToString());
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    int st = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || (s[i] == '-' && i == st))) i++;
                    tok.Add(s.Substring(st, i - st));
                    continue;
                }
                var two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two == "<>" || two == "!=" || two == "<=" || two == ">=") { tok.Add(two); i += 2; continue; }
                if ("=<>(),*".IndexOf(c) >= 0) { tok.Add(c.ToString()); i++; continue; }
                throw new FormatException();
            }
        }

        string Peek() { return pos < tok.Count ? tok[pos] : null; }
        bool Accept(string t)
        {
            if (pos < tok.Count && string.Equals(tok[pos], t, StringComparison.OrdinalIgnoreCase)) { pos++; return true; }
            return false;
        }
        void Expect(string t) { if (!Accept(t)) throw new FormatException(); }
        string Ident()
        {
            var t = Peek();
            if (t == null || !(char.IsLetter(t[0]) || t[0] == '_')) throw new FormatException();
            pos++;
            return t;
        }

        Func<Func<string, object>, bool> Or()
        {
            var l = And();
            while (Accept("OR")) { var a = l; var b = And(); l = p => a(p) || b(p); }
            return l;
        }

        Func<Func<string, object>, bool> And()
        {
            var l = Not();
            while (Accept("AND")) { var a = l; var b = Not(); l = p => a(p) && b(p); }
            return l;
        }

        Func<Func<string, object>, bool> Not()
        {
            if (Accept("NOT")) { var a = Not(); return p => !a(p); }
            if (Accept("("))
            {
                var e = Or();
                Expect(")");
                return e;
            }
            var left = Operand();
            if (Accept("IS"))
            {
                bool not = Accept("NOT");
                Expect("NULL");
                return p => (left(p) == null) != not;
            }
            var op = Peek();
            pos++;
            var right = Operand();
            // The ISA operator, which WQL accepts in WHERE clauses, falls to the default case in
            // this stub and makes the query invalid.
            switch (op == null ? "" : op.ToUpperInvariant())
            {
                case "=": return p => Compare(left(p), right(p)) == 0;
                case "<>": case "!=": return p => { var c = Compare(left(p), right(p)); return c != 0 && c != null; };
                case "<": return p => Compare(left(p), right(p)) < 0;
                case ">": return p => Compare(left(p), right(p)) > 0;
                case "<=": return p => Compare(left(p), right(p)) <= 0;
                case ">=": return p => Compare(left(p), right(p)) >= 0;
                case "LIKE": return p => Like(left(p), right(p));
                default: throw new FormatException();
            }
        }

        static readonly object Null = new object();

        // Um operando: literal, número, TRUE/FALSE/NULL ou nome de propriedade.
        Func<Func<string, object>, object> Operand()
        {
            var t = Peek();
            if (t == null) throw new FormatException();
            pos++;
            if (t[0] == '\'') { var s = t.Substring(1); return p => s; }
            if (string.Equals(t, "TRUE", StringComparison.OrdinalIgnoreCase)) return p => true;
            if (string.Equals(t, "FALSE", StringComparison.OrdinalIgnoreCase)) return p => false;
            if (string.Equals(t, "NULL", StringComparison.OrdinalIgnoreCase)) return p => Null;
            if (char.IsDigit(t[0]) || t[0] == '-' || t[0] == '.')
            {
                var d = decimal.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
                return p => d;
            }
            if (!(char.IsLetter(t[0]) || t[0] == '_')) throw new FormatException();
            return p => p(t);
        }

        static bool IsNumber(object o) { return o is IConvertible && !(o is string) && !(o is bool) && !(o is char); }

        // Comparação como o WMI: o literal toma o tipo da propriedade; texto sem distinção de maiúsculas. null = incomparável.
        static int? Compare(object a, object b)
        {
            if (a == Null) return b == null ? 0 : (int?)null;
            if (b == Null) return a == null ? 0 : (int?)null;
            if (a == null || b == null || a is Array || b is Array) return null;
            try
            {
                if (a is bool || b is bool)
                    return ToBool(a).CompareTo(ToBool(b));
                if (IsNumber(a) || IsNumber(b))
                    return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            }
            catch (FormatException) { return null; }
            catch (OverflowException) { return null; }
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        static bool ToBool(object o)
        {
            if (o is bool) return (bool)o;
            if (o is string) return bool.Parse((string)o);
            return Convert.ToDecimal(o, CultureInfo.InvariantCulture) != 0;
        }

        // LIKE: % qualquer sequência, _ um caractere, [abc] / [a-z] / [^a] um conjunto.
        static bool Like(object a, object b)
        {
            if (a == null || b == null || a == Null || b == Null || a is Array) return false;
            var pat = Convert.ToString(b, CultureInfo.InvariantCulture);
            var rx = new StringBuilder("^");
            for (int i = 0; i < pat.Length; i++)
            {
                char c = pat[i];
                if (c == '%') rx.Append(".*");
                else if (c == '_') rx.Append('.');
                else if (c == '[')
                {
                    int end = pat.IndexOf(']', i + 1);
                    if (end < 0) { rx.Append(@"\["); continue; }
                    rx.Append('[').Append(pat.Substring(i + 1, end - i - 1).Replace("\\", "\\\\")).Append(']');
                    i = end;
                }
                else rx.Append(Regex.Escape(c.ToString()));
            }
            rx.Append('$');
            return Regex.IsMatch(Convert.ToString(a, CultureInfo.InvariantCulture), rx.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
