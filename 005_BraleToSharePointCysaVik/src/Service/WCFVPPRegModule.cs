/*
 * Registers a WCFVirtualPathProvider with the ASP.NET hosting environment once per application
 * domain. It does this from an HTTP module whose Init runs for each HttpApplication instance the
 * runtime creates. The static flag and the lock make the first Init register the provider and
 * every later Init skip it.
 */
using System.Web.Hosting;
using System.Web;

namespace BraleTo.SharePoint.CysaVik.Service
{
    public class WCFVPPRegModule : System.Web.IHttpModule
    {
        private static object locker = new object();
        private static bool wcfProviderInitialized = false;

        #region IHttpModule Members

        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            // The flag is checked outside the lock so that calls after registration skip locking.
            // It is checked again inside the lock so that two concurrent Init calls cannot both
            // register.
            if (!wcfProviderInitialized)
            {
                lock (locker)
                {
                    if (!wcfProviderInitialized)
                    {
                        WCFVirtualPathProvider virtualPathprovider = new WCFVirtualPathProvider();
                        System.Web.Hosting.HostingEnvironment.RegisterVirtualPathProvider(virtualPathprovider);
                        wcfProviderInitialized = true;
                    }
                }

            }
        }

        #endregion
    }
}
