// Stand-in for SharePoint's web part store: SharePoint keeps each web part's property values with
// its page and loads them into the part on every request; the part asks for them to be saved with
// SetPersonalizationDirty, and the tool pane saves them when it applies a tool part's changes. Here
// they are kept in the in-memory farm, in the web's element (<WebPartProperties Page ID>, a child
// per property, serialized as ASP.NET serializes view state), for the process: the public read/write
// properties of the part's own classes of serializable types, but for those marked
// WebPartStorage(Storage.None) and those at their DefaultValue (SharePoint leaves them out too).
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Web.UI;
    using System.Xml.Linq;

    public partial class WebPart
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            XElement stored = Store(false);
            if (stored == null) return;
            foreach (PropertyInfo p in StoredProperties())
            {
                XElement value = stored.Element(p.Name);
                try
                {
                    if (value != null) p.SetValue(this, new ObjectStateFormatter().Deserialize(value.Value), null);
                }
                catch (TargetInvocationException)
                {
                    // a value the part refuses now keeps the part's own
                }
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            if (PersonalizationDirty)
            {
                XElement stored = Store(true);
                if (stored != null)
                {
                    stored.RemoveNodes();
                    foreach (PropertyInfo p in StoredProperties())
                    {
                        object value = p.GetValue(this, null);
                        DefaultValueAttribute byDefault = (DefaultValueAttribute)Attribute.GetCustomAttribute(p, typeof(DefaultValueAttribute));
                        if (value != null && (byDefault == null || !value.Equals(byDefault.Value))) stored.Add(new XElement(p.Name, new ObjectStateFormatter().Serialize(value)));
                    }
                }
                PersonalizationDirty = false;
            }
            base.OnUnload(e);
        }

        /// <summary>The element holding this part's values on its page, made when <paramref name="create"/>.</summary>
        private XElement Store(bool create)
        {
            SPContext context = SPContext.Current;
            if (context == null || Page == null || String.IsNullOrEmpty(ID)) return null;
            XElement web = context.Web.Xml;
            string page = Page.AppRelativeVirtualPath ?? Page.Request.Path;
            XElement stored = web.Elements("WebPartProperties").FirstOrDefault(x => (string)x.Attribute("Page") == page && (string)x.Attribute("ID") == ID);
            if (stored == null && create)
            {
                web.Add(stored = new XElement("WebPartProperties", new XAttribute("Page", page), new XAttribute("ID", ID)));
            }
            return stored;
        }

        private System.Collections.Generic.IEnumerable<PropertyInfo> StoredProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
                p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                && p.DeclaringType.Assembly != typeof(WebPart).Assembly && p.DeclaringType.Assembly != typeof(System.Web.UI.Control).Assembly
                && !p.GetCustomAttributes(typeof(WebPartStorageAttribute), true).Cast<WebPartStorageAttribute>().Any(a => a.Storage == Storage.None)
                && p.PropertyType.IsSerializable);
        }
    }
}
