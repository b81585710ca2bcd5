// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): property definitions, property sets, views,
// find results and search filters, evaluated against the local mailbox store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LocalStore;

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

    /// <summary>A query string, evaluated as the server's search does (LocalStore.StoreQuery).</summary>
    class QueryStringFilter : SearchFilter
    {
        readonly Func<StoreItem, bool> query;
        internal QueryStringFilter(string query) { this.query = StoreQuery.Parse(query); }
        internal override bool Matches(ServiceObject o) { return query((StoreItem)o.e); }
    }
}
