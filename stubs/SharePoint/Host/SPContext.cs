// Stand-in for SharePoint's Microsoft.SharePoint.SPContext: the site and web of the current
// request. SharePoint resolves them from the request URL; so does this stand-in, through the
// in-memory farm (the web application whose URL begins the request, its deepest site and web).
// The current user is a host setting (SPWeb.CurrentUser: SHAREPOINT_CURRENT_USER or the data
// file's <Farm CurrentUser="...">), since the host has no Windows authentication.
namespace Microsoft.SharePoint
{
    using System;
    using System.Web;

    public partial class SPContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPContext";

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
    }
}
