using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CysaVikUI.Tests
{
    /// <summary>
    /// Loads the tests' farm data file (cysavikui.farm.xml: profiles, the list templates the pages
    /// create their lists from, one view list) afresh, with the registry values SharePoint's setup
    /// writes in a registry of the tests' own, and makes a request to the farm's site the current
    /// HTTP context.
    /// </summary>
    public static class Farm
    {
        public const string SiteUrl = "http://127.0.0.1:8090";
        public const string WebPartId = "wp1";

        static Farm()
        {
            string registry = Path.Combine(Path.GetTempPath(), "cysavikui-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Office Server\\12.0"))
            {
                key.SetValue("BuildVersion", "12.0.0.6219");
            }
            // the resource provider the host's web.config names (Mono reads no web.config outside a host): the
            // parts' strings from 006's CysaVik.resx and CysaVikLicensing.resx, copied under App_GlobalResources
            typeof(HttpContext).GetField("provider_factory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new OrgChart.Host.GlobalResourceProviderFactory());
            typeof(HttpContext).GetField("resource_providers", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        public static void Load()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cysavikui.farm.xml");
            string copy = Path.Combine(Path.GetTempPath(), "cysavikui-tests-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(source, copy);
            Environment.SetEnvironmentVariable(FarmData.Variable, copy);
            FarmData.Reset();
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            Request("default.aspx", "");
        }

        /// <summary>A request for a page of the site, with its query string, as the current context.</summary>
        public static HttpContext Request(string page, string query)
        {
            HttpContext.Current = new HttpContext(new HttpRequest(page, SiteUrl + "/" + page, query), new HttpResponse(new StringWriter()));
            return HttpContext.Current;
        }

        /// <summary>A page object serving the current request, for controls that read Page.Request.</summary>
        public static Page Page()
        {
            Page page = new Page();
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { HttpContext.Current });
            page.EnableEventValidation = false;
            return page;
        }
    }
}
