/*
 * Runs the OrgChart web part on a page built like the host's, and drives it through requests and
 * postbacks. PartPage puts literals around a form in FrameworkInitialize and, in OnInit, adds the
 * part and a ToolPane pointing at it. Each test first makes a plain request and then builds a
 * postback from that response, with pairs of field names and values. A new PartPage is made for
 * every request, so only values saved with the page or passed in carry over. The tests cover the
 * licence message, save-as-image and print posts, tool pane settings and their refusals, dropping
 * cache entries, and how LoggerWP renders a child's failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebPartPages;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_DAL.Constants;
using OrgChart_Webpart;
using Xunit;

namespace Webpart.Tests
{
    /// <summary>The OrgChart web part on a page, as the host places it, with the tool pane.</summary>
    public class PartTests : WebpartTest
    {
        private class PartPage : Page
        {
            /// <summary>
            /// One part per page object; after Run, tests read its properties to see what the
            /// request set.
            /// </summary>
            public readonly OrgChart Part = new OrgChart { ID = PartId };

            /// <summary>
            /// Null on a first request; a value read from an earlier part stands for the status the
            /// host stored with the page.
            /// </summary>
            public PartPage(string statusEncrypted = null)
            {
                Part.StatusInformationEncrypted = statusEncrypted;
                // Off because the posted values are made by the tests, not registered by a render
                // of this page object.
                EnableEventValidation = false;
            }

            /// <summary>
            /// Builds the tree a parsed .aspx would have. ASP.NET initialises children before the
            /// page, so the form added here is Page.Form when the page's OnInit runs.
            /// </summary>
            protected override void FrameworkInitialize()
            {
                base.FrameworkInitialize();
                Controls.Add(new LiteralControl("<html><body>"));
                Controls.Add(new HtmlForm { ID = "aspnetForm" });
                Controls.Add(new LiteralControl("</body></html>"));
            }

            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);
                Form.Controls.Add(Part);
                // WebPartID ties the pane to the part, so its tool parts edit this part.
                Form.Controls.Add(new ToolPane { ID = "ToolPane", WebPartID = PartId });
            }
        }

        private static string LicenceMessage
        {
            // The error message GetProductStatus gives with both dates two days before now; the
            // tests expect the part's output to contain it.
            get { return Chart.GetProductStatus(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-2)).ErrorMessage; }
        }

        [Fact]
        public void PartShowsTheLicenceMessageAndNoChart()
        {
            // A null postback makes a plain request; the search script is expected even though no
            // chart is drawn.
            string html = Run(new PartPage(), "default.aspx", "", null).Html;

            Assert.False(string.IsNullOrEmpty(LicenceMessage));
            Assert.Contains(LicenceMessage, html);
            Assert.DoesNotContain("tcChart", html);
            Assert.DoesNotContain(Localization.GetValue(LocalizationKeys.Orgchart_UnknownError), html);
            Assert.Contains("/OrgChart_Search.js", html);
        }

        [Fact]
        public void StoredLicenceStatusIsReadBackOnTheNextRequest()
        {
            PartPage first = new PartPage();
            Run(first, "default.aspx", "", null);
            // The status the first request left on the part, handed to the next page as if read
            // back from storage.
            string stored = first.Part.StatusInformationEncrypted;

            string html = Run(new PartPage(stored), "default.aspx", "", null).Html;

            Assert.Contains(LicenceMessage, html);
            Assert.DoesNotContain(Localization.GetValue(LocalizationKeys.Orgchart_UnknownError), html);
        }

        [Fact]
        public void SaveAsImageWritesTheChartAndOpensTheSaveImagePage()
        {
            Response page = Run(new PartPage(), "default.aspx", "", null);
            // (ASP.NET's request validation of this process refuses markup; the host's web.config turns it off)
            string chart = "img src=\"/_layouts/images/Plus.gif\" Carol Chief";

            // Posts the chart markup in the part's first child field. The reply is expected to
            // open OrgChart_SaveImg.aspx with a Capture_ file name and an OrgChart_ image name,
            // both with GUID-like parts.
            string html = Run(new PartPage(), "default.aspx", "", PostBack(page, PartId + "$ctl00", chart)).Html;

            Match open = Regex.Match(html, @"OpenNewWindow\('" + Regex.Escape(Url) + @"/_layouts/OrgChart Web Pages/OrgChart_SaveImg\.aspx\?FileName=(Capture_[0-9a-f\-]+\.htm)&ImgName=OrgChart_[0-9a-f\-]+\.jpg'");
            Assert.True(open.Success, html);
            string saved = File.ReadAllText(Path.Combine(Layouts, "OrgChart Web Pages", "OrgChartTempHTML", open.Groups[1].Value));
            // The relative image source comes back made absolute, e.g. "/_layouts/images/Plus.gif"
            // becomes Url + "/_layouts/images/Plus.gif".
            Assert.Contains("src=\"" + Url + "/_layouts/images/Plus.gif\"", saved);
        }

        [Fact]
        public void PrintToPrinterFieldAndEmptyPostsSaveNothing()
        {
            Response page = Run(new PartPage(), "default.aspx", "", null);

            // The part's second child field: no window opens, and the folder that save-as-image
            // writes into is not even created.
            string html = Run(new PartPage(), "default.aspx", "", PostBack(page, PartId + "$ctl01", "Carol Chief")).Html;

            Assert.DoesNotContain("OpenNewWindow", html);
            Assert.False(Directory.Exists(Path.Combine(Layouts, "OrgChart Web Pages", "OrgChartTempHTML")));
        }

        [Fact]
        public void ToolPaneAppliesTheLimitAndCachingSettings()
        {
            // ToolPaneView=2 renders the tool pane; its PartId-prefixed field names are checked
            // before they are posted.
            Response edit = Run(new PartPage(), "default.aspx", "ToolPaneView=2", null);
            Assert.Contains(PartId + "_LimitUsers_txtWidth", edit.Html);
            Assert.Contains(PartId + "_Cache_DdlUnits", edit.Html);
            PartPage page = new PartPage();

            // Limit on with 5 users, caching on, daily units, caching only the default view.
            string html = Run(page, "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply",
                PartId + "_LimitUsers_RadioButton_Group", "YesOption", PartId + "_LimitUsers_txtWidth", "5",
                PartId + "RadioButton_Group", "YesOption", PartId + "_Cache_DdlUnits", "Daily", PartId + "_Cache_AllViews", "CacheDefault")).Html;

            Assert.True(page.Part.IsLimitUserEnabled);
            Assert.Equal("5", page.Part.LimitUserCount);
            Assert.True(page.Part.bIsCahingRequired);
            Assert.True(page.Part.bCacheDefaultView);
            Assert.Equal(OrgChart_DAL.Enumeration.CacheTimeUnit.Daily, page.Part.CacheTimeUnit);
            Assert.Contains(Localization.GetValue(LocalizationKeys.Orgchart_ApplyingSettings), html);
            Assert.Contains("RedirectToUrl(", html);

            // saved with the page: the part of the next request has them
            PartPage next = new PartPage();
            // The new part, built without the posted fields, must show the values saved by the
            // apply above.
            Run(next, "default.aspx", "", null);
            Assert.Equal("5", next.Part.LimitUserCount);
            Assert.Equal(OrgChart_DAL.Enumeration.CacheTimeUnit.Daily, next.Part.CacheTimeUnit);
        }

        [Fact]
        public void ToolPaneAppliesTheCustomProperties()
        {
            Response edit = Run(new PartPage(), "default.aspx", "ToolPaneView=2", null);
            Assert.Contains(Localization.GetValue("Orgchart_FriendlyName_ToolBarType_Heading"), edit.Html);
            PartPage page = new PartPage();

            Run(page, "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply", PartId + "_Custom_EnablePrintwebpart", "true",
                PartId + "_Custom_ToolbarType", "NoToolbar", PartId + "_Custom_GroupName", "Chart Editors", PartId + "_Cache_DdlUnits", "Hourly"));

            // The posted toolbar type and group name are applied, and the print option posted as
            // "true" is set.
            Assert.Equal(OrgChart.eToolbarType.NoToolbar, page.Part.ToolbarType);
            Assert.Equal("Chart Editors", page.Part.GroupName);
            Assert.False(page.Part.EnableSearchWebpart);
            Assert.True(page.Part.EnablePrintwebpart);
        }

        [Fact]
        public void ToolPaneRefusesPrintingWithoutTheBrowserItNeeds()
        {
            Response edit = Run(new PartPage(), "default.aspx", "ToolPaneView=2", null);
            PartPage page = new PartPage();
            // The part starts with print off; the posted "true" is expected to be refused with the
            // print error message.
            page.Part.EnablePrintwebpart = false;

            string html = Run(page, "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply", PartId + "_Custom_EnablePrintwebpart", "true",
                PartId + "_Custom_ToolbarType", "FullToolbar", PartId + "_Cache_DdlUnits", "Hourly")).Html;

            Assert.Contains(Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_EnablePrint_ErrorMessage), html);
        }

        [Fact]
        public void ToolPaneRefusesALimitAbove1000AndShowsWhatWasPosted()
        {
            Response edit = Run(new PartPage(), "default.aspx", "ToolPaneView=2", null);
            PartPage page = new PartPage();

            // 2000 is over the limit of 1000. LimitUserCount stays "0", and the text box shows the
            // posted value again.
            string html = Run(page, "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply",
                PartId + "_LimitUsers_RadioButton_Group", "YesOption", PartId + "_LimitUsers_txtWidth", "2000",
                PartId + "RadioButton_Group", "NoOption", PartId + "_Cache_DdlUnits", "Hourly")).Html;

            Assert.Contains(Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_LimitUse_ErrorMessage), html);
            Assert.Equal("0", page.Part.LimitUserCount);
            Assert.Contains("value=\"2000\"", html);
        }

        [Fact]
        public void CachingToolPartDropsAllViewEntriesForDefaultViewCachingAndEverythingWhenOff()
        {
            // Cache keys of the form name_webpartId_number: this part's all-views entry, its
            // default-view entry, and another part's all-views entry that must survive.
            string allViews = ChartCacheVariables.StrCacheAllViews + "_" + PartId + "_2";
            string defaultView = ChartCacheVariables.StrCacheDefaultView + "_" + PartId + "_1";
            string otherPart = ChartCacheVariables.StrCacheAllViews + "_g_other_2";
            // Built only to have a value to put under the three keys.
            Chart chart = Chart.GetChart(false, PartId + "_" + GeneralConstants.ChartHiddenUserListNameForSplist, OrgChart_DAL.Enumeration.UserDataSource.List, PartId, new CacheConfiguration(), Url);
            foreach (string key in new[] { allViews, defaultView, otherPart })
            {
                // One hour of absolute expiry and no sliding expiry, so the entries are still
                // there when the tool pane applies.
                HttpRuntime.Cache.Insert(key, chart, null, DateTime.Now.AddHours(1), TimeSpan.Zero);
            }
            Response edit = Run(new PartPage(), "default.aspx", "ToolPaneView=2", null);

            Run(new PartPage(), "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply",
                PartId + "RadioButton_Group", "YesOption", PartId + "_Cache_DdlUnits", "Weekly", PartId + "_Cache_AllViews", "CacheDefault"));
            // With default-view caching chosen, only this part's all-views entry is dropped.
            Assert.Null(HttpRuntime.Cache[allViews]);
            Assert.NotNull(HttpRuntime.Cache[defaultView]);

            Run(new PartPage(), "default.aspx", "ToolPaneView=2", PostBack(edit, "ToolPane$apply", "Apply",
                PartId + "RadioButton_Group", "NoOption", PartId + "_Cache_DdlUnits", "Weekly"));
            // With caching off this part's default-view entry goes too, while the other part's
            // entry stays.
            Assert.Null(HttpRuntime.Cache[defaultView]);
            Assert.NotNull(HttpRuntime.Cache[otherPart]);
        }

        private class FailingChild : Control
        {
            protected override void Render(HtmlTextWriter writer)
            {
                // A message with markup, so the test can see whether LoggerWP encodes it.
                throw new InvalidOperationException("<b>broken</b>");
            }
        }

        [Fact]
        public void LoggerPartShowsAFailingChildsMessageEncodedWithoutTheStackTrace()
        {
            LoggerWP part = new LoggerWP();
            part.Controls.Add(new FailingChild());
            StringWriter html = new StringWriter();
            // Rendered directly, without a page, so the exception from the child's Render reaches
            // LoggerWP.
            part.RenderControl(new HtmlTextWriter(html));

            Assert.Contains("&lt;b&gt;broken&lt;/b&gt;", html.ToString());
            // The child's type name would appear in a stack trace, so its absence shows that no
            // trace was written.
            Assert.DoesNotContain("FailingChild", html.ToString());
        }
    }
}
