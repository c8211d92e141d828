// Stand-in for SharePoint's SPUtility (the installer's part: the setup folder, the "12 hive").
// The hive is the folder two levels above the first FEATURES folder (…/12/TEMPLATE/FEATURES),
// so GetGenericSetupPath("template\\features") is that FEATURES folder under MONO_IOMAP=all.
namespace Microsoft.SharePoint.Utilities
{
    using System.IO;
    using Microsoft.SharePoint.Administration;

    public static partial class SPUtility
    {
        public static string GetGenericSetupPath(string strSubdir)
        {
            string hive = Path.GetDirectoryName(Path.GetDirectoryName(FarmData.FeatureFolders[0].TrimEnd('/')));
            return hive + "\\" + strSubdir;
        }
    }
}
