// Stand-in for the administration side of a SharePoint web application: its IIS settings (one
// Default zone whose path is the web application's Folder from the data file), its timer jobs,
// its property bag and its web.config modifications, which ApplyWebConfigModifications writes
// into <Folder>/web.config for real. The modifications are kept in the data file as
// <WebConfigModification> elements, and the ones last written as <AppliedWebConfigModification>,
// so that a modification removed later is taken out of web.config again.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public partial class SPIisSettings
    {
        internal SPIisSettings(string folder)
        {
            Path = new DirectoryInfo(folder);
        }

        public DirectoryInfo Path { get; set; }
    }

    public partial class SPWebApplication
    {
        private Collection<SPWebConfigModification> webConfigModifications;

        public string DisplayName { get { return Name; } }

        public override SPFarm Farm { get { return FarmData.Farm; } }

        public Dictionary<SPUrlZone, SPIisSettings> IisSettings
        {
            // Builds a dictionary with the Default zone only, so other zones fall back to it in
            // GetIisSettingsWithFallback. In SharePoint there is one entry for each zone the web
            // application is extended to, each with its own path.
            get { return new Dictionary<SPUrlZone, SPIisSettings> { { SPUrlZone.Default, new SPIisSettings(Folder) } }; }
        }

        public SPIisSettings GetIisSettingsWithFallback(SPUrlZone zone)
        {
            SPIisSettings settings;
            return IisSettings.TryGetValue(zone, out settings) ? settings : IisSettings[SPUrlZone.Default];
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            // The zone is ignored: every zone gives the web application's Url. SharePoint answers
            // with the alternate access mapping URL of the zone asked for.
            return new Uri(Url);
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(Farm, j => j.WebApplication == this); }
        }

        public SPWebService WebService
        {
            get { return IsAdministrationWebApplication ? Farm.AdministrationService : Farm.ContentService; }
        }

        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get
            {
                if (webConfigModifications == null)
                {
                    webConfigModifications = new Collection<SPWebConfigModification>();
                    foreach (XElement m in Xml.Elements("WebConfigModification")) webConfigModifications.Add(SPWebConfigModification.FromXml(m));
                }
                return webConfigModifications;
            }
        }

        /// <summary>Saves the property bag and the web.config modifications into the data file.</summary>
        public override void Update()
        {
            SPFarm.SaveProperties(this, Xml);
            if (webConfigModifications != null)
            {
                Xml.Elements("WebConfigModification").Remove();
                foreach (SPWebConfigModification m in webConfigModifications) Xml.Add(m.ToXml("WebConfigModification"));
                FarmData.Persist(Xml, "WebConfigModification");
            }
        }

        /// <summary>The web.config SharePoint writes when it creates a web application (the parts the code edits).</summary>
        internal const string DefaultWebConfig =
            "<configuration><configSections /><system.web><httpHandlers /><httpModules /><trust level=\"WSS_Minimal\" />"
            + "<pages enableSessionState=\"false\"><controls /></pages><compilation><assemblies /></compilation></system.web>"
            + "<runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\" /></runtime></configuration>";

        /// <summary>
        /// Takes out of web.config what was written before and is no longer wanted, then ensures
        /// every modification in the order given (Sequence first).
        /// </summary>
        internal void ApplyWebConfigModifications()
        {
            List<SPWebConfigModification> wanted = WebConfigModifications.OrderBy(m => m.Sequence).ToList();
            List<SPWebConfigModification> applied = Xml.Elements("AppliedWebConfigModification").Select(SPWebConfigModification.FromXml).ToList();
            string file = System.IO.Path.Combine(Folder, "web.config");
            var doc = new XmlDocument { PreserveWhitespace = true };
            if (File.Exists(file)) doc.Load(file);
            else doc.LoadXml(DefaultWebConfig);

            foreach (SPWebConfigModification old in applied)
            {
                if (!wanted.Any(m => m.SameAs(old))) old.Remove(doc);
            }
            foreach (SPWebConfigModification m in wanted) m.Ensure(doc);

            Directory.CreateDirectory(Folder);
            // Writes the single web.config under Folder at once, in this process. SharePoint
            // applies web.config modifications on every front-end web server of the farm through a
            // timer job.
            doc.Save(file);
            Xml.Elements("AppliedWebConfigModification").Remove();
            foreach (SPWebConfigModification m in wanted) Xml.Add(m.ToXml("AppliedWebConfigModification"));
            FarmData.Persist(Xml, "AppliedWebConfigModification");
        }
    }

    public partial class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection
        }

        public SPWebConfigModification() { }

        public SPWebConfigModification(string name, string xpath)
        {
            Name = name;
            Path = xpath;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }

        internal bool SameAs(SPWebConfigModification other)
        {
            return Name == other.Name && Path == other.Path && Owner == other.Owner && Type == other.Type && Value == other.Value;
        }

        private XmlNode Parent(XmlDocument doc)
        {
            XmlNode parent = doc.SelectSingleNode(Path);
            if (parent == null)
            {
                throw new SPException("Failed to apply a web.config modification: the path \"" + Path + "\" selects no node.");
            }
            return parent;
        }

        /// <summary>EnsureChildNode/EnsureSection: add Value under Path unless Name finds a node there; EnsureAttribute: set it.</summary>
        internal void Ensure(XmlDocument doc)
        {
            XmlNode parent = Parent(doc);
            if (Type == SPWebConfigModificationType.EnsureAttribute)
            {
                ((XmlElement)parent).SetAttribute(Name, Value);
            }
            else if (parent.SelectSingleNode(Name) == null)
            {
                XmlDocumentFragment fragment = doc.CreateDocumentFragment();
                fragment.InnerXml = Value;
                parent.AppendChild(fragment);
            }
        }

        /// <summary>Undoes Ensure; sections, once written, stay (as in SharePoint).</summary>
        internal void Remove(XmlDocument doc)
        {
            XmlNode parent = doc.SelectSingleNode(Path);
            if (parent == null || Type == SPWebConfigModificationType.EnsureSection) return;
            if (Type == SPWebConfigModificationType.EnsureAttribute)
            {
                ((XmlElement)parent).RemoveAttribute(Name);
                return;
            }
            XmlNode node = parent.SelectSingleNode(Name);
            if (node != null) parent.RemoveChild(node);
        }

        internal XElement ToXml(string elementName)
        {
            return new XElement(elementName,
                new XAttribute("Name", Name ?? ""), new XAttribute("Path", Path ?? ""), new XAttribute("Owner", Owner ?? ""),
                new XAttribute("Sequence", Sequence), new XAttribute("Type", Type), new XAttribute("Value", Value ?? ""));
        }

        internal static SPWebConfigModification FromXml(XElement m)
        {
            return new SPWebConfigModification(FarmData.Attr(m, "Name"), FarmData.Attr(m, "Path"))
            {
                Owner = FarmData.Attr(m, "Owner"),
                Sequence = UInt32.Parse(FarmData.Attr(m, "Sequence") ?? "0"),
                Type = (SPWebConfigModificationType)Enum.Parse(typeof(SPWebConfigModificationType), FarmData.Attr(m, "Type") ?? "EnsureChildNode"),
                Value = FarmData.Attr(m, "Value")
            };
        }
    }
}
