using System;
using System.Web.Hosting;

namespace BraleTo.SharePoint.CysaVik.Service
{
    /// <summary>
    /// Lets the .svc files under _layouts be compiled: the virtual paths of services arrive
    /// application-relative ("~/_layouts/..."), which the previous provider does not accept, so
    /// the leading "~" is removed before handing them on.
    /// </summary>
    public class WCFVirtualPathProvider : VirtualPathProvider
    {
        public override bool FileExists(string virtualPath)
        {
            return Previous.FileExists(FixPath(virtualPath));
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            return Previous.GetFile(FixPath(virtualPath));
        }

        private static string FixPath(string virtualPath)
        {
            if (virtualPath != null && virtualPath.StartsWith("~/", StringComparison.Ordinal)
                && virtualPath.EndsWith(".svc", StringComparison.OrdinalIgnoreCase))
            {
                return virtualPath.Substring(1);
            }

            return virtualPath;
        }
    }
}
