// Stand-in for SharePoint 2007 list fields (SPField, SPFieldCollection, SPFieldType). A list's
// fields are the <Field Name=".." Type=".." [DisplayName=".."] [Hidden="true"]/> elements directly
// inside its <List> element in the farm data file, after a few built-in ones (ID, Title, Created,
// Modified, Author) that every list has.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public enum SPFieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7,
        Boolean = 8, Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14,
        MultiChoice = 15, GridChoice = 16, Calculated = 17, File = 18, Attachments = 19, User = 20,
        Recurrence = 21, CrossProjectLink = 22, ModStat = 23, Error = 24, ContentTypeId = 25,
        PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28, AllDayEvent = 29, WorkflowEventType = 30
    }

    public partial class SPField
    {
        /// <summary>
        /// Only these five built-in fields exist in this stub, unlike SharePoint, where every list
        /// also has many others, such as Editor and Attachments.
        /// </summary>
        internal static readonly string[] BuiltIn = { "ID", "Title", "Created", "Modified", "Author" };

        private readonly SPList list;
        internal readonly XElement Xml;   // null for a built-in field

        internal SPField(SPList list, XElement xml, string builtInName)
        {
            this.list = list;
            this.Xml = xml;
            if (xml == null)
            {
                InternalName = builtInName;
                switch (builtInName)
                {
                    case "ID": type = SPFieldType.Counter; title = "ID"; break;
                    case "Created": type = SPFieldType.DateTime; title = "Created"; break;
                    case "Modified": type = SPFieldType.DateTime; title = "Modified"; break;
                    case "Author": type = SPFieldType.User; title = "Created By"; break;
                    default: type = SPFieldType.Text; title = "Title"; break;
                }
            }
            else
            {
                InternalName = FarmData.Attr(xml, "Name");
                SPFieldType t;
                type = Enum.TryParse(FarmData.Attr(xml, "Type") ?? "Text", true, out t) ? t : SPFieldType.Text;
                title = FarmData.Attr(xml, "DisplayName") ?? InternalName;
            }
        }

        private SPFieldType type;
        private string title;

        public string InternalName { get; private set; }
        public string StaticName { get { return InternalName; } }

        public string Title
        {
            get { return title; }
            // The new display name is written into the list's element at once, whereas SharePoint
            // keeps it only after Update is called.
            set { title = value; if (Xml != null) Xml.SetAttributeValue("DisplayName", value); }
        }

        public SPFieldType Type { get { return type; } }
        public string TypeAsString { get { return type.ToString(); } }

        public bool Hidden
        {
            get { return Xml != null && String.Equals(FarmData.Attr(Xml, "Hidden"), "true", StringComparison.OrdinalIgnoreCase); }
            set { if (Xml != null) Xml.SetAttributeValue("Hidden", value ? "true" : null); }
        }

        public bool CanBeDeleted { get { return Xml != null; } }
        public bool ReadOnlyField { get { return Xml == null && InternalName != "Title"; } }
        public bool Required { get; set; }

        public SPList ParentList { get { return list; } }

        /// <summary>The .NET type of the field's values.</summary>
        public Type FieldValueType
        {
            get
            {
                switch (type)
                {
                    case SPFieldType.Integer:
                    case SPFieldType.Counter: return typeof(int);
                    case SPFieldType.Number:
                    case SPFieldType.Currency: return typeof(double);
                    case SPFieldType.Boolean: return typeof(bool);
                    case SPFieldType.DateTime: return typeof(DateTime);
                    case SPFieldType.MultiChoice: return typeof(string[]);
                    default: return typeof(string);
                }
            }
        }

        /// <summary>
        /// This does nothing in this stub, because Title and Hidden write straight to the element
        /// and Required is never stored; SharePoint saves the field's pending changes here.
        /// </summary>
        public virtual void Update() { }

        public void Delete()
        {
            if (Xml == null) throw new SPException("This field cannot be deleted.");
            Xml.Remove();
        }

        /// <summary>A stored text value turned into the field's value type (null for no value).</summary>
        internal object FromText(string text)
        {
            if (String.IsNullOrEmpty(text)) return null;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (type)
            {
                case SPFieldType.Integer:
                case SPFieldType.Counter: return Convert.ToInt32(Convert.ToDouble(text, inv));
                case SPFieldType.Number:
                case SPFieldType.Currency: return Convert.ToDouble(text, inv);
                case SPFieldType.Boolean: return text == "1" || String.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                case SPFieldType.DateTime: return DateTime.Parse(text, inv);
                default: return text;
            }
        }

        /// <summary>A value turned into the text stored in the data file (null for no value).</summary>
        internal string ToText(object value)
        {
            if (value == null) return null;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (value is bool) return type == SPFieldType.Boolean ? ((bool)value ? "1" : "0") : value.ToString();
            if (value is DateTime) return ((DateTime)value).ToString("s", inv);
            if (type == SPFieldType.Boolean)
            {
                string s = Convert.ToString(value, inv);
                return (s == "1" || String.Equals(s, "true", StringComparison.OrdinalIgnoreCase)) ? "1" : "0";
            }
            return Convert.ToString(value, inv);
        }
    }

    public partial class SPFieldCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        public SPList List { get { return list; } }

        internal IEnumerable<SPField> All
        {
            get
            {
                foreach (string name in SPField.BuiltIn) yield return new SPField(list, null, name);
                foreach (XElement f in list.Xml.Elements("Field")) yield return new SPField(list, f, null);
            }
        }

        public int Count { get { return All.Count(); } }

        /// <summary>The field with this internal name, or else with this display name; null when none.</summary>
        internal SPField Find(string name)
        {
            if (name == null) return null;
            SPField[] all = All.ToArray();
            return all.FirstOrDefault(f => String.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(f => String.Equals(f.Title, name, StringComparison.OrdinalIgnoreCase));
        }

        public SPField this[string displayName]
        {
            get
            {
                SPField f = Find(displayName);
                if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field " + displayName + ")");
                return f;
            }
        }

        public SPField this[int index] { get { return All.ElementAt(index); } }

        public SPField GetField(string strName) { return this[strName]; }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField f = All.FirstOrDefault(x => String.Equals(x.InternalName, strName, StringComparison.OrdinalIgnoreCase));
            if (f == null) throw new ArgumentException("Value does not fall within the expected range. (field " + strName + ")");
            return f;
        }

        public bool ContainsField(string fieldName) { return Find(fieldName) != null; }

        /// <summary>Adds a field and returns its internal name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            if (ContainsField(strDisplayName)) throw new SPException("A field with the name " + strDisplayName + " already exists.");
            // Only spaces are encoded here, unlike SharePoint, which also encodes other characters
            // not allowed in an internal name (a "-" becomes _x002d_) and cuts long internal names
            // to 32 characters.
            string internalName = strDisplayName.Replace(" ", "_x0020_");
            XElement f = new XElement("Field", new XAttribute("Name", internalName), new XAttribute("Type", type.ToString()));
            if (internalName != strDisplayName) f.SetAttributeValue("DisplayName", strDisplayName);
            XElement last = list.Xml.Elements("Field").LastOrDefault();
            if (last != null) last.AddAfterSelf(f); else list.Xml.AddFirst(f);
            return internalName;
        }

        public void Delete(string strFieldName) { this[strFieldName].Delete(); }

        public IEnumerator GetEnumerator() { return All.ToList().GetEnumerator(); }
    }
}
