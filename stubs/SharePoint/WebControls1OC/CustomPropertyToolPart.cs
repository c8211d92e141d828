// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages.CustomPropertyToolPart: it shows the
// web part's own browsable properties (bool as a check box, enum as a list, text and numbers as a
// box), named by their Resources attribute through the part's LoadResource or by FriendlyName,
// and on Apply sets each property whose value changed (a property setter may refuse the value
// with WebPartPageUserException, which the tool pane shows).
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Web;
    using System.Web.UI;

    public partial class CustomPropertyToolPart
    {
        /// <summary>
        /// Only bool, string, int and enum properties are listed here, and their Category attribute
        /// is ignored. SharePoint's tool part groups properties into sections by category.
        /// </summary>
        private PropertyInfo[] Properties()
        {
            WebPart part = ParentToolPane == null ? null : ParentToolPane.SelectedWebPart;
            if (part == null) return new PropertyInfo[0];
            return part.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.DeclaringType != typeof(WebPart) && p.DeclaringType.IsSubclassOf(typeof(WebPart)) && p.CanWrite && p.GetSetMethod() != null)
                .Where(p => { BrowsableAttribute b = (BrowsableAttribute)Attribute.GetCustomAttribute(p, typeof(BrowsableAttribute)); return b != null && b.Browsable; })
                .Where(p => p.PropertyType == typeof(bool) || p.PropertyType == typeof(string) || p.PropertyType == typeof(int) || p.PropertyType.IsEnum)
                .ToArray();
        }

        private string FieldName(PropertyInfo property)
        {
            return ParentToolPane.SelectedWebPart.ID + "_Custom_" + property.Name;
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            WebPart part = ParentToolPane == null ? null : ParentToolPane.SelectedWebPart;
            foreach (PropertyInfo property in Properties())
            {
                ResourcesAttribute resources = (ResourcesAttribute)Attribute.GetCustomAttribute(property, typeof(ResourcesAttribute));
                FriendlyNameAttribute friendly = (FriendlyNameAttribute)Attribute.GetCustomAttribute(property, typeof(FriendlyNameAttribute));
                string label = resources != null ? part.LoadResource(resources.FriendlyNameId) : friendly != null ? friendly.FriendlyName : property.Name;
                string name = FieldName(property);
                object value = property.GetValue(part, null);
                output.Write("<div class=\"UserSectionBody\">");
                if (property.PropertyType == typeof(bool))
                {
                    output.Write("<input type=\"checkbox\" id=\"" + name + "\" name=\"" + name + "\" value=\"true\"" + ((bool)value ? " checked=\"checked\"" : "")
                        + "/><label for=\"" + name + "\">" + HttpUtility.HtmlEncode(label) + "</label>");
                }
                else if (property.PropertyType.IsEnum)
                {
                    output.Write("<label for=\"" + name + "\">" + HttpUtility.HtmlEncode(label) + "</label><br/><select id=\"" + name + "\" name=\"" + name + "\">");
                    foreach (FieldInfo item in property.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        ResourcesAttribute itemText = (ResourcesAttribute)Attribute.GetCustomAttribute(item, typeof(ResourcesAttribute));
                        string text = itemText != null && itemText.DescriptionId != null ? part.LoadResource(itemText.DescriptionId) : item.Name;
                        output.Write("<option value=\"" + item.Name + "\"" + (item.Name == value.ToString() ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(text) + "</option>");
                    }
                    output.Write("</select>");
                }
                else
                {
                    output.Write("<label for=\"" + name + "\">" + HttpUtility.HtmlEncode(label) + "</label><br/><input type=\"text\" class=\"UserInput\" id=\"" + name
                        + "\" name=\"" + name + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(value)) + "\"/>");
                }
                output.Write("</div>");
            }
        }

        public override void ApplyChanges()
        {
            WebPart part = ParentToolPane.SelectedWebPart;
            foreach (PropertyInfo property in Properties())
            {
                string posted = Page.Request.Form[FieldName(property)];
                object value;
                if (property.PropertyType == typeof(bool)) value = posted == "true";
                else if (posted == null) continue;
                else if (property.PropertyType.IsEnum) value = Enum.Parse(property.PropertyType, posted);
                else if (property.PropertyType == typeof(int)) value = int.Parse(posted);
                else value = posted;
                if (Equals(value, property.GetValue(part, null)) || (value as string == "" && property.GetValue(part, null) == null)) continue;
                try
                {
                    property.SetValue(part, value, null);
                }
                catch (TargetInvocationException ex)
                {
                    if (ex.InnerException is WebPartPageUserException) throw ex.InnerException;
                    throw;
                }
            }
        }
    }
}
