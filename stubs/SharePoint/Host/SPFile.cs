// Stand-in for SharePoint's files and folders of a web (SPFile, SPFileCollection, SPFolder,
// SPFolderCollection) and for SPSite.AllWebs. A file is a <File Url="folder/name"/> element inside
// its <Web> in the farm data file, its Url relative to the web (e.g. "_catalogs/wp/Part.webpart"
// for a web part gallery file); folders are the paths of those files. Deleting a file removes its
// element, in memory and in the data file.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public partial class SPFile
    {
        private readonly SPWeb web;

        internal SPFile(SPWeb web, string url)
        {
            this.web = web;
            Url = SPFolder.Normalize(url, web);
        }

        /// <summary>The file's URL relative to its web.</summary>
        public string Url { get; private set; }

        public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }

        public bool Exists { get { return Element != null; } }

        private XElement Element
        {
            get { return web.Xml.Elements("File").FirstOrDefault(f => String.Equals(SPFolder.Normalize(FarmData.Attr(f, "Url"), web), Url, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Delete()
        {
            XElement element = Element;
            if (element == null) throw new FileNotFoundException("The file " + web.Url + "/" + Url + " does not exist.");
            FarmData.PersistRemoval(element, "Url");
        }
    }

    public partial class SPFileCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFileCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        private List<SPFile> All
        {
            get { return folder.Web.Xml.Elements("File").Select(f => new SPFile(folder.Web, FarmData.Attr(f, "Url"))).Where(f => SPFolder.ParentOf(f.Url) == folder.Url).ToList(); }
        }

        public int Count { get { return All.Count; } }

        public SPFile this[string urlOfFile] { get { return new SPFile(folder.Web, folder.Combine(urlOfFile)); } }

        /// <summary>Deletes the file: a name in this folder, or a URL relative to the web or server.</summary>
        public void Delete(string urlOfFile)
        {
            this[urlOfFile].Delete();
        }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public partial class SPFolder
    {
        internal SPFolder(SPWeb web, string url)
        {
            Web = web;
            Url = Normalize(url, web);
        }

        internal SPWeb Web { get; private set; }

        /// <summary>The folder's URL relative to its web ("" for the web's root folder).</summary>
        public string Url { get; private set; }

        public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }

        public bool Exists
        {
            get { return Url.Length == 0 || Web.Xml.Elements("File").Any(f => (Normalize(FarmData.Attr(f, "Url"), Web) + "/").StartsWith(Url + "/", StringComparison.OrdinalIgnoreCase)); }
        }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }

        public SPFolderCollection SubFolders { get { return new SPFolderCollection(Web, this); } }

        internal string Combine(string url)
        {
            if (url.StartsWith("/") || Url.Length == 0) return url;
            return url.StartsWith(Url + "/", StringComparison.OrdinalIgnoreCase) ? url : Url + "/" + url;
        }

        /// <summary>A URL relative to the web: server-relative and absolute URLs lose the web's part.</summary>
        internal static string Normalize(string url, SPWeb web)
        {
            url = (url ?? "").Replace('\\', '/');
            if (url.StartsWith(web.Url, StringComparison.OrdinalIgnoreCase)) url = url.Substring(web.Url.Length);
            else if (url.StartsWith("/") && url.StartsWith(web.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)) url = url.Substring(web.ServerRelativeUrl.TrimEnd('/').Length);
            return url.Trim('/');
        }

        internal static string ParentOf(string url)
        {
            int slash = url.LastIndexOf('/');
            return slash < 0 ? "" : url.Substring(0, slash);
        }
    }

    /// <summary>The subfolders of a folder: the folders its files' paths name.</summary>
    public partial class SPFolderCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly SPFolder parent;

        internal SPFolderCollection(SPWeb web, SPFolder parent)
        {
            this.web = web;
            this.parent = parent;
        }

        private List<SPFolder> All
        {
            get
            {
                string prefix = parent.Url.Length == 0 ? "" : parent.Url + "/";
                return web.Xml.Elements("File")
                    .Select(f => SPFolder.Normalize(FarmData.Attr(f, "Url"), web))
                    .Where(u => u.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && u.IndexOf('/', prefix.Length) > 0)
                    .Select(u => u.Substring(0, u.IndexOf('/', prefix.Length)))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select(u => new SPFolder(web, u)).ToList();
            }
        }

        public int Count { get { return All.Count; } }

        /// <summary>The named subfolder; one that does not exist throws, as SharePoint's does.</summary>
        public SPFolder this[string strUrl]
        {
            get
            {
                SPFolder folder = new SPFolder(web, parent.Combine(strUrl));
                if (!folder.Exists) throw new ArgumentException("The folder " + folder.Url + " does not exist in " + web.Url + ".");
                return folder;
            }
        }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public partial class SPWeb
    {
        public SPFolder RootFolder { get { return new SPFolder(this, ""); } }

        public SPFolderCollection Folders { get { return RootFolder.SubFolders; } }

        public SPFileCollection Files { get { return RootFolder.Files; } }

        public SPFile GetFile(string strUrl)
        {
            return new SPFile(this, strUrl);
        }
    }

    /// <summary>The webs of a site collection (SPSite.AllWebs): the root web and every web below it.</summary>
    public partial class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly SPSite site;

        internal SPWebCollection(SPSite site)
        {
            this.site = site;
        }

        private List<SPWeb> All
        {
            get
            {
                SPWeb root = site.RootWeb;
                return new[] { root.Xml }.Concat(root.Xml.Descendants("Web")).Select(x => new SPWeb(site, x)).ToList();
            }
        }

        public int Count { get { return All.Count; } }

        public SPWeb this[int index] { get { return All[index]; } }

        public IEnumerator<SPWeb> GetEnumerator() { return All.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPSite
    {
        public SPWebCollection AllWebs { get { return new SPWebCollection(this); } }
    }
}
