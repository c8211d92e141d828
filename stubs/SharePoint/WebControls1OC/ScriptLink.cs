// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.ScriptLink and CssLink: a script
// named by Name under the layouts folder (the AppRelativeTemplateSourceDirectory the caller
// sets, else /_layouts/<LCID>/), and a style sheet link to DefaultUrl.
namespace Microsoft.SharePoint.WebControls
{
    using System.Threading;
    using System.Web;
    using System.Web.UI;

    public partial class ScriptLink : Control
    {
        public string Language { get; set; }

        public string Name { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return;
            }
            string folder = AppRelativeTemplateSourceDirectory;
            if (string.IsNullOrEmpty(folder) || !folder.StartsWith("/"))
            {
                folder = "/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/";
            }
            writer.Write("<script type=\"text/javascript\" src=\"" + HttpUtility.HtmlAttributeEncode(folder + Name) + "\"></script>");
        }
    }

    public partial class CssLink : Control
    {
        public string DefaultUrl { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(DefaultUrl))
            {
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(DefaultUrl) + "\"/>");
            }
        }
    }
}
