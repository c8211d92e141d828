using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CysaVik.Tests
{
    /// <summary>
    /// Loads the tests' farm data file (cysavik.farm.xml: profiles, the user information list,
    /// the manage-people, colour-code, field-management and view lists) afresh and makes a
    /// request to the farm's site the current HTTP context, as SharePoint does for the code.
    /// </summary>
    public static class Farm
    {
        public const string SiteUrl = "http://127.0.0.1:8090";
        public const string UserInfoListUrl = SiteUrl + "/Lists/CysaVikUserInfoList";
        public const string WebPartId = "wp1";

        public static void Load()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cysavik.farm.xml");
            string copy = Path.Combine(Path.GetTempPath(), "cysavik-tests-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(source, copy);
            Environment.SetEnvironmentVariable(FarmData.Variable, copy);
            FarmData.Reset();
            // what an ASP.NET application domain has, so that the code's resource look-ups answer (null)
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", SiteUrl + "/default.aspx", ""), new HttpResponse(new StringWriter()));
        }
    }
}
