// Stand-in for SharePoint's page-head controls (Microsoft.SharePoint.WebControls.ScriptLink, CssLink,
// EncodedLiteral): a script tag for a file under the AppRelativeTemplateSourceDirectory the caller sets,
// else /_layouts/<LCID>/ (1033 for the invariant culture) or the given path, a style link,
// and a literal that HTML-encodes its text.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class ScriptLink : Control
    {
        public ScriptLink()
        {
            Localizable = true;
        }

        public string Name { get; set; }
        public string Language { get; set; }
        public bool Localizable { get; set; }
        public bool Defer { get; set; }

        /// <summary>The URL a script name stands for: a name without a folder lives under /_layouts/[LCID/].</summary>
        public static string ScriptUrl(string name, bool localizable)
        {
            if (String.IsNullOrEmpty(name) || name.StartsWith("/", StringComparison.Ordinal) || name.Contains("://")) return name;
            int lcid = Thread.CurrentThread.CurrentUICulture.LCID;
            return "/_layouts/" + (localizable ? (lcid == 127 ? 1033 : lcid) + "/" : "") + name;
        }

        public static void Register(Page page, string name, bool localizable)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), name, ScriptUrl(name, localizable));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (String.IsNullOrEmpty(Name)) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            string folder = AppRelativeTemplateSourceDirectory;
            writer.AddAttribute(HtmlTextWriterAttribute.Src, folder != null && folder.StartsWith("/") ? folder + Name : ScriptUrl(Name, Localizable));
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.RenderEndTag();
        }
    }

    public partial class CssLink : Control
    {
        public string DefaultUrl { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Rel, "stylesheet");
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
            writer.AddAttribute(HtmlTextWriterAttribute.Href, String.IsNullOrEmpty(DefaultUrl) ? "/_layouts/1033/styles/core.css" : DefaultUrl);
            writer.RenderBeginTag(HtmlTextWriterTag.Link);
            writer.RenderEndTag();
        }
    }

    public partial class EncodedLiteral : Literal
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Text));
        }
    }
}
