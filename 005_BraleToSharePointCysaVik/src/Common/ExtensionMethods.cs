/*
 * Small extension helpers used across the project. They render a web control to a string, add
 * table attributes to an HtmlTextWriter, and pull one column out of a list item collection. They
 * also join strings, run a culture-aware substring test, and parse strings into DateTime or enum
 * values, falling back to a default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.IO;
using BraleTo.SharePoint.CysaVik.Expressions;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Renders the control into a StringBuilder through a StringWriter-backed HtmlTextWriter;
        /// the writers are disposed, which flushes them, before the text is read.
        /// </summary>
        public static string RenderControl(this Control control)
        {
            StringBuilder sb = new StringBuilder();

            using (StringWriter stringWriter = new StringWriter(sb))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    control.RenderControl(htmlWriter);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The attributes are queued on the writer and apply to the next tag it begins, so call
        /// this just before RenderBeginTag for the table.
        /// </summary>
        public static void AddTableAtributes(this HtmlTextWriter textWriter, string cellPadding, string cellSpacing)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, cellPadding);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, cellSpacing);
        }

        public static void AddTableAtributes(this HtmlTextWriter textWriter, string cellPadding, string cellSpacing, string border)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, cellPadding);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, cellSpacing);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Border, border);
        }

        public static void AddTableAtributes(this HtmlTextWriter textWriter, string cellPadding, string cellSpacing, string border, string width)
        {
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellpadding, cellPadding);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Cellspacing, cellSpacing);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Border, border);
            textWriter.AddAttribute(HtmlTextWriterAttribute.Width, width);
        }

        /// <summary>
        /// Convert.ToString turns a null cell into an empty string, so the list has exactly one
        /// entry per item.
        /// </summary>
        public static List<string> ToList(this SPListItemCollection items, string colName)
        {
            List<string> values = new List<string>();
            foreach (SPListItem item in items)
            {
                values.Add(Convert.ToString(item[colName]));
            }
            return values;
        }

        public static string Concatenate(this IEnumerable<string> values)
        {
            return Concatenate(values, string.Empty);
        }

        public static string Concatenate(this IEnumerable<string> values, string separator)
        {
            return Concatenate(values, separator, string.Empty, string.Empty);
        }

        /// <summary>
        /// A null sequence returns null, while an empty one returns just prefix + suffix. The
        /// separator is written only once the buffer has grown past the prefix. So ["a","b"] with
        /// ",", "[", "]" gives "[a,b]", but ["", "b"] gives "[b]" with no separator.
        /// </summary>
        public static string Concatenate(this IEnumerable<string> values, string separator, string prefix, string suffix)
        {
            if (values == null)
            {
                return null;
            }

            var buffer = new StringBuilder();
            buffer.Append(prefix);
            foreach (string value in values)
            {
                if (buffer.Length > prefix.Length)
                {
                    buffer.Append(separator);
                }
                buffer.Append(value);
            }
            buffer.Append(suffix);
            return buffer.ToString();
        }

        public static bool Contains(this String self, String value, StringComparison comparison)
        {
            // An empty value is found at index 0, so it always returns true.
            return self.IndexOf(value, comparison) >= 0;
        }

        public static DateTime ToDateTime(this string self)
        {
            DateTime converted;

            // Parsing follows the current culture; text that cannot be parsed yields
            // DateTime.MinValue rather than an exception.
            if (!DateTime.TryParse(self, out converted))
            {
                return new DateTime();
            }

            return converted;
        }

        public static DataType ToDataType(this string self)
		{
			try
            {
                // Matching ignores case, and Enum.Parse also accepts numeric strings. Any parse
                // failure, including null, maps to DataType.None.
                return (DataType)Enum.Parse(typeof(DataType), self, true);
            }
            catch
            {
                return DataType.None;
            }
		}

        public static SPFieldType ToSPFieldType(this string propertyType)
        {
            try
            {
                // Same fallback pattern, returning SPFieldType.Invalid for null or unknown names.
                return (SPFieldType)Enum.Parse(typeof(SPFieldType), propertyType, true);
            }
            catch
            {
                return SPFieldType.Invalid;
            }
        }
    }
}
