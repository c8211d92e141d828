// Stand-in for SharePoint's Microsoft.SharePoint.SPContext: the site and web of the current
// request. SharePoint resolves them from the request URL; so does this stand-in, through the
// in-memory farm (the web application whose URL begins the request, its deepest site and web).
// The current user's login name is a host setting (see CurrentUserLoginName: SHAREPOINT_CURRENT_USER
// or the data file's <Farm CurrentUser="...">), since the host has no Windows authentication.
namespace Microsoft.SharePoint
{
    using System;
    using System.Configuration;
    using System.Web;

    public partial class SPContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPContext";

        /// <summary>Setting (web.config appSettings key or environment variable) naming the current user.</summary>
        public const string CurrentUserSetting = "SHAREPOINT_CURRENT_USER";

        private readonly Uri requestUrl;
        private SPSite site;
        private SPWeb web;

        private SPContext(Uri requestUrl)
        {
            this.requestUrl = requestUrl;
        }

        /// <summary>The context of the current HTTP request, or null outside a request.</summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                return http == null ? null : GetContext(http);
            }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext found = context.Items[ItemKey] as SPContext;
            if (found == null)
            {
                // the farm as the stsadm stand-in may have changed it (SharePoint reads its configuration database)
                Microsoft.SharePoint.Administration.FarmData.ReloadIfChanged();
                found = new SPContext(context.Request.Url);
                context.Items[ItemKey] = found;
            }
            return found;
        }

        public SPSite Site
        {
            get { return site ?? (site = new SPSite(requestUrl.GetLeftPart(UriPartial.Path))); }
        }

        public SPWeb Web
        {
            get { return web ?? (web = Site.OpenWeb()); }
        }

        /// <summary>
        /// The host's current user: the appSettings key or environment variable SHAREPOINT_CURRENT_USER,
        /// else the authenticated request user, else the process user.
        /// </summary>
        internal static string CurrentUserLoginName
        {
            get
            {
                string name = null;
                try { name = ConfigurationManager.AppSettings[CurrentUserSetting]; }
                catch (ConfigurationException) { }
                if (String.IsNullOrEmpty(name)) name = Environment.GetEnvironmentVariable(CurrentUserSetting);
                HttpContext http = HttpContext.Current;
                if (String.IsNullOrEmpty(name)) name = Microsoft.SharePoint.Administration.FarmData.Attr(Microsoft.SharePoint.Administration.FarmData.Farm.Xml, "CurrentUser");
                if (String.IsNullOrEmpty(name) && http != null && http.User != null && http.User.Identity.IsAuthenticated)
                {
                    name = http.User.Identity.Name;
                }
                return String.IsNullOrEmpty(name) ? Environment.UserDomainName + "\\" + Environment.UserName : name;
            }
        }
    }
}
