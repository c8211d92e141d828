using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>
    /// The CysaVik part's tool pane (?ToolPaneView=2) on a postback of its Apply button: the tool parts
    /// the part's GetToolParts gives, the settings tool part reading the posted fields by their IDs.
    /// </summary>
    public class ToolPartTests
    {
        private static ToolPane Apply(params string[] fields)
        {
            Farm.Load();
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            HttpContext context = Farm.Request("default.aspx", "ToolPaneView=2&WebPartID=" + Farm.WebPartId);
            NameValueCollection form = context.Request.Form;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, false, null);
            // the fields the tool pane's page posts besides the settings: the part's and the settings tool part's own
            form[part.ID + "$hdnSelectedNode_" + part.ID] = "";
            form["ToolPane$ctl01$hdnSearchState"] = "1";
            for (int i = 0; i + 1 < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
            Page page = Farm.Page();
            ToolPane pane = new ToolPane { ID = "ToolPane" };
            page.Controls.Add(part);
            page.Controls.Add(pane);
            // ASP.NET looks up the control of each posted field's name, which makes the controls that post them
            foreach (string name in form.AllKeys) page.FindControl(name);
            pane.Apply();
            return pane;
        }

        [Fact]
        public void ToolPaneAppliesTheChartSettingsAndShowsTheProductInformation()
        {
            ToolPane pane = Apply("chkShowToolBar", "on", "chkSaveAsImage", "on", "txtSearchResultPageSize", "25",
                "rblColorCode", "2", "txtQueryLength", "800", "txtCssLocation", "/Style/Chart.css");

            Assert.Null(pane.ErrorText);
            Settings settings = ((CysaVik)pane.SelectedWebPart).ChartSettings;
            Assert.True(settings.ShowToolBar && settings.SaveAsImage && !settings.EnablePrintOption);
            Assert.Equal(25, settings.SearchResultPageSize);
            Assert.Equal(PeopleCardComponent.PeopleCard, settings.StylableComponent);
            Assert.Equal(800, settings.QueryLengthLimit);
            Assert.Equal("/Style/Chart.css", settings.CssLocation);

            StringWriter info = new StringWriter();
            Assert.IsType<ProductInfoToolPart>(pane.ToolParts[0]);
            pane.ToolParts[0].RenderControl(new HtmlTextWriter(info));
            Assert.Matches(@"<legend>\s*Product Information\s*</legend>", info.ToString());
            Assert.Contains("CysaVik org chart web part.", info.ToString());
            Assert.Contains("No CysaVik licence was found.", info.ToString());
        }

        /// <summary>A value outside its rule is refused with the rule's message and changes no setting.</summary>
        [Theory]
        [InlineData("txtQueryLength", "499", "Query length (between 500 and 2000 characters)")]
        [InlineData("txtSearchResultPageSize", "-1", "The page size must be a number greater than zero.")]
        public void ValueOutsideItsRuleIsRefusedWithItsMessage(string field, string value, string message)
        {
            ToolPane pane = Apply("chkShowToolBar", "", field, value);

            Assert.Equal(message, pane.ErrorText);
            Assert.True(((CysaVik)pane.SelectedWebPart).ChartSettings.ShowToolBar);
        }
    }
}
