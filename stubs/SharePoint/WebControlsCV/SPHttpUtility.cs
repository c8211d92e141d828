// Stand-in for SharePoint's SPHttpUtility.UrlKeyValueEncode (Microsoft.SharePoint.Utilities): writes a
// URL query-string key or value percent-encoded (CysaVik's menu links pass page URLs this way).
namespace Microsoft.SharePoint.Utilities
{
    using System;
    using System.IO;

    public partial class SPHttpUtility
    {
        public static void UrlKeyValueEncode(string keyOrValueToEncode, TextWriter output)
        {
            if (!String.IsNullOrEmpty(keyOrValueToEncode)) output.Write(Uri.EscapeDataString(keyOrValueToEncode));
        }
    }
}
