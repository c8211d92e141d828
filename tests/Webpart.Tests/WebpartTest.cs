/*
 * Gives each page test a fresh farm, setup folder and ASP.NET context. The constructor writes a
 * farm file in which four people appear both as user profiles and as items of the user info list.
 * It then points the farm data and the current user at that file through environment variables,
 * sets the app paths and empties the shared runtime cache. Run executes pages against one session
 * kept for the test's lifetime, and Dispose drops the context and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using Microsoft.SharePoint.Administration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Webpart.Tests
{
    /// <summary>
    /// A small farm for each test (ceo; cto and hr1 under ceo; dev1 under cto, as user profiles and
    /// in the user information list), its setup folder, and pages run through ASP.NET in this
    /// process with one session, as the host runs them.
    /// </summary>
    public abstract class WebpartTest : IDisposable
    {
        public const string Url = "http://127.0.0.1:8090";
        public const string PartId = "g_oc";
        protected readonly string Folder;
        /// <summary>
        /// All requests of a test share one in-process session, so what one page stores, such as
        /// the saved chart, is seen by the next. A new test instance gets a new session.
        /// </summary>
        private readonly HttpSessionStateContainer session = new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

        /// <summary>
        /// Each row holds the account, first name, last name, department and manager account. The
        /// top account has an empty manager.
        /// </summary>
        private static readonly string[][] People =
        {
            new[] { @"CONTOSO\ceo", "Carol", "Chief", "Board", "" },
            new[] { @"CONTOSO\cto", "Tom", "Tech", "IT", @"CONTOSO\ceo" },
            new[] { @"CONTOSO\hr1", "Harry", "Human", "HR", @"CONTOSO\ceo" },
            new[] { @"CONTOSO\dev1", "Dana", "Dev", "IT", @"CONTOSO\cto" },
        };

        protected WebpartTest()
        {
            Folder = Path.Combine(Path.GetTempPath(), "webpart-tests-" + Guid.NewGuid().ToString("N"));
            // The 12/TEMPLATE/LAYOUTS tree matches SetupPath='12' in the farm file and is the
            // folder Layouts returns.
            Directory.CreateDirectory(Path.Combine(Folder, "12", "TEMPLATE", "LAYOUTS"));
            StringBuilder data = new StringBuilder();
            StringBuilder profiles = new StringBuilder();
            foreach (string f in new[] { "AccountName", "FirstName", "LastName", "PreferredName", "JobTitle", "Department", "Manager", "PublicUrl" })
            {
                data.Append("<Field Name='" + f + "' Type='Text'/>");
            }
            for (int i = 0; i < People.Length; i++)
            {
                string[] p = People[i];
                profiles.AppendFormat("<UserProfile AccountName='{0}'><Property Name='FirstName'>{1}</Property><Property Name='LastName'>{2}</Property>"
                    + "<Property Name='PreferredName'>{1} {2}</Property><Property Name='Department'>{3}</Property><Property Name='Manager'>{4}</Property></UserProfile>",
                    p[0], p[1], p[2], p[3], p[4]);
                // Item IDs run from 1 in People order, and both Title and PreferredName hold the
                // first and last name.
                data.AppendFormat("<Item ID='{5}'><Field Name='Title'>{1} {2}</Field><Field Name='AccountName'>{0}</Field><Field Name='FirstName'>{1}</Field>"
                    + "<Field Name='LastName'>{2}</Field><Field Name='PreferredName'>{1} {2}</Field><Field Name='Department'>{3}</Field><Field Name='Manager'>{4}</Field></Item>",
                    p[0], p[1], p[2], p[3], p[4], i + 1);
            }
            // The farm has one web application at Url, with a root site whose admin is the top
            // account and a root web holding the user info list. The profiles come after the web
            // application.
            File.WriteAllText(Path.Combine(Folder, "farm.xml"), "<Farm SetupPath='12'><WebApplication Name='SharePoint - 8090' Url='" + Url + "/' Folder='wss'><Site Url='/'>"
                + @"<User LoginName='CONTOSO\ceo' IsSiteAdmin='true'/><Web Url='/' Title='Home'><List Title='1OrgChartUserInfoList'>" + data
                + "</List></Web></Site></WebApplication>" + profiles + "</Farm>");
            // The farm file, the signed-in user and a registry folder inside the test folder are
            // all handed over through environment variables.
            Environment.SetEnvironmentVariable(FarmData.Variable, Path.Combine(Folder, "farm.xml"));
            Environment.SetEnvironmentVariable("SHAREPOINT_CURRENT_USER", @"CONTOSO\ceo");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            FarmData.Reset();
            // The app's physical root is the test folder and its virtual root is '/', so layouts
            // paths resolve under this test's folder.
            AppDomain.CurrentDomain.SetData(".appPath", Folder + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // A plain context for the site's default page is current for any code that runs
            // outside Run.
            HttpContext.Current = new HttpContext(new HttpRequest("", Url + "/default.aspx", ""), new HttpResponse(new StringWriter()));
            // Entries cached by an earlier test are removed, so none of its data carries over.
            foreach (System.Collections.DictionaryEntry entry in HttpRuntime.Cache)
            {
                HttpRuntime.Cache.Remove((string)entry.Key);
            }
        }

        protected string Layouts { get { return Path.Combine(Folder, "12", "TEMPLATE", "LAYOUTS"); } }

        /// <summary>Runs the page in this test's session (see PageRequest.Run).</summary>
        protected Response Run(Page page, string path, string query, IDictionary<string, string> form, string fileField = null, string file = null)
        {
            return PageRequest.Run(page, path, query, form, session, fileField, file);
        }

        protected static Dictionary<string, string> PostBack(Response previous, params string[] fields)
        {
            return PageRequest.PostBack(previous, fields);
        }

        public void Dispose()
        {
            // The context is cleared before the folder is deleted, and a folder that cannot be
            // deleted is ignored.
            HttpContext.Current = null;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
