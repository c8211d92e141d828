/*
 * Drives the part's three layouts pages through ASP.NET in this process and checks what they
 * store, where they redirect and what they render. Each page is a test subclass whose
 * FrameworkInitialize builds its controls with PageRequest.MakeControls and attaches the button
 * handlers. A test first runs a page with no form to get its rendered state. It then posts that
 * state back with field name/value pairs through PostBack. Results are read from the view list of
 * part g_oc, from the session the base class keeps for the test, and from the lblError span of the
 * returned HTML.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using OrgChart_BOL;
using OrgChart_BOL.ImportExport;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using OrgChart_Webpart;
using Xunit;
using View = OrgChart_BOL.View;
using Utils = OrgChart_BOL.Utils;

namespace Webpart.Tests
{
    /// <summary>
    /// The layouts pages the part's menus link to. Their controls are made as the markup makes
    /// them (the markup itself is checked against the code by the last test).
    /// </summary>
    public class PageTests : WebpartTest
    {
        /// <summary>
        /// The return address carries its own query with an ampersand, so a redirect that equals it
        /// shows the encoded Source parameter came back whole.
        /// </summary>
        private const string Source = "http://127.0.0.1:8090/default.aspx?a=1&b=2";
        private static readonly string Query = "WpId=" + PartId + "&Source=" + System.Web.HttpUtility.UrlEncode(Source);
        /// <summary>
        /// Each part has its own view list named from its id, and every count and lookup below
        /// reads this one.
        /// </summary>
        private static readonly string ViewList = Utils.Get1OrgChartViewListName(PartId);

        /// <summary>
        /// Event validation is off so that posts built by hand are accepted.
        /// </summary>
        private class CreateViewPage : OrgChart_CreateView
        {
            protected override void FrameworkInitialize()
            {
                base.FrameworkInitialize();
                EnableEventValidation = false;
                PageRequest.MakeControls(this);
                // A radio or drop-down list selects a posted value only when it matches one of its
                // items, so the values the tests post are added here.
                rblDataSource.Items.Add("UserProfile");
                rblDataSource.Items.Add("List");
                rblChartType.Items.Add("ManagerHierarchy");
                rblChartType.Items.Add("Department");
                rblChartType.Items.Add("Employee");
                rblAudience.Items.Add("All");
                rblAudience.Items.Add("MeOnly");
                rblImageAlignment.Items.Add("Left");
                rblImageAlignment.Items.Add("Right");
                ddlPCWidthUnit.Items.Add("Pixels");
                ddlPCWidthUnit.Items.Add("Points");
                // Without these, a posted button name would reach no handler, and nothing would be
                // saved, deleted or cancelled.
                btnSave.Click += btnSave_Click;
                btnDelete.Click += btnDelete_Click;
                btnCancel.Click += btnCancel_Click;
            }
        }

        /// <summary>
        /// Loads the create/edit form, then posts it back with a full set of valid defaults
        /// followed by the caller's pairs. The tests rely on a later pair replacing an earlier one
        /// of the same name; at the modify step, for example, rblChartType becomes Department. An
        /// EditViewId in the query makes the post edit that view instead of creating one.
        /// </summary>
        private Response SaveView(string query, params string[] fields)
        {
            Response form = Run(new CreateViewPage(), "_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", query, null);
            // cblFields$0 is the first checkbox of the fields list under the name ASP.NET gives
            // it, and btnSave with a value makes the post a click of Save.
            List<string> all = new List<string> { "rblDataSource", "List", "rblChartType", "ManagerHierarchy", "txtTreeDepth", "3", "rblAudience", "All",
                "txtImageWidth", "50", "rblImageAlignment", "Left", "txtPCWidth", "200", "ddlPCWidthUnit", "Pixels", "cblFields$0", "Department", "btnSave", "OK" };
            all.AddRange(fields);
            return Run(new CreateViewPage(), "_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", query, PostBack(form, all.ToArray()));
        }

        /// <summary>
        /// Returns the error label's text. The result is an empty string when the label is empty or
        /// absent, because a failed match yields an empty group.
        /// </summary>
        private static string Error(Response page)
        {
            return Regex.Match(page.Html, "<span id=\"lblError\">([^<]*)</span>").Groups[1].Value;
        }

        [Fact]
        public void CreateModifyAndDeleteAView()
        {
            // A successful save redirects to Source, marks the view as the default and puts the
            // part's chart in the session.
            Response created = SaveView(Query, "txtViewName", "Everyone", "chkDefaultView", "on");
            Assert.Equal(Source, created.RedirectedTo);
            View view = View.GetDefaultView(ViewList);
            Assert.Equal("Everyone", view.ViewName);
            Assert.Equal(UserDataSource.List, view.DataSource);
            // The session holds the chart as serialized bytes under the part's session name, and
            // its view must be the one just saved.
            Chart inSession = (Chart)Serialization.DeSerialize((byte[])created.Context.Session[Utils.Get1OrgChartSessionName(PartId)]);
            Assert.Equal(view.ViewId, inSession.ChartView.ViewId);

            // EditViewId turns the same page into the editor of that view, and the GET must show
            // the stored name in the text box.
            string edit = Query + "&EditViewId=" + view.ViewId;
            Assert.Contains("value=\"Everyone\"", Run(new CreateViewPage(), "_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", edit, null).Html);
            SaveView(edit, "txtViewName", "IT people", "chkDefaultView", "on", "rblChartType", "Department", "ddlDepartment", "IT");
            View modified = new View(view.ViewId, ViewList);
            Assert.Equal("IT people", modified.ViewName);
            Assert.Equal(OrgChartType.Department, modified.OrgChartType);
            Assert.Equal("IT", modified.OrgChartTypeValue);
            // Editing changes the existing item instead of adding one, so the list still holds one
            // view.
            Assert.Equal(1, View.GetViewListItemCount(ViewList));

            // Delete is posted from a freshly loaded edit form. Afterwards a lookup of the id must
            // give ViewId -1, and the chart must be gone from the session.
            Response form = Run(new CreateViewPage(), "_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", edit, null);
            Response deleted = Run(new CreateViewPage(), "_layouts/OrgChart Web Pages/OrgChart_CreateView.aspx", edit, PostBack(form, "btnDelete", "Delete"));
            Assert.Equal(Source, deleted.RedirectedTo);
            Assert.Equal(-1, new View(view.ViewId, ViewList).ViewId);
            Assert.Null(deleted.Context.Session[Utils.Get1OrgChartSessionName(PartId)]);
        }

        [Fact]
        public void NamesWithTheCharacterAListCannotKeepRoundTrip()
        {
            // The name holds a '<', and reading it back through the menu query for the current
            // Windows user must give the same text.
            SaveView(Query, "txtViewName", "Levels < 3");

            View view = View.GetAllViewsForMenu(System.Security.Principal.WindowsIdentity.GetCurrent().Name, ViewList).Single();
            Assert.Equal("Levels < 3", view.ViewName);
        }

        [Theory]
        [InlineData("txtViewName", "  ")]
        [InlineData("txtTreeDepth", "0")]
        [InlineData("txtPCWidth", "wide")]
        public void RefusesAMissingNameOrNumber(string field, string value)
        {
            // The pair passed in follows the defaults, so it replaces a valid value with a blank
            // name, a tree depth of 0 or a non-numeric width. Each case must show an error, stay
            // on the page and store nothing.
            Response page = SaveView(Query, "txtViewName", "Everyone", field, value);

            Assert.NotEqual("", Error(page));
            Assert.Null(page.RedirectedTo);
            Assert.Equal(0, View.GetViewListItemCount(ViewList));
        }

        [Fact]
        public void RefusesASecondViewOfTheSameNameButKeepsTheNameOnModify()
        {
            // Saving a second view under an existing name fails with an error and leaves one item.
            SaveView(Query, "txtViewName", "Everyone");
            Response second = SaveView(Query, "txtViewName", "Everyone");
            Assert.NotEqual("", Error(second));
            Assert.Equal(1, View.GetViewListItemCount(ViewList));

            // Saving the existing item under its own name is an edit, not a duplicate, so it goes
            // through and stores the new depth of 5.
            int id = View.GetAllViews(ViewList).Cast<Microsoft.SharePoint.SPListItem>().Single().ID;
            Response modified = SaveView(Query + "&EditViewId=" + id, "txtViewName", "Everyone", "txtTreeDepth", "5");
            Assert.Equal(Source, modified.RedirectedTo);
            Assert.Equal(5, new View(id, ViewList).TreeDepth);
        }

        /// <summary>
        /// Only the submit button needs wiring, because the uploaded file is handed to Run
        /// separately.
        /// </summary>
        private class ImportViewsPage : OrgChart_ImportViews
        {
            protected override void FrameworkInitialize()
            {
                base.FrameworkInitialize();
                EnableEventValidation = false;
                PageRequest.MakeControls(this);
                btnSubmit.Click += btnSubmit_Click;
            }
        }

        [Fact]
        public void ImportsTheViewsOfAnExportedFile()
        {
            // The view is made in another part's list and exported from that part, so the import
            // must copy it into g_oc's list rather than read back a view already there.
            string otherList = Utils.Get1OrgChartViewListName("g_other");
            View.CreateView(string.Empty, "Everyone", true, OrgChartType.ManagerHierarchy, "", 2, false, false, AudienceType.All, PictureAllignment.Left,
                "Department", @"CONTOSO\ceo", otherList, false, 200, "px", 0, UserDataSource.List, true);
            string exported = ViewExporterFactory.CreateViewExporter("g_other").Export();
            Response form = Run(new ImportViewsPage(), "_layouts/OrgChart Web Pages/OrgChart_ImportViews.aspx", Query, null);

            // The exported text is sent as the upload of field fuViews together with the Import
            // click. The page must redirect to Source, and the view must then be found in this
            // part's list for the account it was made for.
            Response imported = Run(new ImportViewsPage(), "_layouts/OrgChart Web Pages/OrgChart_ImportViews.aspx", Query,
                PostBack(form, "btnSubmit", "Import"), "fuViews", exported);

            Assert.Equal(Source, imported.RedirectedTo);
            Assert.Equal("Everyone", View.GetAllViewsForMenu(@"CONTOSO\ceo", ViewList).Single().ViewName);
        }

        [Theory]
        [InlineData("")]
        [InlineData("<ViewCollection ProductName=\"Other\" Version=\"4.0.1.9\"><View><ViewName>X</ViewName></View></ViewCollection>")]
        [InlineData("<ViewCollection ProductName=\"1OrgChart\" Version=\"4.0.1.0\"><View><ViewName>X</ViewName></View></ViewCollection>")]
        public void RefusesFilesOfOtherProductsOrVersions(string file)
        {
            // The refused files are an empty one, one with another product name and one whose
            // version the page does not take. Each must show an error and import nothing.
            Response form = Run(new ImportViewsPage(), "_layouts/OrgChart Web Pages/OrgChart_ImportViews.aspx", Query, null);

            Response page = Run(new ImportViewsPage(), "_layouts/OrgChart Web Pages/OrgChart_ImportViews.aspx", Query, PostBack(form, "btnSubmit", "Import"), "fuViews", file);

            Assert.NotEqual("", Error(page));
            Assert.Equal(0, View.GetViewListItemCount(ViewList));
        }

        /// <summary>
        /// The image comes from a plain GET, so no button is wired.
        /// </summary>
        private class SaveImgPage : OrgChart_SaveImg
        {
            protected override void FrameworkInitialize()
            {
                base.FrameworkInitialize();
                PageRequest.MakeControls(this);
            }
        }

        [Fact]
        public void SaveImageSendsThePictureOfTheSavedChart()
        {
            // A captured chart page is placed in the OrgChartTempHTML folder under this test's
            // layouts folder, which is where the FileName parameter is looked up.
            string folder = Path.Combine(Layouts, "OrgChart Web Pages", "OrgChartTempHTML");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Capture_0a1b.htm"), "<html><body><table border='1'><tr><td>Carol Chief</td></tr></table></body></html>");

            Response image = Run(new SaveImgPage(), "_layouts/OrgChart Web Pages/OrgChart_SaveImg.aspx", "FileName=Capture_0a1b.htm&ImgName=OrgChart_0a1b.jpg", null);

            // A JPEG stream starts with the bytes FF D8, so this checks the body really is a JPEG
            // and not just labelled as one.
            Assert.Equal("image/jpeg", image.Context.Response.ContentType);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Body.Take(2).ToArray());
        }

        [Theory]
        [InlineData("FileName=..%2F..%2Fweb.config&ImgName=OrgChart_1.jpg")]
        [InlineData("FileName=Capture_1.htm&ImgName=..%2Fx.jpg")]
        [InlineData("FileName=Capture_missing.htm&ImgName=OrgChart_missing.jpg")]
        public void SaveImageRefusesOtherNamesAndMissingCharts(string query)
        {
            // A name that steps out of the folder with ../ in either parameter, and a capture file
            // that does not exist, must each give an error and no image.
            Response page = Run(new SaveImgPage(), "_layouts/OrgChart Web Pages/OrgChart_SaveImg.aspx", query, null);

            Assert.NotEqual("image/jpeg", page.Context.Response.ContentType);
            Assert.NotEqual("", Error(page));
        }

        [Theory]
        [InlineData("OrgChart_CreateView", typeof(OrgChart_CreateView))]
        [InlineData("OrgChart_ImportViews", typeof(OrgChart_ImportViews))]
        [InlineData("OrgChart_SaveImg", typeof(OrgChart_SaveImg))]
        public void MarkupHasEveryControlTheCodeUses(string name, System.Type page)
        {
            // Walks up from the working folder to the one holding OrgChart.slnx, then reads the
            // page's markup from the webpart source tree.
            string root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(root, "OrgChart.slnx"))) root = Path.GetDirectoryName(root);
            string markup = File.ReadAllText(Path.Combine(root, "009_OrgChartWebpart", "src", "_12", "TEMPLATE", "LAYOUTS", "OrgChart Web Pages", name + ".aspx"));

            // The markup must inherit this class by its full name in the OrgChart_Webpart
            // assembly.
            Assert.Contains("Inherits=\"" + page.FullName + ", OrgChart_Webpart\"", markup);
            // Each non-public control field declared on the page class needs a tag in the markup
            // with that id and runat="server". The id must come before runat within the same tag,
            // and case is ignored.
            foreach (FieldInfo field in page.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => typeof(Control).IsAssignableFrom(f.FieldType)))
            {
                Assert.Matches("(?i)<[^>]*\\bid=\"" + field.Name + "\"[^>]*runat=\"server\"", markup);
            }
            // Every On...="name" attribute in the markup must name a method, public or not, that
            // exists on the page type.
            foreach (Match handler in Regex.Matches(markup, "On\\w+=\"(\\w+)\""))
            {
                Assert.NotNull(page.GetMethod(handler.Groups[1].Value, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
            }
        }
    }
}
