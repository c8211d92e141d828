// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.AspMenu, which is ASP.NET's own
// Menu with SharePoint's rendering; here it is ASP.NET's Menu as it is.
namespace Microsoft.SharePoint.WebControls
{
    public partial class AspMenu : System.Web.UI.WebControls.Menu { }
}
