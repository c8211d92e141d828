using System.IO;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    /// <summary>
    /// Copies the licence manager's resource files (the SyviTraResources folder of its feature)
    /// into Central Administration's App_GlobalResources. The update variant (true) overwrites
    /// them in place and keeps them on rollback; the install variant removes them on rollback.
    /// </summary>
    class ADDResourceFiles : ResourceFiles
    {
        private readonly bool update;

        internal ADDResourceFiles() : this(false) { }

        internal ADDResourceFiles(bool update)
        {
            this.update = update;
        }

        internal override bool Execute()
        {
            string target = GlobalResourcesFolder();
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(SourceFolder))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            return true;
        }

        internal override bool Rollback()
        {
            if (!update)
            {
                DeleteFiles();
            }
            return true;
        }
    }
}
