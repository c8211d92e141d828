// Stand-in for SharePoint features. A feature definition is a folder holding feature.xml
// (<Feature Id Title Scope ReceiverAssembly ReceiverClass>) inside one of the FEATURES folders
// (FarmData.FeatureFolders: the folders listed in SHAREPOINT_FEATURES_PATH, then
// TEMPLATE/FEATURES in the setup folder); its DisplayName is the folder name, and its SolutionId that of the solution in
// the store whose package lists the folder. Activating a feature (SPFeatureCollection.Add, the
// stsadm stand-in, or a <Feature Id="..."/> listed under a <Site> or the <Farm> of the data file,
// activated the first time the farm loads it) records it as <Feature Id="..." Activated="true"/>
// and calls FeatureActivated on the receiver class,
// loaded by reflection from ReceiverAssembly (by its full name, else by its simple name from the
// loaded assemblies, the folders listed in SHAREPOINT_ASSEMBLY_PATH or the stand-in's folder).
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public enum SPFeatureScope
    {
        ScopeInvalid,
        Farm,
        WebApplication,
        Site,
        Web
    }

    public abstract partial class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public partial class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; internal set; }

        public SPFeatureDefinition Definition { get; internal set; }
    }

    public partial class SPFeatureDefinition
    {
        private readonly XElement xml;

        internal SPFeatureDefinition(string folder, XElement xml)
        {
            this.xml = xml;
            RootDirectory = folder;
            Id = new Guid(FarmData.Attr(xml, "Id"));
        }

        public Guid Id { get; private set; }

        public string RootDirectory { get; private set; }

        /// <summary>The feature's folder name.</summary>
        public string DisplayName { get { return Path.GetFileName(RootDirectory); } }

        public string Name { get { return DisplayName; } }

        public string ReceiverAssembly { get { return FarmData.Attr(xml, "ReceiverAssembly"); } }

        public string ReceiverClass { get { return FarmData.Attr(xml, "ReceiverClass"); } }

        public SPFeatureScope Scope
        {
            get
            {
                string scope = FarmData.Attr(xml, "Scope");
                return scope == null ? SPFeatureScope.Site : (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), scope, true);
            }
        }

        public Guid SolutionId
        {
            get
            {
                SPSolution solution = FarmData.Farm.Solutions.FirstOrDefault(s => s.FeatureFolders.Contains(DisplayName, StringComparer.OrdinalIgnoreCase));
                return solution == null ? Guid.Empty : solution.Id;
            }
        }

        /// <summary>Every feature.xml one level down in the FEATURES folders.</summary>
        internal static IEnumerable<SPFeatureDefinition> All
        {
            get
            {
                foreach (string root in FarmData.FeatureFolders)
                {
                    if (!Directory.Exists(root)) continue;
                    foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f))
                    {
                        string file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileName(f).Equals("feature.xml", StringComparison.OrdinalIgnoreCase));
                        if (file != null) yield return new SPFeatureDefinition(folder, XDocument.Load(file).Root);
                    }
                }
            }
        }

        public static SPFeatureDefinition Find(Guid id)
        {
            return All.FirstOrDefault(d => d.Id == id);
        }

        public static SPFeatureDefinition Find(string name)
        {
            return All.FirstOrDefault(d => d.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new instance of the receiver class, or null when the feature names none.</summary>
        internal SPFeatureReceiver CreateReceiver()
        {
            if (String.IsNullOrEmpty(ReceiverClass)) return null;
            Type type = Type.GetType(ReceiverClass + ", " + ReceiverAssembly, false);
            if (type == null)
            {
                Assembly assembly = LoadReceiverAssembly(new AssemblyName(ReceiverAssembly).Name);
                type = assembly.GetType(ReceiverClass, true);
            }
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }

        private static Assembly LoadReceiverAssembly(string name)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null) return loaded;
            foreach (string folder in FarmData.AssemblyFolders)
            {
                string file = Path.Combine(folder, name + ".dll");
                if (File.Exists(file)) return Assembly.LoadFrom(file);
            }
            throw new FileNotFoundException("The feature receiver assembly \"" + name + "\" was not found.");
        }
    }

    public partial class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition, object parent)
        {
            Definition = definition;
            Parent = parent;
        }

        public SPFeatureDefinition Definition { get; private set; }

        public Guid DefinitionId { get { return Definition.Id; } }

        public object Parent { get; private set; }
    }

    /// <summary>The features active on a site collection (its &lt;Site&gt;) or on the farm (the &lt;Farm&gt;).</summary>
    public partial class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly XElement xml;
        private readonly object parent;

        /// <summary>
        /// Set while a load calls again the receiver of a feature the data file records as Activated
        /// (what receivers write stays in memory, so each load rebuilds it): that call activates no
        /// feature, as SharePoint does not activate a feature again, so a deactivated dependency stays so.
        /// </summary>
        [ThreadStatic] private static bool reloading;

        internal SPFeatureCollection(XElement xml, object parent)
        {
            this.xml = xml;
            this.parent = parent;
        }

        private XElement Entry(Guid id)
        {
            return xml.Elements("Feature").FirstOrDefault(f => new Guid(FarmData.Attr(f, "Id")) == id);
        }

        public int Count { get { return xml.Elements("Feature").Count(); } }

        public SPFeature this[Guid featureId]
        {
            get
            {
                if (Entry(featureId) == null) return null;
                SPFeatureDefinition definition = SPFeatureDefinition.Find(featureId);
                return definition == null ? null : new SPFeature(definition, parent);
            }
        }

        public SPFeature Add(Guid featureId)
        {
            return Add(featureId, false);
        }

        /// <summary>
        /// Activates the feature: records it and calls its receiver; a receiver that throws leaves it inactive.
        /// Returns null, activating nothing, for a feature not active when called from a reloaded receiver.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeatureDefinition definition = SPFeatureDefinition.Find(featureId);
            if (definition == null)
            {
                throw new SPException("Feature '" + featureId + "' is not installed in this farm, and can not be added to this scope.");
            }
            bool active = Entry(featureId) != null;
            if (reloading && !active) return null;
            if (active && !force)
            {
                throw new SPException("Feature '" + definition.DisplayName + "' (ID: " + featureId + ") is already activated at scope '" + ScopeUrl + "'.");
            }
            if (!active) xml.Add(new XElement("Feature", new XAttribute("Id", featureId)));
            var feature = new SPFeature(definition, parent);
            try
            {
                Call(feature, r => r.FeatureActivated);
            }
            catch
            {
                if (!active) Entry(featureId).Remove();
                throw;
            }
            Entry(featureId).SetAttributeValue("Activated", "true");
            Persist(featureId);
            return feature;
        }

        public void Remove(Guid featureId)
        {
            Remove(featureId, false);
        }

        /// <summary>Deactivates the feature: calls its receiver's FeatureDeactivating, then forgets it.</summary>
        public void Remove(Guid featureId, bool force)
        {
            XElement entry = Entry(featureId);
            SPFeatureDefinition definition = SPFeatureDefinition.Find(featureId);
            if (entry == null && !force)
            {
                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            }
            if (definition != null && (entry != null || force))
            {
                try
                {
                    Call(new SPFeature(definition, parent), r => r.FeatureDeactivating);
                }
                catch
                {
                    if (!force) throw;
                }
            }
            if (entry != null) entry.Remove();
            Persist(featureId);
        }

        /// <summary>Writes back this feature only: another process may have changed the scope's others.</summary>
        private void Persist(Guid featureId)
        {
            FarmData.PersistChild(xml, "Feature", f => new Guid(FarmData.Attr(f, "Id")) == featureId);
        }

        private string ScopeUrl { get { return parent is SPSite ? ((SPSite)parent).Url : "Farm"; } }

        private static void Call(SPFeature feature, Func<SPFeatureReceiver, Action<SPFeatureReceiverProperties>> method)
        {
            SPFeatureReceiver receiver = feature.Definition.CreateReceiver();
            if (receiver != null)
            {
                method(receiver)(new SPFeatureReceiverProperties { Feature = feature, Definition = feature.Definition });
            }
        }

        /// <summary>
        /// At load: calls FeatureActivated for each feature the data file lists as active on the farm and on each site,
        /// and marks those not yet marked Activated (their first activation) in the data file.
        /// </summary>
        internal static void ActivateListed(SPFarm farm)
        {
            var scopes = new List<KeyValuePair<XElement, Func<object>>>();
            scopes.Add(new KeyValuePair<XElement, Func<object>>(farm.Xml, () => farm));
            foreach (SPWebApplication app in farm.AllWebApplications)
            {
                foreach (XElement site in app.Xml.Elements("Site"))
                {
                    string url = app.Url.TrimEnd('/') + "/" + (FarmData.Attr(site, "Url") ?? "/").Trim('/');
                    scopes.Add(new KeyValuePair<XElement, Func<object>>(site, () => new SPSite(url)));
                }
            }
            foreach (var scope in scopes)
            {
                bool marked = false;
                foreach (XElement entry in scope.Key.Elements("Feature").ToList())
                {
                    SPFeatureDefinition definition = SPFeatureDefinition.Find(new Guid(FarmData.Attr(entry, "Id")));
                    if (definition == null) continue;
                    reloading = FarmData.Attr(entry, "Activated") != null;
                    marked |= !reloading;
                    entry.SetAttributeValue("Activated", "true");
                    try
                    {
                        Call(new SPFeature(definition, scope.Value()), r => r.FeatureActivated);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Activating feature " + definition.DisplayName + " at load failed: " + ex.Message);
                    }
                    finally
                    {
                        reloading = false;
                    }
                }
                if (marked) FarmData.Persist(scope.Key, "Feature");
            }
        }

        public IEnumerator<SPFeature> GetEnumerator()
        {
            return xml.Elements("Feature").Select(f => this[new Guid(FarmData.Attr(f, "Id"))]).Where(f => f != null).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPSite
    {
        private SPFeatureCollection features;

        public SPFeatureCollection Features { get { return features ?? (features = new SPFeatureCollection(Xml, this)); } }
    }
}
