// Stand-in for SharePoint 2007's SPQuery and the CAML query engine behind SPList.GetItems: a
// small evaluator of the CAML the code emits (<Where> with Eq, Neq, Gt, Lt, Geq, Leq, BeginsWith,
// Contains, In, IsNull, IsNotNull, And, Or; <OrderBy>), plus RowLimit paging and ViewFields.
// Text compares ignore case, as in SharePoint; numbers, dates and yes/no values compare by value.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public partial class SPQuery
    {
        public SPQuery() { Query = ""; ViewFields = ""; }

        public string Query { get; set; }

        public string ViewFields { get; set; }

        public uint RowLimit { get; set; }

        /// <summary>
        /// GetItems never reads this, so view attributes such as Scope change nothing here, unlike
        /// SharePoint.
        /// </summary>
        public string ViewAttributes { get; set; }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    internal static class Caml
    {
        /// <summary>The names of the &lt;FieldRef Name=".."/&gt; elements of a ViewFields string.</summary>
        internal static IList<string> FieldNames(string viewFields)
        {
            if (String.IsNullOrWhiteSpace(viewFields)) return null;
            return XElement.Parse("<ViewFields>" + viewFields + "</ViewFields>").Descendants("FieldRef")
                .Select(f => FarmData.Attr(f, "Name")).Where(n => n != null).ToList();
        }

        internal static List<SPListItem> Run(SPList list, IEnumerable<SPListItem> items, string query)
        {
            List<SPListItem> all = items.ToList();
            if (String.IsNullOrWhiteSpace(query)) return all;
            XElement root;
            try
            {
                root = XElement.Parse("<Query>" + query + "</Query>");
            }
            catch (System.Xml.XmlException e)
            {
                throw new SPException("Cannot complete this action. Please try again. (query: " + e.Message + ")", e);
            }
            XElement where = root.Element("Where");
            if (where != null && where.Elements().Any())
            {
                XElement condition = where.Elements().First();
                all = all.Where(i => Eval(list, i, condition)).ToList();
            }
            XElement orderBy = root.Element("OrderBy");
            if (orderBy != null)
            {
                List<XElement> keys = orderBy.Elements("FieldRef").ToList();
                foreach (XElement k in keys) Field(list, k);
                all.Sort((a, b) =>
                {
                    foreach (XElement k in keys)
                    {
                        string name = FarmData.Attr(k, "Name");
                        int c = Compare(a[name], b[name]);
                        if (String.Equals(FarmData.Attr(k, "Ascending"), "false", StringComparison.OrdinalIgnoreCase)) c = -c;
                        if (c != 0) return c;
                    }
                    return a.ID.CompareTo(b.ID);
                });
            }
            return all;
        }

        private static SPField Field(SPList list, XElement fieldRef)
        {
            string name = fieldRef == null ? null : FarmData.Attr(fieldRef, "Name");
            SPField f = list.Fields.Find(name);
            if (f == null) throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields. (" + name + ")");
            return f;
        }

        private static bool Eval(SPList list, SPListItem item, XElement op)
        {
            string name = op.Name.LocalName;
            switch (name)
            {
                case "And":
                    // And and Or take any number of conditions here, whereas SharePoint's CAML
                    // requires exactly two, so SharePoint may reject a query this accepts.
                    return op.Elements().All(c => Eval(list, item, c));
                case "Or":
                    return op.Elements().Any(c => Eval(list, item, c));
            }
            SPField field = Field(list, op.Element("FieldRef"));
            object actual = item[field.InternalName];
            bool empty = actual == null || (actual is string && ((string)actual).Length == 0);
            switch (name)
            {
                case "IsNull": return empty;
                case "IsNotNull": return !empty;
                case "In":
                    XElement values = op.Element("Values");
                    return !empty && values != null && values.Elements("Value").Any(v => Compare(actual, Convert(field, v.Value)) == 0);
            }
            XElement valueElement = op.Element("Value");
            if (valueElement == null) throw new SPException("Cannot complete this action. Please try again. (" + name + " without a Value)");
            object expected = Convert(field, valueElement.Value);
            switch (name)
            {
                case "Eq": return !empty && Compare(actual, expected) == 0;
                case "Neq": return empty || Compare(actual, expected) != 0;
                case "Gt": return !empty && Compare(actual, expected) > 0;
                case "Lt": return !empty && Compare(actual, expected) < 0;
                case "Geq": return !empty && Compare(actual, expected) >= 0;
                case "Leq": return !empty && Compare(actual, expected) <= 0;
                case "BeginsWith": return !empty && actual.ToString().StartsWith(valueElement.Value, StringComparison.OrdinalIgnoreCase);
                case "Contains": return !empty && actual.ToString().IndexOf(valueElement.Value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            throw new SPException("Cannot complete this action. Please try again. (CAML element " + name + " is not supported)");
        }

        /// <summary>A CAML value in the field's value type (text when it does not convert).</summary>
        private static object Convert(SPField field, string text)
        {
            try
            {
                if (field.Type == SPFieldType.Boolean)
                {
                    return text == "1" || String.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                }
                return field.FromText(text) ?? "";
            }
            catch (FormatException)
            {
                return text;
            }
            catch (OverflowException)
            {
                return text;
            }
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string)
            {
                return String.Compare(System.Convert.ToString(a, CultureInfo.InvariantCulture), System.Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
            if ((a is int || a is double) && (b is int || b is double))
            {
                return System.Convert.ToDouble(a).CompareTo(System.Convert.ToDouble(b));
            }
            return ((IComparable)a).CompareTo(b);
        }
    }
}
