// Stand-in for SharePoint's Microsoft.SharePoint.Utilities.SPUtility, SPHttpUtility and SPEncode
// (the members the products call). The SharePoint setup folder (the "12 hive") is the folder the
// farm data file names in <Farm SetupPath="...">, relative to the data file; folder names in it are
// matched without regard to case, as on Windows.
namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Microsoft.SharePoint.Administration;

    public partial class SPUtility
    {
        /// <summary>The setup folder joined with a relative path such as "template\features".</summary>
        public static string GetGenericSetupPath(string strRelPath)
        {
            string path = FarmData.SetupPath;
            foreach (string part in (strRelPath ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(path, part);
                if (!Directory.Exists(next) && !File.Exists(next) && Directory.Exists(path))
                {
                    string match = Directory.GetFileSystemEntries(path)
                        .FirstOrDefault(e => String.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                    if (match != null) next = match;
                }
                path = next;
            }
            return path;
        }

        /// <summary>The request URL as the farm's alternate access mapping gives it: unchanged here.</summary>
        public static Uri AlternateServerUrlFromHttpRequestUrl(Uri uri)
        {
            return uri;
        }

        public static void TransferToErrorPage(string message)
        {
            throw new SPException(message);
        }
    }

    public partial class SPHttpUtility
    {
        public static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            return keyOrValueToEncode == null ? null : HttpUtility.UrlEncode(keyOrValueToEncode);
        }

        /// <summary>Escapes a string for use inside a JavaScript string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in scriptLiteralToEncode)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < ' ' || c == '<' || c == '>' || c == '&' || c > '~')
                {
                    sb.AppendFormat("\\u{0:X4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

    public partial class SPEncode
    {
        public static string HtmlEncode(string s)
        {
            return HttpUtility.HtmlEncode(s);
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.IO;

    public static partial class FarmData
    {
        /// <summary>SharePoint's setup folder (the "12 hive"): the data file's SetupPath attribute, default "12".</summary>
        public static string SetupPath
        {
            get { return ResolveFolder(Attr(Farm.Xml, "SetupPath") ?? "12"); }
        }
    }
}
