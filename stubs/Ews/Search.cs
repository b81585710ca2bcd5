// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): property definitions, property sets, views,
// find results and search filters, evaluated against the local mailbox store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum MapiPropertyType { Integer, Long, Boolean, String, Binary }
    public enum DefaultExtendedPropertySet { PublicStrings, Address }
    public enum BasePropertySet { IdOnly, FirstClassProperties }
    public enum FolderTraversal { Shallow, Deep }
    public enum ItemTraversal { Shallow }
    public enum LogicalOperator { And }

    public abstract class PropertyDefinitionBase
    {
        /// <summary>Name under which the value is kept on a store entry.</summary>
        internal abstract string Key { get; }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        readonly string name;
        internal PropertyDefinition(string name) { this.name = name; }
        internal override string Key { get { return name; } }
    }

    /// <summary>A MAPI property, kept on store entries under its DASL name
    /// (http://schemas.microsoft.com/mapi/proptag/0xTTTTYYYY or .../mapi/string/{set}/name).</summary>
    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        static readonly Dictionary<DefaultExtendedPropertySet, string> sets = new Dictionary<DefaultExtendedPropertySet, string>
        {
            { DefaultExtendedPropertySet.PublicStrings, "00020329-0000-0000-C000-000000000046" }, { DefaultExtendedPropertySet.Address, "00062004-0000-0000-C000-000000000046" },
        };
        static readonly Dictionary<MapiPropertyType, int> types = new Dictionary<MapiPropertyType, int>
        {
            { MapiPropertyType.Integer, 0x3 }, { MapiPropertyType.Long, 0x14 }, { MapiPropertyType.Boolean, 0xB }, { MapiPropertyType.String, 0x1F }, { MapiPropertyType.Binary, 0x102 },
        };
        readonly string key;

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType) { Tag = tag; key = TagKey(tag, mapiType); }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            key = "http://schemas.microsoft.com/mapi/string/{" + sets[propertySet] + "}/" + name;
        }

        internal int? Tag;
        internal override string Key { get { return key; } }

        internal static string TagKey(int tag, MapiPropertyType t) { return "http://schemas.microsoft.com/mapi/proptag/0x" + ((tag << 16) | types[t]).ToString("X8"); }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass");
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount");
        public static readonly PropertyDefinition ChildFolderCount = new PropertyDefinition("ChildFolderCount");
        public static readonly PropertyDefinition Permissions = new PropertyDefinition("Permissions");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
        public static readonly PropertyDefinition ItemClass = new PropertyDefinition("ItemClass");
        public static readonly PropertyDefinition Size = new PropertyDefinition("Size");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition IsRead = new PropertyDefinition("IsRead");
        public static readonly PropertyDefinition IsReadReceiptRequested = new PropertyDefinition("IsReadReceiptRequested");
    }

    public static class ContactSchema
    {
        public static readonly PropertyDefinition GivenName = new PropertyDefinition("GivenName");
        public static readonly PropertyDefinition Surname = new PropertyDefinition("Surname");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public static class ContactGroupSchema
    {
        public static readonly PropertyDefinition DisplayName = ContactSchema.DisplayName;
    }

    /// <summary>Which properties to load. The local store always returns every property, so this only records the request.</summary>
    public class PropertySet : List<PropertyDefinitionBase>
    {
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);
        public PropertySet(BasePropertySet basePropertySet) { }
        public PropertySet(PropertySet copy) : base(copy) { }
    }

    public abstract class PagedView
    {
        protected PagedView(int pageSize) { PageSize = pageSize; }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize) { }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize) { }
        public ItemTraversal Traversal { get; set; }
    }

    public abstract class FindResults<T> : IEnumerable<T>
    {
        protected readonly List<T> list = new List<T>();
        public int TotalCount { get; private set; }
        public bool MoreAvailable { get; private set; }

        internal void Fill(List<T> all, PagedView view)
        {
            list.AddRange(all.Skip(view.Offset).Take(view.PageSize));
            TotalCount = all.Count;
            MoreAvailable = view.Offset + list.Count < all.Count;
        }

        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FindFoldersResults : FindResults<Folder> { public List<Folder> Folders { get { return list; } } }
    public class FindItemsResults<TItem> : FindResults<TItem> where TItem : Item { public List<TItem> Items { get { return list; } } }

    /// <summary>Restrictions, evaluated against the stored values. String comparison ignores case, as the server does.</summary>
    public abstract class SearchFilter
    {
        internal abstract bool Matches(ServiceObject o);

        static string Text(object v)
        {
            if (v is DateTime d) return d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            if (v is byte[] b) return BitConverter.ToString(b);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal static bool Equal(object a, object b) { return a != null && b != null && string.Equals(Text(a), Text(b), StringComparison.OrdinalIgnoreCase); }

        public class IsEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase p; readonly object v;
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) { p = propertyDefinition; v = value; }
            internal override bool Matches(ServiceObject o) { return Equal(o.Get(p), v); }
        }

        public class IsNotEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase p; readonly object v;
            public IsNotEqualTo(PropertyDefinitionBase propertyDefinition, object value) { p = propertyDefinition; v = value; }
            internal override bool Matches(ServiceObject o) { return !Equal(o.Get(p), v); }
        }

        public class Exists : SearchFilter
        {
            readonly PropertyDefinitionBase p;
            public Exists(PropertyDefinitionBase propertyDefinition) { p = propertyDefinition; }
            internal override bool Matches(ServiceObject o) { return o.Get(p) != null; }
        }

        public class Not : SearchFilter
        {
            readonly SearchFilter f;
            public Not(SearchFilter searchFilter) { f = searchFilter; }
            internal override bool Matches(ServiceObject o) { return !f.Matches(o); }
        }

        public class SearchFilterCollection : SearchFilter
        {
            readonly List<SearchFilter> filters = new List<SearchFilter>();
            public SearchFilterCollection(LogicalOperator logicalOperator) { }
            public void Add(SearchFilter searchFilter) { filters.Add(searchFilter); }
            internal override bool Matches(ServiceObject o) { return filters.All(f => f.Matches(o)); }
        }
    }

    /// <summary>A simple query string: every term must match ("AND" in any case joins terms). "name:value" tests that property
    /// (subject, body, from, to; a "System." or "System.Message." prefix is dropped; "~=" or "=" before the value is left off),
    /// received/sent/datereceived with an optional &gt;, &gt;=, &lt;, &lt;=, = and a date or a range date..date (both days included),
    /// size with &gt;, &gt;=, &lt;, &lt;=, = and a number of bytes or kb or mb; a bare word must appear in the subject or body.
    /// A value in double or single quotes may hold spaces.</summary>
    class QueryStringFilter : SearchFilter
    {
        readonly string[] terms;
        internal QueryStringFilter(string query)
        {
            terms = System.Text.RegularExpressions.Regex.Matches(query, @"(?:[^\s""']|""[^""]*""|'[^']*')+").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Value).Where(t => !t.Equals("AND", StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        static bool Compare(string op, int order) { return op == ">" ? order > 0 : op == ">=" ? order >= 0 : op == "<" ? order < 0 : op == "<=" ? order <= 0 : order == 0; }

        internal override bool Matches(ServiceObject o)
        {
            foreach (string raw in terms)
            {
                string t = raw.Trim('"'); int c = t.IndexOf(':');
                string name = c > 0 ? t.Substring(0, c).ToLowerInvariant() : "";
                name = name.StartsWith("system.message.") ? name.Substring(15) : name.StartsWith("system.") ? name.Substring(7) : name;
                string val = c > 0 ? t.Substring(c + 1).TrimStart('~').Trim('"', '\'') : t;
                if (val.StartsWith("=\"") || val.StartsWith("='")) val = val.Substring(1).Trim('"', '\'');
                string op = new string(val.TakeWhile(ch => "<>=".IndexOf(ch) >= 0).ToArray());
                if (name == "received" || name == "sent" || name == "datereceived")
                {
                    object got = o.Get(new PropertyDefinition(name == "sent" ? "DateTimeSent" : "DateTimeReceived"));
                    if (!(got is DateTime)) return false;
                    DateTime d = (DateTime)got;
                    string[] range = val.Substring(op.Length).Split(new[] { ".." }, StringSplitOptions.None);
                    DateTime v = DateTime.Parse(range[0], CultureInfo.InvariantCulture);
                    bool ok = range.Length == 2 ? d.Date >= v.Date && d.Date <= DateTime.Parse(range[1], CultureInfo.InvariantCulture).Date
                        : op == "" || op == "=" ? d.Date == v.Date : Compare(op, d.CompareTo(v));
                    if (!ok) return false;
                    continue;
                }
                if (name == "size")
                {
                    string n = val.Substring(op.Length).ToLowerInvariant();
                    long unit = n.EndsWith("kb") ? 1024 : n.EndsWith("mb") ? 1024 * 1024 : 1;
                    long limit = long.Parse(n.TrimEnd('k', 'm', 'b'), CultureInfo.InvariantCulture) * unit;
                    if (!Compare(op, Convert.ToInt64(o.Get(new PropertyDefinition("Size")), CultureInfo.InvariantCulture).CompareTo(limit))) return false;
                    continue;
                }
                string[] props = name == "" ? new[] { "Subject", "Body" } : new[] { name == "to" ? "ToRecipients" : char.ToUpperInvariant(name[0]) + name.Substring(1) };
                if (!props.Any(p => (Convert.ToString(o.Get(new PropertyDefinition(p)), CultureInfo.InvariantCulture) ?? "").IndexOf(val, StringComparison.OrdinalIgnoreCase) >= 0)) return false;
            }
            return true;
        }
    }
}
