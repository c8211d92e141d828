// Stand-in for SharePoint's configuration database: what the administration object model
// changes (solution store, farm and web-application property bags, web.config modifications,
// activated features, removed lists and files) is written back into the farm data file, so a later process (the stsadm
// stand-in, a second installer run) sees it. Only those elements are rewritten; everything else
// the code changes stays in memory for its process.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public static partial class FarmData
    {
        /// <summary>Folders holding feature folders (each with its feature.xml), separated by the path separator.</summary>
        public const string FeaturesVariable = "SHAREPOINT_FEATURES_PATH";

        /// <summary>Extra folders where feature receiver assemblies are looked for.</summary>
        public const string AssembliesVariable = "SHAREPOINT_ASSEMBLY_PATH";

        private static readonly bool administrationHooked = HookAdministration();

        private static bool HookAdministration()
        {
            SPFarm.LoadedHandlers.Add(f => f.LoadAdministration());
            return true;
        }

        /// <summary>
        /// The FEATURES folders: those listed in SHAREPOINT_FEATURES_PATH (the products' own, e.g.
        /// 006's src/_12/TEMPLATE/FEATURES), then TEMPLATE/FEATURES in the setup folder.
        /// </summary>
        public static IList<string> FeatureFolders
        {
            get
            {
                var folders = Folders(FeaturesVariable);
                folders.Add(Path.Combine(Path.Combine(SetupPath, "TEMPLATE"), "FEATURES"));
                return folders;
            }
        }

        /// <summary>SHAREPOINT_ASSEMBLY_PATH's folders, then the stand-in's own folder.</summary>
        internal static IList<string> AssemblyFolders
        {
            get
            {
                var folders = Folders(AssembliesVariable);
                folders.Add(AppDomain.CurrentDomain.BaseDirectory);
                return folders;
            }
        }

        private static List<string> Folders(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable) ?? "";
            return value.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => Path.GetFullPath(p)).ToList();
        }

        /// <summary>
        /// Writes the children named <paramref name="childName"/> of a live element into the data
        /// file on disk, in place of the file's own, leaving the rest of the file as it is there.
        /// </summary>
        internal static void Persist(XElement live, string childName)
        {
            PersistChild(live, childName, c => true);
        }

        /// <summary>
        /// Writes the children of a live element that <paramref name="match"/> picks (or their absence)
        /// into the data file, leaving the file's other children as they are there: another process
        /// (the stsadm stand-in) may have changed those since this one read them.
        /// </summary>
        internal static void PersistChild(XElement live, string childName, Func<XElement, bool> match)
        {
            lock (sync)
            {
                XDocument file = XDocument.Load(FilePath);
                XElement target = InFile(file.Root, live);
                if (target == null) return;
                target.Elements(childName).Where(match).Remove();
                target.Add(live.Elements(childName).Where(match).Select(c => new XElement(c)));
                // written beside it and moved over it, so a process stopped mid-write (an ASP.NET
                // restart aborts its threads) leaves the file whole
                string temp = FilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    file.Save(temp);
                    File.Replace(temp, FilePath, null);
                    stamp = File.GetLastWriteTimeUtc(FilePath);
                }
                finally
                {
                    File.Delete(temp);
                }
            }
        }

        /// <summary>The element of a loaded data file that stands where a live element stands in its own.</summary>
        private static XElement InFile(XElement root, XElement live)
        {
            if (live.Parent == null) return root;
            XElement parent = InFile(root, live.Parent);
            return parent == null ? null : parent.Elements(live.Name).ElementAtOrDefault(live.ElementsBeforeSelf(live.Name).Count());
        }

        /// <summary>
        /// Removes a live element, and from the data file the one it stands for: its parent's child
        /// there with its name and the same <paramref name="key"/> value (a list by Title, a file by
        /// Url). What the process holds only in memory stays unsaved.
        /// </summary>
        internal static void PersistRemoval(XElement live, string key)
        {
            XElement parent = live.Parent;
            string value = Attr(live, key);
            live.Remove();
            PersistChild(parent, live.Name.LocalName, e => String.Equals(Attr(e, key), value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
