// Stand-in for SharePoint 2007 list items: SPListItem, SPListItemCollection and
// SPListItemCollectionPosition. An item is an <Item ID=".."> element of its <List> with one
// <Field Name="internal name">value</Field> per value (text in invariant form). Changes made
// through the indexer are kept in the item object until Update(), as in SharePoint; a new item
// (Items.Add()) joins the list on its first Update().
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public partial class SPListItem
    {
        private readonly SPList list;
        private XElement xml;   // null until a new item is first saved
        internal List<SPListItem> Owner;   // the collection the item was read from
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal SPListItem(SPList list, XElement xml)
        {
            this.list = list;
            this.xml = xml;
        }

        public int ID { get { return xml == null ? 0 : Int32.Parse(FarmData.Attr(xml, "ID")); } }

        public SPList ParentList { get { return list; } }

        public SPWeb Web { get { return list.ParentWeb; } }

        public SPFieldCollection Fields { get { return list.Fields; } }

        public string Title { get { return Convert.ToString(this["Title"]); } }

        public string Name { get { return Title; } }

        private SPField Field(string name)
        {
            SPField f = list.Fields.Find(name);
            if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field " + name + " of list " + list.Title + ")");
            return f;
        }

        public object this[string fieldName]
        {
            get
            {
                SPField f = Field(fieldName);
                object value;
                if (pending.TryGetValue(f.InternalName, out value)) return value;
                if (f.InternalName == "ID") return xml == null ? (object)null : ID;
                return f.FromText(RawValue(f.InternalName));
            }
            set
            {
                SPField f = Field(fieldName);
                if (f.InternalName == "ID") throw new ArgumentException("The ID field is read only.");
                pending[f.InternalName] = value == null ? null : f.FromText(f.ToText(value));
            }
        }

        /// <summary>
        /// Every lookup by field ID throws, whereas SharePoint returns the value of the field with
        /// that ID.
        /// </summary>
        public object this[Guid fieldId]
        {
            get { throw new ArgumentException("Fields are found by name in this stand-in."); }
        }

        internal string RawValue(string internalName)
        {
            if (xml == null) return null;
            XElement v = xml.Elements("Field").FirstOrDefault(e => String.Equals(FarmData.Attr(e, "Name"), internalName, StringComparison.OrdinalIgnoreCase));
            return v == null ? null : v.Value;
        }

        public void Update()
        {
            if (xml == null)
            {
                if (list.Xml.Parent == null) throw new SPException("List does not exist.");
                xml = new XElement("Item", new XAttribute("ID", list.NextId()));
                list.Xml.Add(xml);
                pending["Created"] = DateTime.Now;
            }
            pending["Modified"] = DateTime.Now;
            foreach (KeyValuePair<string, object> change in pending)
            {
                SPField f = list.Fields.Find(change.Key);
                XElement old = xml.Elements("Field").FirstOrDefault(e => String.Equals(FarmData.Attr(e, "Name"), f.InternalName, StringComparison.OrdinalIgnoreCase));
                if (old != null) old.Remove();
                string text = f.ToText(change.Value);
                if (text != null) xml.Add(new XElement("Field", new XAttribute("Name", f.InternalName), text));
            }
            pending.Clear();
        }

        /// <summary>
        /// This sets Modified just as Update() does, unlike SharePoint's SystemUpdate, which leaves
        /// Modified and the editor unchanged and adds no version.
        /// </summary>
        public void SystemUpdate() { Update(); }

        public void Delete()
        {
            if (xml == null || xml.Parent == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            xml.Remove();
            // as in SharePoint, the item also leaves the collection it was read from
            if (Owner != null) Owner.Remove(this);
        }
    }

    /// <summary>Where the next page of a paged query starts (PagingInfo "Paged=TRUE&amp;p_Index=n").</summary>
    public partial class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string strPagingInfo)
        {
            PagingInfo = strPagingInfo;
        }

        public string PagingInfo { get; private set; }

        internal int Index
        {
            get
            {
                foreach (string part in (PagingInfo ?? "").Split('&'))
                {
                    int n;
                    if (part.StartsWith("p_Index=") && Int32.TryParse(part.Substring(8), out n)) return n;
                }
                return 0;
            }
        }
    }

    public partial class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;
        private readonly IList<string> viewFields;

        internal SPListItemCollection(SPList list, List<SPListItem> items, IList<string> viewFields, SPListItemCollectionPosition next)
        {
            this.list = list;
            this.items = items;
            foreach (SPListItem item in items) item.Owner = items;
            this.viewFields = viewFields;
            this.ListItemCollectionPosition = next;
        }

        public SPList List { get { return list; } }

        public int Count { get { return items.Count; } }

        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        public SPFieldCollection Fields { get { return list.Fields; } }

        /// <summary>A new item of the list; it joins the list when Update() is called.</summary>
        public SPListItem Add()
        {
            SPListItem item = new SPListItem(list, null);
            items.Add(item);
            return item;
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.FirstOrDefault(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        public void Delete(int iIndex)
        {
            items[iIndex].Delete();
        }

        public void DeleteItemById(int id)
        {
            SPListItem item = GetItemById(id);
            item.Delete();
        }

        /// <summary>
        /// The items as a table: one column per field of the query's ViewFields (all visible fields
        /// when it named none), typed by field; as in SharePoint, null when there are no items.
        /// </summary>
        public DataTable GetDataTable()
        {
            if (items.Count == 0) return null;
            SPFieldCollection fields = list.Fields;
            List<SPField> columns = new List<SPField>();
            if (viewFields != null && viewFields.Count > 0)
            {
                foreach (string name in viewFields)
                {
                    SPField f = fields.Find(name);
                    if (f != null && !columns.Any(c => c.InternalName == f.InternalName)) columns.Add(f);
                }
                if (!columns.Any(c => c.InternalName == "ID")) columns.Add(fields.Find("ID"));
            }
            else
            {
                columns.AddRange(fields.All.Where(f => !f.Hidden));
            }
            DataTable table = new DataTable(list.Title);
            table.Locale = System.Globalization.CultureInfo.InvariantCulture;
            foreach (SPField f in columns)
            {
                Type t = f.FieldValueType == typeof(string[]) ? typeof(string) : f.FieldValueType;
                table.Columns.Add(f.InternalName, t);
            }
            foreach (SPListItem item in items)
            {
                DataRow row = table.NewRow();
                foreach (SPField f in columns) row[f.InternalName] = item[f.InternalName] ?? DBNull.Value;
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }

        public IEnumerator GetEnumerator() { return items.ToList().GetEnumerator(); }
    }
}
