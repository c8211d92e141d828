/*
 * Runs ASP.NET pages in-process by feeding them a hand-built worker request and capturing the
 * bytes they write. Run wraps the request in an HttpContext, optionally attaches a session, makes
 * the context current and lets the page process it. PostBack turns a previous response's hidden
 * fields plus extra name/value pairs into the next form, so a test can chain a GET and a POST as a
 * browser would. MakeControls gives a page built without markup the control fields its code
 * expects. The nested Request derives verb, headers and body from the form, either URL-encoded or
 * multipart with one file.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Webpart.Tests
{
    /// <summary>
    /// Pages run through ASP.NET in this process, as the host runs them, on a request to
    /// 127.0.0.1:8090 (also linked into CysaVikUI.Tests).
    /// </summary>
    public static class PageRequest
    {
        /// <summary>Runs the page for a GET (form null) or a POST of the form; returns the response.</summary>
        public static Response Run(Page page, string path, string query, IDictionary<string, string> form, HttpSessionStateContainer session = null, string fileField = null, string file = null)
        {
            // The body is built here: from the form alone, or from the form plus the file when
            // fileField is given.
            Request request = new Request(path, query, form, fileField, file);
            HttpContext context = new HttpContext(request);
            // The page sees a Session only when one is passed; passing the same container to
            // several runs keeps state between them.
            if (session != null) SessionStateUtility.AddHttpSessionStateToContext(context, session);
            // Set before ProcessRequest so code reading HttpContext.Current during the page sees
            // this request; it stays set after Run returns.
            HttpContext.Current = context;
            try
            {
                ((IHttpHandler)page).ProcessRequest(context);
            }
            catch (System.Threading.ThreadAbortException)
            {
                System.Threading.Thread.ResetAbort();   // Response.Redirect / Response.End
            }
            // Flushing pushes buffered output through SendResponseFromMemory into Body before Body
            // is copied.
            context.Response.Flush();
            // Body gets only what goes through SendResponseFromMemory; status and headers stay in
            // Context.Response.
            return new Response { Body = request.Body.ToArray(), Context = context };
        }

        /// <summary>A postback of what a page sent: its hidden fields plus the given fields.</summary>
        public static Dictionary<string, string> PostBack(Response previous, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only double-quoted type="hidden" inputs match; name and value are searched for
            // separately, so attribute order inside the tag does not matter.
            foreach (Match m in Regex.Matches(previous.Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                Match name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
                // Values are HTML-decoded back to what the page encoded; an input without a value
                // posts as empty, and one without a name is skipped.
                if (name.Success) form[name.Groups[1].Value] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : "";
            }
            // The fields come as name, value pairs, so PostBack(r, "TxtName", "Contoso") sets
            // TxtName; a trailing name without a value is ignored, and a given field replaces a
            // hidden one of the same name.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            return form;
        }

        /// <summary>Makes every control field of the page with its field name as ID, inside a form.</summary>
        public static void MakeControls(Page page)
        {
            // Controls go inside a server form so that postback processing finds them.
            HtmlForm form = new HtmlForm { ID = "form" };
            page.Controls.Add(form);
            // Reads the fields declared on the page's base type, not on its runtime type.
            foreach (FieldInfo field in page.GetType().BaseType.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (typeof(Control).IsAssignableFrom(field.FieldType))
                {
                    // Each control comes from its parameterless constructor and takes its field
                    // name as ID, so posted names line up with the fields.
                    Control control = (Control)System.Activator.CreateInstance(field.FieldType);
                    control.ID = field.Name;
                    field.SetValue(page, control);
                    form.Controls.Add(control);
                }
            }
        }

        /// <summary>
        /// Worker request whose verb, headers and body come from the form it is given; output bytes
        /// collect in Body.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            public readonly MemoryStream Body = new MemoryStream();
            /// <summary>
            /// Separates the parts of a multipart body and is repeated in its Content-Type header.
            /// </summary>
            private const string Boundary = "----webpart-tests";
            /// <summary>
            /// Null for a GET; otherwise the whole request body.
            /// </summary>
            private readonly byte[] form;
            private readonly bool multipart;

            /// <summary>
            /// A null query becomes empty; output is captured through SendResponseFromMemory, so
            /// the writer given to the base is TextWriter.Null.
            /// </summary>
            public Request(string path, string query, IDictionary<string, string> fields, string fileField, string file) : base(path, query ?? "", TextWriter.Null)
            {
                if (fileField != null)
                {
                    // a form with a file, as a browser uploads it
                    StringBuilder text = new StringBuilder();
                    foreach (KeyValuePair<string, string> field in fields)
                    {
                        // Each part is a boundary line, a Content-Disposition header with the
                        // field name, a blank line and the value.
                        text.Append("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                    }
                    // The file part comes last, always named views.1vd, followed by the closing
                    // boundary with its trailing dashes.
                    text.Append("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"views.1vd\"\r\n"
                        + "Content-Type: application/octet-stream\r\n\r\n" + file + "\r\n--" + Boundary + "--\r\n");
                    form = Encoding.UTF8.GetBytes(text.ToString());
                    multipart = true;
                }
                else if (fields != null)
                {
                    StringBuilder text = new StringBuilder();
                    foreach (KeyValuePair<string, string> field in fields)
                    {
                        // Keys and values are URL-encoded and joined with &, so a field a with
                        // value "x y" becomes "a=x+y".
                        text.Append(text.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
                    }
                    form = Encoding.UTF8.GetBytes(text.ToString());
                }
            }

            public override string GetServerName() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 8090; }
            /// <summary>
            /// Any form, even an empty one, makes the request a POST.
            /// </summary>
            public override string GetHttpVerbName() { return form == null ? "GET" : "POST"; }
            public override byte[] GetPreloadedEntityBody() { return form; }
            /// <summary>
            /// The whole body is in GetPreloadedEntityBody, so ASP.NET never asks to read more.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override void SendResponseFromMemory(byte[] data, int length) { Body.Write(data, 0, length); }

            public override string GetKnownRequestHeader(int index)
            {
                // Content type and length are reported only for a POST, matching the body built
                // above; other headers come from the base class.
                if (form != null && index == HeaderContentType) return multipart ? "multipart/form-data; boundary=" + Boundary : "application/x-www-form-urlencoded";
                if (form != null && index == HeaderContentLength) return form.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }

    public class Response
    {
        public byte[] Body;
        public HttpContext Context;

        /// <summary>
        /// The response body decoded as UTF-8.
        /// </summary>
        public string Html { get { return Encoding.UTF8.GetString(Body); } }

        /// <summary>
        /// The address set by Response.Redirect, read from the context after the run.
        /// </summary>
        public string RedirectedTo { get { return Context.Response.RedirectLocation; } }
    }
}
