// Stand-in: the Exchange server's search query language, evaluated against the items of the local store; shared by the EWS
// stand-in (FindItems with a query string) and the local Exchange's eDiscovery search (stubs/LocalExchange).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LocalStore
{
    /// <summary>
    /// A keyword query: terms joined by AND (in any case, or by a space alone), OR and NOT, grouped in parentheses; AND binds
    /// closer than OR, NOT applies to the term or group after it. A term "name:value" tests that property (a "System." or
    /// "System.Message." prefix is dropped; "~=" or "=" before the value is left off): kind: the item class, to: the recipients,
    /// received/sent/datereceived with an optional &gt;, &gt;=, &lt;, &lt;=, = and a date or a range date..date (both days included),
    /// size with &gt;, &gt;=, &lt;, &lt;=, = and a number of bytes or kb or mb, any other name the stored value holding the value (a * or % in it stands for any text);
    /// a bare word must appear in the subject or body. Text is compared ignoring case; a value in double or single quotes may hold spaces.
    /// </summary>
    public static class StoreQuery
    {
        /// <summary>Item classes of the kind: values.</summary>
        static readonly Dictionary<string, string[]> Kinds = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "email", new[] { "IPM.Note" } }, { "meetings", new[] { "IPM.Appointment", "IPM.Schedule" } }, { "contacts", new[] { "IPM.Contact" } },
            { "tasks", new[] { "IPM.Task" } }, { "notes", new[] { "IPM.StickyNote" } }
        };

        public static Func<StoreItem, bool> Parse(string query)
        {
            return Any(new Queue<string>(Regex.Matches(query, @"[()]|(?:[^\s()""']|""[^""]*""|'[^']*')+").Cast<Match>().Select(m => m.Value)));
        }

        static bool Take(Queue<string> tokens, string word)
        {
            bool hit = tokens.Count > 0 && string.Equals(tokens.Peek(), word, word == "AND" ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            if (hit) tokens.Dequeue();
            return hit;
        }

        /// <summary>Alternatives joined by OR.</summary>
        static Func<StoreItem, bool> Any(Queue<string> tokens)
        {
            Func<StoreItem, bool> f = All(tokens);
            while (Take(tokens, "OR")) { var a = f; var b = All(tokens); f = i => a(i) || b(i); }
            return f;
        }

        /// <summary>Terms that must all match, up to an OR, a closing parenthesis or the end.</summary>
        static Func<StoreItem, bool> All(Queue<string> tokens)
        {
            Func<StoreItem, bool> f = i => true;
            while (tokens.Count > 0 && tokens.Peek() != ")" && tokens.Peek() != "OR")
            {
                Take(tokens, "AND");
                var a = f; var b = One(tokens); f = i => a(i) && b(i);
            }
            return f;
        }

        /// <summary>A term, a group in parentheses, or NOT before either.</summary>
        static Func<StoreItem, bool> One(Queue<string> tokens)
        {
            if (tokens.Count == 0) return i => true;
            if (Take(tokens, "NOT")) { var a = One(tokens); return i => !a(i); }
            if (!Take(tokens, "(")) return Term(tokens.Dequeue());
            var g = Any(tokens);
            Take(tokens, ")");
            return g;
        }

        static bool Compare(string op, int order) { return op == ">" ? order > 0 : op == ">=" ? order >= 0 : op == "<" ? order < 0 : op == "<=" ? order <= 0 : order == 0; }

        static Func<StoreItem, bool> Term(string raw)
        {
            string t = raw.Trim('"'); int c = t.IndexOf(':');
            string name = c > 0 ? t.Substring(0, c).ToLowerInvariant() : "";
            name = name.StartsWith("system.message.") ? name.Substring(15) : name.StartsWith("system.") ? name.Substring(7) : name;
            string val = c > 0 ? t.Substring(c + 1).TrimStart('~').Trim('"', '\'') : t;
            if (val.StartsWith("=\"") || val.StartsWith("='")) val = val.Substring(1).Trim('"', '\'');
            string op = new string(val.TakeWhile(ch => "<>=".IndexOf(ch) >= 0).ToArray());
            if (name == "received" || name == "sent" || name == "datereceived")
            {
                string[] range = val.Substring(op.Length).Split(new[] { ".." }, StringSplitOptions.None);
                DateTime v = DateTime.Parse(range[0], CultureInfo.InvariantCulture);
                return i =>
                {
                    object got = i.Get(name == "sent" ? "DateTimeSent" : "DateTimeReceived");
                    if (!(got is DateTime)) return false;
                    DateTime d = (DateTime)got;
                    return range.Length == 2 ? d.Date >= v.Date && d.Date <= DateTime.Parse(range[1], CultureInfo.InvariantCulture).Date
                        : op == "" || op == "=" ? d.Date == v.Date : Compare(op, d.CompareTo(v));
                };
            }
            if (name == "size")
            {
                string n = val.Substring(op.Length).ToLowerInvariant();
                long limit = long.Parse(n.TrimEnd('k', 'm', 'b'), CultureInfo.InvariantCulture) * (n.EndsWith("kb") ? 1024 : n.EndsWith("mb") ? 1024 * 1024 : 1);
                return i => Compare(op, ((long)i.SizeOf()).CompareTo(limit));
            }
            string[] classes;
            if (name == "kind" && Kinds.TryGetValue(val, out classes))
                return i => classes.Any(k => (i.Class ?? "").StartsWith(k, StringComparison.OrdinalIgnoreCase));
            Func<StoreItem, string, string> value = (i, p) => p == "to" ? string.Join(";", i.Recipients.Select(r => r.GetString("EmailAddress"))) : i.GetString(p);
            string[] props = name == "" ? new[] { "Subject", "Body" } : new[] { name };
            var like = new Regex(Regex.Escape(val).Replace(@"\*", ".*").Replace("%", ".*"), RegexOptions.IgnoreCase);
            return i => props.Any(p => like.IsMatch(value(i, p) ?? ""));
        }
    }
}
