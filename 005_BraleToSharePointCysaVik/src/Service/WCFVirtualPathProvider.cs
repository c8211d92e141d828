using System;
using System.Collections;
using System.Web.Caching;
using System.Web.Hosting;

namespace BraleTo.SharePoint.CysaVik.Service
{
    /// <summary>
    /// Lets the .svc files under _layouts be compiled: the service host asks for them by
    /// app-relative paths ("~/_layouts/..."), which the SharePoint path provider does not take, so
    /// the leading "~" is removed before the request goes on to the previous provider.
    /// </summary>
    public class WCFVirtualPathProvider : VirtualPathProvider
    {
        public override string CombineVirtualPaths(string basePath, string relativePath)
        {
            return Previous.CombineVirtualPaths(basePath, relativePath);
        }

        public override bool FileExists(string virtualPath)
        {
            return Previous.FileExists(FixPath(virtualPath));
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            return Previous.GetFile(FixPath(virtualPath));
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            return Previous.GetCacheDependency(FixPath(virtualPath), virtualPathDependencies, utcStart);
        }

        private static string FixPath(string virtualPath)
        {
            if (virtualPath != null && virtualPath.StartsWith("~", StringComparison.Ordinal)
                && virtualPath.EndsWith(".svc", StringComparison.OrdinalIgnoreCase))
            {
                return virtualPath.Remove(0, 1);
            }
            return virtualPath;
        }
    }
}
