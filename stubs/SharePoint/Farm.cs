// Stand-in for the SharePoint 2007 farm: the core object graph (farm, web applications, site
// collections, webs), loaded once per process from the XML data file that the environment
// variable SHAREPOINT_FARM_DATA names (stubs/SharePoint/farm.sample.xml is a sample; the host
// loads it again when another process has changed it). Every
// object keeps its XML element, so the other parts of the stand-in read their own data from it;
// what the code writes stays in memory for the process.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>The loaded data file; <see cref="Reset"/> loads it again (tests).</summary>
    public static partial class FarmData
    {
        public const string Variable = "SHAREPOINT_FARM_DATA";
        private static SPFarm farm;
        private static readonly object sync = new object();

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(Variable);
                if (String.IsNullOrEmpty(path))
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.sample.xml");
                }
                return Path.GetFullPath(path);
            }
        }

        public static SPFarm Farm
        {
            get
            {
                lock (sync)
                {
                    if (farm == null)
                    {
                        stamp = File.GetLastWriteTimeUtc(FilePath);
                        farm = new SPFarm(XDocument.Load(FilePath).Root);
                        farm.OnLoaded();
                    }
                    return farm;
                }
            }
        }

        public static void Reset()
        {
            lock (sync) { farm = null; }
        }

        /// <summary>When the data file was read or last written by this process.</summary>
        private static DateTime stamp;

        /// <summary>Loads the data file again if another process (the stsadm stand-in) changed it since.</summary>
        public static void ReloadIfChanged()
        {
            lock (sync)
            {
                if (farm != null && File.GetLastWriteTimeUtc(FilePath) != stamp) farm = null;
            }
        }

        /// <summary>A folder attribute, relative to the data file's folder.</summary>
        internal static string ResolveFolder(string folder)
        {
            if (String.IsNullOrEmpty(folder)) return folder;
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FilePath), folder));
        }

        internal static string Attr(XElement e, string name)
        {
            XAttribute a = e == null ? null : e.Attribute(name);
            return a == null ? null : a.Value;
        }
    }

    public partial class SPPersistedObject
    {
        /// <summary>
        /// Each object gets a new Guid when it is built, and the farm and web applications are
        /// rebuilt on each load, so their Id changes between loads unless a caller sets it; in
        /// SharePoint the Id comes from the configuration database and stays the same.
        /// </summary>
        private Guid id = Guid.NewGuid();

        public virtual string Name { get; set; }
        public virtual Guid Id { get { return id; } set { id = value; } }
        public System.Collections.Hashtable Properties
        {
            get { return propertyTable ?? (propertyTable = new System.Collections.Hashtable()); }
        }
        private System.Collections.Hashtable propertyTable;
        public virtual SPFarm Farm { get { return FarmData.Farm; } }
        /// <summary>
        /// Update and Delete have empty bodies here unless a subclass overrides them; SharePoint's
        /// SPPersistedObject writes the object to the configuration database on Update and removes
        /// it on Delete.
        /// </summary>
        public virtual void Update() { }
        public virtual void Delete() { }
    }

    public partial class SPFarm : SPPersistedObject
    {
        internal readonly XElement Xml;
        private readonly List<SPWebApplication> webApplications = new List<SPWebApplication>();

        internal SPFarm(XElement xml)
        {
            this.Xml = xml;
            this.Name = FarmData.Attr(xml, "Name") ?? "Farm";
            foreach (XElement app in xml.Elements("WebApplication"))
            {
                webApplications.Add(new SPWebApplication(app));
            }
        }

        /// <summary>Called once the graph exists; other parts of the stand-in hook in here.</summary>
        internal void OnLoaded()
        {
            foreach (Action<SPFarm> a in LoadedHandlers) a(this);
        }

        internal static readonly List<Action<SPFarm>> LoadedHandlers = new List<Action<SPFarm>>();

        public static SPFarm Local { get { return FarmData.Farm; } }

        public override SPFarm Farm { get { return this; } }

        internal IList<SPWebApplication> AllWebApplications { get { return webApplications; } }

        internal IEnumerable<SPWebApplication> ContentApplications
        {
            get { return webApplications.Where(w => !w.IsAdministrationWebApplication); }
        }

        /// <summary>The web application whose URL starts the given absolute URL.</summary>
        internal SPWebApplication FindWebApplication(string url)
        {
            Uri uri = new Uri(url);
            return webApplications.FirstOrDefault(w => Uri.Compare(new Uri(w.Url), uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }

    public partial class SPWebApplication : SPPersistedObject
    {
        internal readonly XElement Xml;
        private readonly SPSiteCollection sites;

        internal SPWebApplication(XElement xml)
        {
            this.Xml = xml;
            this.Name = FarmData.Attr(xml, "Name");
            this.Url = FarmData.Attr(xml, "Url");
            if (!this.Url.EndsWith("/")) this.Url += "/";
            this.Folder = FarmData.ResolveFolder(FarmData.Attr(xml, "Folder"));
            this.IsAdministrationWebApplication = String.Equals(FarmData.Attr(xml, "CentralAdministration"), "true", StringComparison.OrdinalIgnoreCase);
            this.sites = new SPSiteCollection(this);
        }

        /// <summary>Absolute URL of the web application, ending in a slash.</summary>
        internal string Url { get; private set; }

        /// <summary>The web application's folder on disk (its IIS virtual directory).</summary>
        internal string Folder { get; private set; }

        public bool IsAdministrationWebApplication { get; private set; }

        public SPSiteCollection Sites { get { return sites; } }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            return FarmData.Farm.FindWebApplication(requestUri.ToString());
        }
    }

    /// <summary>The site collections of a web application, from its &lt;Site Url="/path"&gt; elements.</summary>
    public partial class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication application;

        internal SPSiteCollection(SPWebApplication application)
        {
            this.application = application;
        }

        public int Count { get { return application.Xml.Elements("Site").Count(); } }

        public string[] Names
        {
            get { return application.Xml.Elements("Site").Select(s => (FarmData.Attr(s, "Url") ?? "/").Trim('/')).ToArray(); }
        }

        public SPSite this[int index]
        {
            get { return new SPSite(application.Url.TrimEnd('/') + "/" + Names[index]); }
        }

        public SPSite this[string name]
        {
            get { return new SPSite(application.Url.TrimEnd('/') + "/" + name.Trim('/')); }
        }

        public IEnumerator<SPSite> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return this[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public partial class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// A site collection. Several SPSite objects for the same URL share one XML element, so what
    /// one writes the others see, as in a real farm.
    /// </summary>
    public partial class SPSite : IDisposable
    {
        internal readonly XElement Xml;
        private readonly SPWebApplication webApplication;
        private readonly string serverRelativeUrl;
        private readonly string requestedUrl;

        public SPSite(string requestUrl)
        {
            if (String.IsNullOrEmpty(requestUrl)) throw new ArgumentNullException("requestUrl");
            requestedUrl = requestUrl;
            webApplication = FarmData.Farm.FindWebApplication(requestUrl);
            if (webApplication == null)
            {
                throw new FileNotFoundException("The Web application at " + requestUrl + " could not be found.");
            }
            string path = "/" + new Uri(requestUrl).AbsolutePath.Trim('/');
            // the longest site URL that begins the path
            Xml = webApplication.Xml.Elements("Site")
                .Where(s => IsUnder(path, "/" + (FarmData.Attr(s, "Url") ?? "/").Trim('/')))
                .OrderByDescending(s => (FarmData.Attr(s, "Url") ?? "/").Length)
                .FirstOrDefault();
            if (Xml == null)
            {
                throw new FileNotFoundException("No site collection at " + requestUrl + ".");
            }
            serverRelativeUrl = "/" + (FarmData.Attr(Xml, "Url") ?? "/").Trim('/');
            if (Xml.Attribute("Id") == null) Xml.SetAttributeValue("Id", Guid.NewGuid());
        }

        public SPSite(Guid id) : this(FindById(id)) { }

        private static string FindById(Guid id)
        {
            foreach (SPWebApplication app in FarmData.Farm.AllWebApplications)
            {
                foreach (XElement s in app.Xml.Elements("Site"))
                {
                    if (FarmData.Attr(s, "Id") == id.ToString()) return app.Url.TrimEnd('/') + "/" + (FarmData.Attr(s, "Url") ?? "/").Trim('/');
                }
            }
            throw new FileNotFoundException("No site collection with id " + id + ".");
        }

        internal static bool IsUnder(string path, string prefix)
        {
            path = path.TrimEnd('/');
            prefix = prefix.TrimEnd('/');
            return prefix.Length == 0 || path.Equals(prefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }

        public Guid ID { get { return new Guid(FarmData.Attr(Xml, "Id")); } }

        public SPWebApplication WebApplication { get { return webApplication; } }

        public string Url { get { return webApplication.Url.TrimEnd('/') + (serverRelativeUrl == "/" ? "" : serverRelativeUrl); } }

        public string ServerRelativeUrl { get { return serverRelativeUrl; } }

        public SPWeb RootWeb { get { return OpenWeb(serverRelativeUrl); } }

        /// <summary>The web that the URL this site was opened with points into.</summary>
        public SPWeb OpenWeb()
        {
            return OpenWeb(new Uri(requestedUrl).AbsolutePath);
        }

        /// <summary>The deepest web whose URL begins the given server-relative URL.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string path = "/" + (strUrl ?? "").Trim('/');
            if (!path.StartsWith(serverRelativeUrl, StringComparison.OrdinalIgnoreCase)) path = (serverRelativeUrl.TrimEnd('/') + path);
            XElement root = Xml.Element("Web");
            if (root == null)
            {
                root = new XElement("Web", new XAttribute("Url", serverRelativeUrl), new XAttribute("Title", "Home"));
                Xml.Add(root);
            }
            XElement found = root;
            bool deeper = true;
            while (deeper)
            {
                deeper = false;
                foreach (XElement child in found.Elements("Web"))
                {
                    if (IsUnder(path, SPWeb.UrlOf(child, this)))
                    {
                        found = child;
                        deeper = true;
                        break;
                    }
                }
            }
            return new SPWeb(this, found);
        }

        /// <summary>
        /// Dispose does nothing here; SharePoint's SPSite.Dispose frees the unmanaged resources the
        /// site holds, which is why callers dispose it.
        /// </summary>
        public void Dispose() { }
    }

    public partial class SPWeb : IDisposable
    {
        internal readonly XElement Xml;
        private readonly SPSite site;

        internal SPWeb(SPSite site, XElement xml)
        {
            this.site = site;
            this.Xml = xml;
            if (xml.Attribute("Id") == null) xml.SetAttributeValue("Id", Guid.NewGuid());
        }

        /// <summary>Server-relative URL of a web element: its Url attribute, or its parent's URL plus its Name.</summary>
        internal static string UrlOf(XElement web, SPSite site)
        {
            string url = FarmData.Attr(web, "Url");
            if (url != null) return "/" + url.Trim('/');
            return site.ServerRelativeUrl.TrimEnd('/') + "/" + (FarmData.Attr(web, "Name") ?? "").Trim('/');
        }

        public Guid ID { get { return new Guid(FarmData.Attr(Xml, "Id")); } }

        public SPSite Site { get { return site; } }

        public string Title
        {
            get { return FarmData.Attr(Xml, "Title") ?? ""; }
            // The title is written straight into the shared element, so every SPWeb for this web
            // sees it at once without Update; in SharePoint the change stays on this object until
            // Update saves it.
            set { Xml.SetAttributeValue("Title", value); }
        }

        public string ServerRelativeUrl { get { return UrlOf(Xml, site); } }

        public string Url { get { return site.WebApplication.Url.TrimEnd('/') + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }

        public bool IsRootWeb { get { return Xml.Parent == site.Xml; } }

        public SPWeb ParentWeb { get { return IsRootWeb ? null : new SPWeb(site, Xml.Parent); } }

        /// <summary>
        /// Update has an empty body here; SharePoint's SPWeb.Update saves the changed web
        /// properties to the content database.
        /// </summary>
        public virtual void Update() { }

        /// <summary>
        /// Dispose does nothing here; SharePoint's SPWeb.Dispose frees the unmanaged resources the
        /// web holds.
        /// </summary>
        public void Dispose() { }
    }
}
