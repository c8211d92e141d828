// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.SPControl: the web and site of the
// current request, as SPContext holds them.
namespace Microsoft.SharePoint.WebControls
{
    using System.Web;

    public partial class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            return SPContext.Current.Site;
        }
    }
}
