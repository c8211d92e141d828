/*
 * Renders the fixed text "Test Config" after its child controls. CreateChildControls adds none, so
 * that text is all the part ever shows.
 */
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
namespace OrgChart_Webpart
{
    [System.Xml.Serialization.XmlRoot(Namespace="OrgChart_Webpart")]
    public class ConfigTest : WebPart
    {
        protected override void CreateChildControls()
        {
        }
        protected override void RenderContents(HtmlTextWriter output)
        {
            this.RenderChildren(output);
            output.Write("Test Config");
        }
    }
}
