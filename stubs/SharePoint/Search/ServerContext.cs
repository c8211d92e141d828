// Stand-in for Microsoft.Office.Server.ServerContext (MOSS 2007): the context of a site's
// shared services (search, user profiles); here it just remembers the site.
namespace Microsoft.Office.Server
{
    using System;
    using Microsoft.SharePoint;

    public partial class ServerContext
    {
        private readonly SPSite site;

        private ServerContext(SPSite site)
        {
            this.site = site;
        }

        internal SPSite Site { get { return site; } }

        public static ServerContext GetContext(SPSite site)
        {
            if (site == null) throw new ArgumentNullException("site");
            return new ServerContext(site);
        }

    }
}
