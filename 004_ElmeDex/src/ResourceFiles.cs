using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Base of the steps that copy and delete the licence manager's resource files.
    /// </summary>
    abstract class ResourceFiles : Command
    {
        /// <summary>The resource files shipped in the licence manager's feature folder.</summary>
        protected static string SourceFolder
        {
            get { return Constants.LicenseManagerFeaturePath + "\\" + Constants.SyviTraResources; }
        }

        /// <summary>App_GlobalResources of Central Administration's default zone.</summary>
        protected static string GlobalResourcesFolder()
        {
            SPWebApplication centralAdmin = GetCentralAdminWebApp();
            return Path.Combine(centralAdmin.GetIisSettingsWithFallback(SPUrlZone.Default).Path.FullName, "App_GlobalResources");
        }

        /// <summary>Deletes the copied files; files that are not there are skipped.</summary>
        protected static void DeleteFiles()
        {
            string target = GlobalResourcesFolder();
            if (!Directory.Exists(SourceFolder)) return;
            foreach (string file in Directory.GetFiles(SourceFolder))
            {
                string copy = Path.Combine(target, Path.GetFileName(file));
                if (File.Exists(copy)) File.Delete(copy);
            }
        }
    }
}
