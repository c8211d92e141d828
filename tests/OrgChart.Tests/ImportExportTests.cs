/*
 * Tests that chart views move between web parts through export and import. Views saved for
 * WebPartId are exported as XML whose root element carries a ProductName attribute, and that XML
 * is imported into the view list of "wp2". That list already holds a view named "IT", so the
 * import has to rename the incoming view and must not bring over a default flag. A second test
 * filters the export by audience and checks that the importer factory refuses XML naming another
 * product. ExportHandlerTests runs the export handler against a worker request that keeps the
 * response bytes, so the file name header and the UTF-8 body can be checked.
 */
using System.Linq;
using System.Xml;
using OrgChart_BOL;
using OrgChart_BOL.ImportExport;
using OrgChart_DAL.Enumeration;
using Xunit;

namespace OrgChart.Tests
{
    public class ImportExportTests : FarmTest
    {
        [Fact]
        public void ExportedViewsImportIntoAnotherWebPartWithoutOverwriting()
        {
            SaveView("Everyone", OrgChartType.ManagerHierarchy, "", UserDataSource.UserProfile, true);
            SaveView("IT", OrgChartType.Department, "IT", UserDataSource.List, audience: AudienceType.Private);

            // Exports every view of WebPartId; the root's ProductName is what the import checks,
            // as the last assertion of the next test shows.
            string xml = ViewExporterFactory.CreateViewExporter(WebPartId).Export();
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            Assert.Equal("1OrgChart", document.DocumentElement.GetAttribute("ProductName"));

            // The second part's view list name, derived from its web part ID in the same way as
            // the first part's.
            string otherList = Utils.Get1OrgChartViewListName("wp2");
            // A view named "IT" in the target list before the import, so the imported "IT"
            // collides with it and is expected to arrive as "IT_1".
            View.CreateView(string.Empty, "IT", false, OrgChartType.Department, "HR", 1, false, false, AudienceType.Private, PictureAllignment.Left,
                "Department", @"CONTOSO\ceo", otherList, false, 200, "px", 0, UserDataSource.List, true);
            ViewImporterFactory.CreateViewImporter("wp2", xml).Import();

            View[] views = View.GetAllViewsForMenu(@"CONTOSO\ceo", otherList);
            // Sorted so that the order the list returns its views in does not matter: the two
            // imported names plus the view created above.
            Assert.Equal(new[] { "Everyone", "IT", "IT_1" }, views.Select(v => v.ViewName).OrderBy(n => n).ToArray());
            Assert.DoesNotContain(views, v => v.DefaultView);
            View imported = views.Single(v => v.ViewName == "IT_1");
            Assert.Equal(OrgChartType.Department, imported.OrgChartType);
            Assert.Equal(UserDataSource.List, imported.DataSource);
            Assert.Equal(AudienceType.Private, imported.AudienceType);
        }

        [Fact]
        public void ExportFiltersByAudienceAndImportRefusesOtherProducts()
        {
            SaveView("Public", OrgChartType.ManagerHierarchy, "", UserDataSource.List);
            SaveView("Private", OrgChartType.ManagerHierarchy, "", UserDataSource.List, audience: AudienceType.Private);

            ViewExporter exporter = ViewExporterFactory.CreateViewExporter(WebPartId);
            // Only the private view is expected in the XML; ">Public<" matches the view name as
            // element text.
            exporter.AudienceType = AudienceType.PRIVATE_AUDIENCE;
            string xml = exporter.Export();
            Assert.Contains("Private", xml);
            Assert.DoesNotContain(">Public<", xml);

            // The same XML with the product name swapped makes the factory return null instead of
            // an importer.
            Assert.Null(ViewImporterFactory.CreateViewImporter("wp2", xml.Replace("ProductName=\"1OrgChart\"", "ProductName=\"Other\"")));
        }
    }
}

namespace OrgChart.Tests
{
    using System.IO;
    using System.Web;
    using OrgChart_WebPages;

    public class ExportHandlerTests : FarmTest
    {
        /// <summary>A request to the site whose response bytes are kept.</summary>
        private class Request : System.Web.Hosting.SimpleWorkerRequest
        {
            public readonly MemoryStream Body = new MemoryStream();

            public Request(string page, string query) : base(page, query, TextWriter.Null) { }

            /// <summary>
            /// Host and port of the farm's site, so URLs the handler builds from the request point
            /// at it.
            /// </summary>
            public override string GetServerName() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 8090; }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }
        }

        [Fact]
        public void HandlerSendsTheViewsAsAUtf8File()
        {
            SaveView("Zürich", OrgChartType.ManagerHierarchy, "", UserDataSource.List);
            // The query names the web part whose views are exported and passes a ViewType value;
            // the Zürich view is still expected in the body.
            Request request = new Request("_layouts/OrgChart Web Pages/ExportViewsHandler.ashx", "WpId=" + WebPartId + "&ViewType=INVALID_AUDIENCE_TYPE");
            HttpContext.Current = new HttpContext(request);
            // as in ASP.NET's pipeline: an application instance, and Response.End aborting the thread
            HttpContext.Current.ApplicationInstance = new HttpApplication();
            typeof(HttpContext).GetMethod("BeginTimeoutPossible", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(HttpContext.Current, null);

            try
            {
                new ExportViewsHandler().ProcessRequest(HttpContext.Current);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ResetAbort cancels the abort, so the test goes on to its assertions; without it
                // the ThreadAbortException would be raised again at the end of the catch block.
                System.Threading.Thread.ResetAbort();   // Response.End
            }

            Assert.Contains("views.1vd", HttpContext.Current.Response.Headers["Content-Disposition"]);
            // Decoded as UTF-8: "Zürich" is found only if the handler wrote its non-ASCII letters
            // as UTF-8 bytes.
            string body = System.Text.Encoding.UTF8.GetString(request.Body.ToArray());
            Assert.Contains("<ViewName>Zürich</ViewName>", body);
            Assert.DoesNotContain("alert(", body);
        }
    }
}
