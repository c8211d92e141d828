/*
 * Builds a throwaway farm for every test. A temp folder gets a farm XML file with one site, a user
 * information list and user profiles made from a table of people. The process is pointed at that
 * file through environment variables and AppDomain data, and gets a fresh HttpContext and an empty
 * runtime cache. xUnit runs the constructor before each test and Dispose after it, so every test
 * starts from the same people. Environment variables, HttpContext.Current and HttpRuntime.Cache
 * are process-wide, so the assembly attribute below turns off parallel tests; two tests at once
 * would overwrite each other's farm.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using Microsoft.SharePoint.Administration;
using OrgChart_DAL.Enumeration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OrgChart.Tests
{
    /// <summary>
    /// A small farm for each test: five people (ceo; cto and hr1 under ceo; dev1 and dev2 under
    /// cto) as user profiles and in the user information list, a request at the site's home, and
    /// a registry, log folder and cache of their own.
    /// </summary>
    public abstract class FarmTest : IDisposable
    {
        /// <summary>
        /// Base address of the web application; the fake request and the farm XML both use it, and
        /// tests pass it to chart and profile calls.
        /// </summary>
        public const string Url = "http://127.0.0.1:8090";
        /// <summary>
        /// Web part id from which the view list and hidden-user list names are derived.
        /// </summary>
        public const string WebPartId = "wp1";
        /// <summary>
        /// Unique per test (a new GUID each time); it holds farm.xml, the registry and anything the
        /// code under test writes under its application path.
        /// </summary>
        protected readonly string Folder;

        /// <summary>
        /// Columns: account, first name, last name, department, manager's account; an empty manager
        /// marks the top of the hierarchy.
        /// </summary>
        protected static readonly string[][] People =
        {
            new[] { @"CONTOSO\ceo", "Carol", "Chief", "Board", "" },
            new[] { @"CONTOSO\cto", "Tom", "Tech", "IT", @"CONTOSO\ceo" },
            new[] { @"CONTOSO\hr1", "Harry", "Human", "HR", @"CONTOSO\ceo" },
            new[] { @"CONTOSO\dev1", "Dana", "Dev", "IT", @"CONTOSO\cto" },
            new[] { @"CONTOSO\dev2", "Dave", "Dev", "IT", @"CONTOSO\cto" },
        };

        /// <summary>
        /// Tests that need other people pass their own table in the same five-column form.
        /// </summary>
        protected FarmTest() : this(People) { }

        protected FarmTest(string[][] people)
        {
            Folder = Path.Combine(Path.GetTempPath(), "orgchart-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            StringBuilder profiles = new StringBuilder();
            StringBuilder items = new StringBuilder();
            // List item IDs count up from 1 in the order of the people table.
            int id = 1;
            foreach (string[] p in people)
            {
                profiles.AppendFormat("<UserProfile AccountName='{0}'><Property Name='FirstName'>{1}</Property><Property Name='LastName'>{2}</Property>"
                    + "<Property Name='PreferredName'>{1} {2}</Property><Property Name='Title'>Job of {1}</Property><Property Name='Department'>{3}</Property>"
                    + "<Property Name='Manager'>{4}</Property></UserProfile>", p[0], p[1], p[2], p[3], p[4]);
                // Every list item repeats the profile's values; Title and PreferredName are both
                // "first last", for example "Tom Tech" for the cto row.
                items.AppendFormat("<Item ID='{5}'><Field Name='Title'>{1} {2}</Field><Field Name='AccountName'>{0}</Field><Field Name='FirstName'>{1}</Field>"
                    + "<Field Name='LastName'>{2}</Field><Field Name='PreferredName'>{1} {2}</Field><Field Name='JobTitle'>Job of {1}</Field>"
                    + "<Field Name='Department'>{3}</Field><Field Name='Manager'>{4}</Field></Item>", p[0], p[1], p[2], p[3], p[4], id++);
            }
            // Text field definitions for the list; PublicUrl is declared but no item fills it.
            string fields = "";
            foreach (string f in new[] { "AccountName", "FirstName", "LastName", "PreferredName", "JobTitle", "Department", "Manager", "PublicUrl" })
            {
                fields += "<Field Name='" + f + "' Type='Text'/>";
            }
            // The group holds only cto, and ceo is the only site admin, which SiteTests relies on;
            // the profiles sit at farm level, outside the web application.
            string xml = "<Farm><WebApplication Name='SharePoint - 8090' Url='" + Url + "/' Folder='wss'><Site Url='/'>"
                + @"<User LoginName='CONTOSO\ceo' IsSiteAdmin='true'/><User LoginName='CONTOSO\cto'/>"
                + @"<Group Name='Chart Editors' Permissions='ViewListItems, AddListItems'><User LoginName='CONTOSO\cto'/></Group>"
                + "<Web Url='/' Title='Home'><List Title='1OrgChartUserInfoList'>" + fields + items + "</List></Web>"
                + "</Site></WebApplication>" + profiles + "</Farm>";
            File.WriteAllText(Path.Combine(Folder, "farm.xml"), xml);
            // FarmData.Reset is called only once the file and all three variables are in place.
            Environment.SetEnvironmentVariable(FarmData.Variable, Path.Combine(Folder, "farm.xml"));
            // The current user starts as ceo, the site admin; a test that changes it is undone by
            // the next test's constructor.
            Environment.SetEnvironmentVariable("SHAREPOINT_CURRENT_USER", @"CONTOSO\ceo");
            // Mono keeps its registry under this path, so registry writes such as the licence
            // trial or the Office Server key land in this test's folder and go away with it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            FarmData.Reset();
            // what the ASP.NET host sets, so the web configuration (pages, cache) reads as in a site
            AppDomain.CurrentDomain.SetData(".appPath", Folder + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // A GET of the site's default page, so code reading HttpContext.Current sees this
            // farm's URL.
            HttpContext.Current = new HttpContext(new HttpRequest("", Url + "/default.aspx", ""), new HttpResponse(new StringWriter()));
            // The runtime cache outlives a test; emptying it keeps data cached from an earlier
            // test's farm out of this one.
            foreach (System.Collections.DictionaryEntry entry in HttpRuntime.Cache)
            {
                HttpRuntime.Cache.Remove((string)entry.Key);
            }
        }

        /// <summary>
        /// Name of the list where views of WebPartId are stored.
        /// </summary>
        protected static string ViewList { get { return OrgChart_BOL.Utils.Get1OrgChartViewListName(WebPartId); } }

        /// <summary>Saves a public view of the web part and returns it as the chart reads it.</summary>
        protected static OrgChart_BOL.View SaveView(string name, OrgChartType type, string value, UserDataSource source, bool isDefault = false,
            AudienceType audience = AudienceType.Public, string creator = @"CONTOSO\ceo", string fields = "Department")
        {
            // An empty id makes a new view rather than updating one; the other fixed arguments are
            // the same for every view saved through this helper.
            return OrgChart_BOL.View.CreateView(string.Empty, name, isDefault, type, value, 3, false, false, audience, PictureAllignment.Left,
                fields, creator, ViewList, false, 200, "px", 0, source, true);
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            // Deleting can fail with IOException while a file is still open; the folder is then
            // left behind rather than failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
