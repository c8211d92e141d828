// Stand-in for SharePoint 2007 lists: SPList, SPListCollection (SPWeb.Lists), list templates
// (SPListTemplate, SPListTemplateCollection, SPListTemplateType) and the list members of SPWeb and
// SPSite. A list is a <List Title=".." [Id=".."] [Description=".."] [Hidden="true"]> element
// inside its <Web> in the farm data file, holding its <Field/> elements and its
// <Item ID=".."><Field Name="..">value</Field></Item> elements; lists the code creates are added
// to the same element tree, so they live in memory for the process; deleting one removes it from
// the data file too. Custom list templates (the
// list template gallery) are <ListTemplate Name=".." [InternalName=".."]> elements inside <Site>,
// optionally holding the <Field/> elements a list made from them starts with.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public enum SPListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102,
        Links = 103, Announcements = 104, Contacts = 105, Events = 106, Tasks = 107,
        DiscussionBoard = 108, PictureLibrary = 109, UserInformation = 112
    }

    public partial class SPList
    {
        internal readonly XElement Xml;
        private readonly SPWeb web;

        internal SPList(SPWeb web, XElement xml)
        {
            this.web = web;
            this.Xml = xml;
            if (xml.Attribute("Id") == null) xml.SetAttributeValue("Id", Guid.NewGuid());
        }

        public Guid ID { get { return new Guid(FarmData.Attr(Xml, "Id")); } }

        public string Title
        {
            get { return FarmData.Attr(Xml, "Title") ?? ""; }
            set { Xml.SetAttributeValue("Title", value); }
        }

        public string Description
        {
            get { return FarmData.Attr(Xml, "Description") ?? ""; }
            set { Xml.SetAttributeValue("Description", value); }
        }

        public bool Hidden
        {
            get { return String.Equals(FarmData.Attr(Xml, "Hidden"), "true", StringComparison.OrdinalIgnoreCase); }
            set { Xml.SetAttributeValue("Hidden", value ? "true" : null); }
        }

        public SPWeb ParentWeb { get { return web; } }

        public string ParentWebUrl { get { return web.ServerRelativeUrl; } }

        public SPFieldCollection Fields { get { return new SPFieldCollection(this); } }

        public SPListItemCollection Items { get { return new SPListItemCollection(this, AllItems.ToList(), null, null); } }

        public int ItemCount { get { return Xml.Elements("Item").Count(); } }

        internal IEnumerable<SPListItem> AllItems
        {
            get { return Xml.Elements("Item").Select(i => new SPListItem(this, i)); }
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = Xml.Elements("Item").FirstOrDefault(i => FarmData.Attr(i, "ID") == id.ToString());
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, item);
        }

        /// <summary>The items the query's CAML selects, in its order, one page of RowLimit at a time.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            if (query == null) throw new ArgumentNullException("query");
            List<SPListItem> all = Caml.Run(this, AllItems, query.Query);
            int start = query.ListItemCollectionPosition == null ? 0 : query.ListItemCollectionPosition.Index;
            List<SPListItem> page = all.Skip(start).ToList();
            SPListItemCollectionPosition next = null;
            if (query.RowLimit > 0 && page.Count > query.RowLimit)
            {
                page = page.Take((int)query.RowLimit).ToList();
                // The paging info carries the number of items already returned, for the next call
                // to skip, whereas SharePoint's carries the ID and sort values of the page's last
                // item.
                next = new SPListItemCollectionPosition("Paged=TRUE&p_Index=" + (start + page.Count));
            }
            return new SPListItemCollection(this, page, Caml.FieldNames(query.ViewFields), next);
        }

        internal int NextId()
        {
            int next = Xml.Elements("Item").Select(i => Int32.Parse(FarmData.Attr(i, "ID") ?? "0")).DefaultIfEmpty(0).Max();
            int stored;
            if (Int32.TryParse(FarmData.Attr(Xml, "LastId"), out stored) && stored > next) next = stored;
            Xml.SetAttributeValue("LastId", next + 1);
            return next + 1;
        }

        /// <summary>
        /// Title, Description and Hidden are written into the list's element as soon as they are
        /// set, so this does nothing, unlike SharePoint, which keeps such changes in the object
        /// until Update() commits them.
        /// </summary>
        public virtual void Update() { }

        /// <summary>Deletes the list, from the data file too (SharePoint's content database), so later processes see it gone.</summary>
        public void Delete() { FarmData.PersistRemoval(Xml, "Title"); }
    }

    public partial class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        private IEnumerable<SPList> All { get { return web.Xml.Elements("List").Select(l => new SPList(web, l)).ToList(); } }

        public int Count { get { return web.Xml.Elements("List").Count(); } }

        public SPList TryGetList(string listTitle)
        {
            return All.FirstOrDefault(l => String.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        public SPList this[string strListName]
        {
            get
            {
                SPList l = TryGetList(strListName);
                if (l == null) throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return l;
            }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList l = All.FirstOrDefault(x => x.ID == uniqueID);
                if (l == null) throw new SPException("List does not exist.");
                return l;
            }
        }

        public SPList this[int iIndex] { get { return All.ElementAt(iIndex); } }

        /// <summary>
        /// The template type is ignored and the list starts with no fields, unlike SharePoint,
        /// which builds a list of that type with the type's own fields, such as a document
        /// library's.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            return Create(title, description, null);
        }

        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (template == null) throw new ArgumentNullException("template");
            return Create(title, description, template.Xml);
        }

        private Guid Create(string title, string description, XElement template)
        {
            if (String.IsNullOrEmpty(title)) throw new ArgumentException("A list needs a title.");
            if (TryGetList(title) != null) throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            Guid id = Guid.NewGuid();
            XElement list = new XElement("List", new XAttribute("Title", title), new XAttribute("Id", id));
            if (!String.IsNullOrEmpty(description)) list.SetAttributeValue("Description", description);
            if (template != null)
            {
                list.SetAttributeValue("Template", FarmData.Attr(template, "Name"));
                foreach (XElement f in template.Elements("Field")) list.Add(new XElement(f));
            }
            XElement lastList = web.Xml.Elements("List").LastOrDefault();
            if (lastList != null) lastList.AddAfterSelf(list); else web.Xml.AddFirst(list);
            return id;
        }

        public void Delete(Guid uniqueID) { this[uniqueID].Delete(); }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public partial class SPListTemplate
    {
        internal readonly XElement Xml;

        internal SPListTemplate(XElement xml)
        {
            this.Xml = xml;
        }

        public string Name { get { return FarmData.Attr(Xml, "Name"); } }

        public string InternalName { get { return FarmData.Attr(Xml, "InternalName") ?? Name; } }

        public string Description { get { return FarmData.Attr(Xml, "Description") ?? ""; } }
    }

    public partial class SPListTemplateCollection : IEnumerable
    {
        private readonly List<SPListTemplate> templates;

        internal SPListTemplateCollection(IEnumerable<XElement> xml)
        {
            templates = xml.Select(x => new SPListTemplate(x)).ToList();
        }

        public int Count { get { return templates.Count; } }

        public SPListTemplate this[int index] { get { return templates[index]; } }

        public SPListTemplate this[string strName]
        {
            get
            {
                SPListTemplate t = templates.FirstOrDefault(x => String.Equals(x.Name, strName, StringComparison.OrdinalIgnoreCase));
                if (t == null) throw new ArgumentException("Value does not fall within the expected range. (list template " + strName + ")");
                return t;
            }
        }

        public IEnumerator GetEnumerator() { return templates.GetEnumerator(); }
    }

    public partial class SPWeb
    {
        public SPListCollection Lists { get { return new SPListCollection(this); } }

        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>False once the web has been deleted from the farm.</summary>
        public bool Exists { get { return Xml.Parent != null; } }

        /// <summary>The templates this web can make lists from: the site's list template gallery.</summary>
        public SPListTemplateCollection ListTemplates
        {
            get { return new SPListTemplateCollection(Site.Xml.Elements("ListTemplate")); }
        }

        /// <summary>The list whose URL (…/Lists/Title or …/Title) the given URL names.</summary>
        public SPList GetList(string strUrl)
        {
            string path = (strUrl ?? "").Split('?')[0].TrimEnd('/');
            // Only the last URL segment counts, and it is matched against list titles, unlike
            // SharePoint, which finds the list by its URL, so a list whose title and URL differ is
            // found here only by its title.
            if (path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase)) path = path.Substring(0, path.LastIndexOf('/'));
            if (path.EndsWith("/AllItems", StringComparison.OrdinalIgnoreCase) || path.EndsWith("/Forms", StringComparison.OrdinalIgnoreCase)) path = path.Substring(0, path.LastIndexOf('/'));
            string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
            SPList list = Lists.TryGetList(name);
            if (list == null) throw new System.IO.FileNotFoundException("The list at " + strUrl + " does not exist.");
            return list;
        }
    }

    public partial class SPSite
    {
        /// <summary>The site collection's list template gallery.</summary>
        public SPListTemplateCollection GetCustomListTemplates(SPWeb web)
        {
            // The web argument is ignored: every template of the site's gallery is returned,
            // whichever web is passed.
            return new SPListTemplateCollection(Xml.Elements("ListTemplate"));
        }
    }
}
