// Stand-in for SharePoint's Microsoft.SharePoint.SPWeb, the member the OrgChart web part adds:
// the URL of the web's theme style sheet (the <Web ThemeCssUrl="..."> attribute of the farm data
// file; empty when the web has no theme).
namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.Administration;

    public partial class SPWeb
    {
        public string ThemeCssUrl
        {
            get { return FarmData.Attr(Xml, "ThemeCssUrl") ?? string.Empty; }
        }
    }
}
