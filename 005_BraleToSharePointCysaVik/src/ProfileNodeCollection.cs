/*
 * Serializes a list of top-level profile nodes, each with its whole subordinate tree, to XML or
 * CSV, and finds top-level nodes by account name with a case-insensitive linear scan. Both
 * serializers walk each tree depth-first and write a parent before its subordinates, so the output
 * is flat. ToXmlString writes one user element per node under a single root, and BuildChildrenXml
 * recurses through subordinates. ToCsv writes a header from the view's selected fields, then
 * BuildChildrenCsv writes one row per node with the same column filter, and AppendValue quotes
 * each value.
 */
using System.Xml;
using System.IO;
using BraleTo.SharePoint.CysaVik.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Profile node collection in OrgChart.
    /// </summary>
    [Serializable]
    public class ProfileNodeCollection : List<ProfileNode>
    {
        private string strFieldHeaderText = string.Empty;
        private const string XML_ROOT_ELEMENT = "users";
        private const string XML_USER_ELEMET = "user";

        /// <summary>
        /// Looks up by account name, ignoring case. Only top-level entries are searched, not
        /// subordinates. The getter throws IndexOutOfRangeException when nothing matches. The
        /// setter replaces the first match in place and throws when there is none, so it cannot add
        /// a node.
        /// </summary>
        public ProfileNode this[string accountName]
        {
            get
            {
                ProfileNode profileNode = this.GetProfileNode(accountName);
                if (profileNode == null)
                {
                    throw new IndexOutOfRangeException();
                }
                return profileNode;
            }
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    ProfileNode node = this[i];
                    if (node.AccountName.Equals(accountName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this[i] = value;
                        return;
                    }
                }
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the first top-level node whose AccountName matches under the invariant culture,
        /// ignoring case, or null if none matches. Subordinate trees are not searched.
        /// </summary>
        internal ProfileNode GetProfileNode(string accountName)
        {
            foreach (ProfileNode node in this)
            {
                if (node.AccountName.Equals(accountName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// convert the profile node collection to an xml string.
        /// </summary>
        /// <returns></returns>
        internal string ToXmlString()
        {
            string xmlString;
            using (StringWriter stringWriter = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    // The declaration is written as a literal processing instruction before the
                    // root element is opened.
                    xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                    xmlWriter.WriteStartElement(XML_ROOT_ELEMENT);
                    // The root element stays open while every top-level node and its subtree is
                    // appended inside it.
                    foreach (ProfileNode node in this)
                    {
                        BuildChildrenXml(xmlWriter, node);
                    }
                    // Close ends the still-open root element and flushes the writer, so it must
                    // run before the buffer is read on the next lines.
                    xmlWriter.Close();
                }
                xmlString = stringWriter.ToString();
            }
            return xmlString;
        }

        
        /// <summary>
        /// convert the profile node collection to a csv string using the specified view's definition.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        internal string ToCsv(ChartView view, Int32 DiagDepth)
        {
            StringBuilder textWriter = new StringBuilder();
            // Every header starts with these two columns, whatever the view selects, matching the
            // first two values of each row.
            textWriter.Append("AccountName").Append(",").Append(Constants.PropertyNameManager);
            bool isAppended = false;
            // first append all other selected fields.
            foreach (Field field in view.SelectFields)
            {
                // The manager and account columns are already in the header, so they are skipped
                // here. This filter must stay identical to the one in BuildChildrenCsv, or header
                // and row columns drift apart.
                if (!(field.Name.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase)) &&
                   !(field.Name.Equals(Constants.PropertyNameManager, StringComparison.OrdinalIgnoreCase)) &&
                   !(field.Name.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                   )
                {
                    // The first extra field needs a comma to separate it from the manager column,
                    // and each field adds its own trailing comma. For example, with Title and
                    // Department the header builds "AccountName,M,Title,Department," where M is
                    // the manager constant, and the final comma is then removed.
                    if (!isAppended)
                    {
                        textWriter.Append(",");
                    }
                    textWriter.Append(field.Name).Append(",");
                    isAppended = true;
                }
            }
            // remove the last ',' and append a new line.
            if (isAppended)
            {
                // The comma is removed only if a field was added. Otherwise the header ends at the
                // manager column, which has no trailing comma.
                textWriter.Remove(textWriter.Length - 1, 1);
            }

            textWriter.Append(Environment.NewLine);
            foreach (ProfileNode profileNode in this)
            {
                BuildChildrenCsv(textWriter, profileNode, view);
            }
            return textWriter.ToString();
        }

        #region Private methods
        /// <summary>
        /// write the profile node collection as a xml string.
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="node"></param>
        private void BuildChildrenXml(XmlTextWriter xmlWriter, ProfileNode node)
        {
            // These flags record which standard attributes already came from the field values. The
            // fallback blocks after the loop then add only the missing ones, so no attribute is
            // written twice on one element.
            bool fieldValuesContainManager = false;
            bool fieldValuesContainStandardPath = false;
            // append the field values.
            xmlWriter.WriteStartElement(XML_USER_ELEMET);

            bool fieldValuesContainWorkEmail = false;
            bool fieldValuesContainPictureUrl = false;
            bool fieldValueContainAccountName = false;
            // Each field name becomes an attribute. A null value is written as an empty string, so
            // the attribute is always present.
            foreach (string fieldName in node.FieldValues)
            {
                // if originally there are manager and path fields in field values, no need to write again.
                if (fieldName.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase) ||
                    fieldName.Equals(Constants.PropertyNameManager, StringComparison.OrdinalIgnoreCase))
                {
                    fieldValuesContainManager = true;
                }
                if (fieldName.Equals(Constants.PropertyNamePath, StringComparison.OrdinalIgnoreCase))
                {
                    fieldValuesContainStandardPath = true;
                }
                if (fieldName.Equals(Constants.PropertyNameWorkEmail, StringComparison.OrdinalIgnoreCase))
                {
                    fieldValuesContainWorkEmail = true;
                }
                if (fieldName.Equals(Constants.PropertyNamePictureUrl, StringComparison.OrdinalIgnoreCase))
                {
                    fieldValuesContainPictureUrl = true;
                }
                if (fieldName.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                {
                    fieldValueContainAccountName = true;
                }
                xmlWriter.WriteStartAttribute(fieldName);
                if (node.FieldValues[fieldName] != null)
                {
                    xmlWriter.WriteValue(node.FieldValues[fieldName]);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }

            // write the fields which might miss.
            if (!fieldValuesContainManager)
            {
                // The fallback takes the manager from the node's Manager property, not from the
                // field values.
                xmlWriter.WriteStartAttribute(Constants.PropertyNameManager);
                if (node.Manager != null)
                {
                    xmlWriter.WriteValue(node.Manager);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }

            // When the field values lack these keys, the path, work email, picture URL and account
            // name attributes are still emitted, empty if no value is found. Every user element
            // therefore carries them.
            if (!fieldValuesContainStandardPath)
            {
                xmlWriter.WriteStartAttribute(Constants.PropertyNamePath);
                if (node.FieldValues[Constants.PropertyNamePath] != null)
                {
                    xmlWriter.WriteValue(node.FieldValues[Constants.PropertyNamePath]);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }

            if (!fieldValuesContainWorkEmail)
            {
                xmlWriter.WriteStartAttribute(Constants.PropertyNameWorkEmail);
                if (node.FieldValues[Constants.PropertyNameWorkEmail] != null)
                {
                    xmlWriter.WriteValue(node.FieldValues[Constants.PropertyNameWorkEmail]);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }
            if (!fieldValuesContainPictureUrl)
            {
                xmlWriter.WriteStartAttribute(Constants.PropertyNamePictureUrl);
                if (node.FieldValues[Constants.PropertyNamePictureUrl] != null)
                {
                    xmlWriter.WriteValue(node.FieldValues[Constants.PropertyNamePictureUrl]);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }
            if (!fieldValueContainAccountName)
            {
                xmlWriter.WriteStartAttribute("AccountName");
                if (node.AccountName != null)
                {
                    xmlWriter.WriteValue(node.AccountName);
                }
                else
                {
                    xmlWriter.WriteValue(string.Empty);
                }
                xmlWriter.WriteEndAttribute();
            }

            // The element is closed before recursing, so subordinates become sibling user elements
            // after their parent rather than nested children. The hierarchy is carried only by
            // attribute values such as the manager.
            xmlWriter.WriteEndElement();
            // A null or empty subordinate list ends the recursion for this branch.
            if (node.Subordinates != null && node.Subordinates.Count > 0)
            {
                foreach (ProfileNode profileNode in node.Subordinates)
                {
                    BuildChildrenXml(xmlWriter, profileNode);
                }
            }
        }

        /// <summary>
        /// write the profile node collection as a CSV string using the specified view's definition.
        /// </summary>
        /// <param name="textWriter"></param>
        /// <param name="node"></param>
        /// <param name="view"></param>
        private void BuildChildrenCsv(StringBuilder textWriter, ProfileNode node, ChartView view)
        {
            // The row opens with the account and the manager, in the same order as the header.
            AppendValue(textWriter, node.AccountName);
            AppendValue(textWriter, node.Manager);
            bool isAppended = false;
            foreach (Field field in view.SelectFields)
            {
                // This is the same exclusion filter as the header uses in ToCsv, so each value
                // falls under its column. Values are looked up by field name.
                if (!(field.Name.Equals(Constants.PropertyNameOrgChartManager, StringComparison.OrdinalIgnoreCase)) &&
                   !(field.Name.Equals(Constants.PropertyNameManager, StringComparison.OrdinalIgnoreCase)) &&
                   !(field.Name.Equals("AccountName", StringComparison.OrdinalIgnoreCase))
                   )
                {
                    AppendValue(textWriter, node.FieldValues[field.Name]);
                    isAppended = true;
                }
            }
            // remove the last ',' (the row always has the account and manager) and append a new line.
            textWriter.Remove(textWriter.Length - 1, 1);

            // Every row has at least the account and manager values, so the trailing comma is
            // always there to be removed.
            textWriter.Append(Environment.NewLine);
            // Subordinate rows follow their parent in preorder, each full subtree before the next
            // sibling.
            if (node.Subordinates != null && node.Subordinates.Count > 0)
            {
                foreach (ProfileNode profileNode in node.Subordinates)
                {
                    BuildChildrenCsv(textWriter, profileNode, view);
                }
            }
        }

        //Appends a value to the string. If the value is missing, we simple append a space in its place.
        private static void AppendValue(StringBuilder textWriter, string value)
        {
            // A null or empty value becomes a single space followed by a comma, which keeps the
            // column count fixed.
            if (!(string.IsNullOrEmpty(value)))
            {
                // A value holding a comma, a double quote, CR or LF is wrapped in quotes, with
                // inner quotes doubled. For example, a"b,c becomes "a""b,c", followed by the
                // separator comma.
                if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
                {
                    textWriter.Append("\"").Append(value.Replace("\"", "\"\"")).Append("\",");
                }
                else
                {
                    // Every appended value ends with a comma, and the caller removes the last one
                    // at the end of the row.
                    textWriter.Append(value).Append(",");
                }
            }
            else
            {
                textWriter.Append(" ,");
            }
        }
        #endregion
    }
}
