// The products' timer jobs copy their resources into subfolders of App_GlobalResources
// (App_GlobalResources\CysaVik, \1OrgChart), and Mono's ASP.NET compiles only the .resx files
// directly in that folder into global resource classes. So the host's web.config names this factory
// (<globalization resourceProviderFactoryType>): a global resource class is read from the
// <classKey>[.<culture>].resx found anywhere under App_GlobalResources.
namespace OrgChart.Host
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Web;
    using System.Web.Compilation;

    public class GlobalResourceProviderFactory : ResourceProviderFactory
    {
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            return new GlobalResourceProvider(classKey);
        }

        /// <summary>Page-local resources: the host's pages have none.</summary>
        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return new GlobalResourceProvider(null);
        }
    }

    public class GlobalResourceProvider : IResourceProvider
    {
        private readonly string classKey;

        public GlobalResourceProvider(string classKey)
        {
            // Mono asks for the class by its generated name, Resources.<classKey>
            this.classKey = classKey != null && classKey.StartsWith("Resources.") ? classKey.Substring("Resources.".Length) : classKey;
        }

        /// <summary>The value for the culture, else its parent cultures', else the neutral file's.</summary>
        public object GetObject(string resourceKey, CultureInfo culture)
        {
            for (CultureInfo c = culture ?? CultureInfo.CurrentUICulture; ; c = c.Parent)
            {
                IDictionary values = Read(c.Name);
                if (values != null && values.Contains(resourceKey)) return values[resourceKey];
                if (c.Name.Length == 0) return null;
            }
        }

        public IResourceReader ResourceReader
        {
            get
            {
                string file = Find("");
                return file == null ? null : new ResXResourceReader(file);
            }
        }

        private static readonly Dictionary<string, KeyValuePair<DateTime, IDictionary>> cache = new Dictionary<string, KeyValuePair<DateTime, IDictionary>>();

        /// <summary>The values of the class's file for a culture (read again when the file changes).</summary>
        private IDictionary Read(string culture)
        {
            string file = Find(culture);
            if (file == null) return null;
            DateTime stamp = File.GetLastWriteTimeUtc(file);
            lock (cache)
            {
                KeyValuePair<DateTime, IDictionary> entry;
                if (cache.TryGetValue(file, out entry) && entry.Key == stamp) return entry.Value;
                var values = new Hashtable();
                using (var reader = new ResXResourceReader(file))
                {
                    foreach (DictionaryEntry e in reader) values[e.Key] = e.Value;
                }
                cache[file] = new KeyValuePair<DateTime, IDictionary>(stamp, values);
                return values;
            }
        }

        private string Find(string culture)
        {
            if (classKey == null) return null;
            string folder = HttpRuntime.AppDomainAppPath == null ? null : Path.Combine(HttpRuntime.AppDomainAppPath, "App_GlobalResources");
            if (folder == null || !Directory.Exists(folder)) return null;
            string name = classKey + (culture.Length == 0 ? "" : "." + culture) + ".resx";
            return Directory.GetFiles(folder, "*.resx", SearchOption.AllDirectories)
                .FirstOrDefault(f => String.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
