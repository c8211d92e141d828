// Stand-in for SharePoint's solution store. A solution package (.wsp) here is a plain XML
// manifest, <Solution SolutionId="guid"> with optional <FeatureManifests><FeatureManifest
// Location="Folder\feature.xml"/></FeatureManifests> and <ApplicationResourceFiles/> (or an
// <Assembly DeploymentTarget="WebApplication"/>) when it holds web-application resources.
// The store lives in the data file as <Solution Id Name ContainsWebApplicationResource
// DeployedGlobally LastOperationResult LastOperationDetails> with <FeatureManifest Location> and
// <DeployedWebApplication Url> children. Deploy, Retract and Upgrade create a one-time job that
// does the work when the timer service runs it.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public enum SPSolutionOperationResult
    {
        NoOperationPerformed,
        DeploymentSucceeded,
        DeploymentFailed,
        RetractionSucceeded,
        RetractionFailed,
        DeploymentWarningsOccurred,
        RetractionWarningsOccurred,
        DeploymentSolutionValidatorFailed
    }

    public partial class SPPersistedObject
    {
        /// <summary>
        /// Uncache does nothing in this stub. In SharePoint it drops the object from the local
        /// object cache so that it is read again. Each SPSolution here reads through to its element
        /// in the farm's XML, so there is nothing to drop.
        /// </summary>
        public void Uncache() { }
    }

    public partial class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly SPFarm farm;

        internal SPSolutionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public int Count { get { return farm.Xml.Elements("Solution").Count(); } }

        public SPSolution this[Guid id]
        {
            get
            {
                XElement xml = farm.Xml.Elements("Solution").FirstOrDefault(s => new Guid(FarmData.Attr(s, "Id")) == id);
                return xml == null ? null : new SPSolution(farm, xml);
            }
        }

        public SPSolution this[string name]
        {
            get
            {
                XElement xml = farm.Xml.Elements("Solution").FirstOrDefault(s => String.Equals(FarmData.Attr(s, "Name"), name, StringComparison.OrdinalIgnoreCase));
                return xml == null ? null : new SPSolution(farm, xml);
            }
        }

        /// <summary>Adds a solution package to the store.</summary>
        public SPSolution Add(string path)
        {
            XElement manifest = SPSolution.ReadPackage(path);
            Guid id = new Guid(FarmData.Attr(manifest, "SolutionId"));
            string name = SPSolution.FileName(path).ToLowerInvariant();
            if (this[id] != null || this[name] != null)
            {
                throw new SPException("A solution with the same name \"" + name + "\" or id \"" + id + "\" already exists in the solution store.");
            }
            var xml = new XElement("Solution", new XAttribute("Id", id), new XAttribute("Name", name));
            SPSolution.SetContents(xml, manifest);
            farm.Xml.Add(xml);
            FarmData.Persist(farm.Xml, "Solution");
            return new SPSolution(farm, xml);
        }

        public IEnumerator<SPSolution> GetEnumerator()
        {
            return farm.Xml.Elements("Solution").Select(s => new SPSolution(farm, s)).ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPSolution : SPPersistedObject
    {
        private readonly SPFarm farm;
        internal readonly XElement Xml;

        internal SPSolution(SPFarm farm, XElement xml)
        {
            this.farm = farm;
            this.Xml = xml;
            base.Name = FarmData.Attr(xml, "Name");
            base.Id = new Guid(FarmData.Attr(xml, "Id"));
        }

        public Guid SolutionId { get { return Id; } }

        public bool ContainsWebApplicationResource { get { return FarmData.Attr(Xml, "ContainsWebApplicationResource") == "true"; } }

        public bool DeployedGlobally { get { return FarmData.Attr(Xml, "DeployedGlobally") == "true"; } }

        public bool Deployed { get { return DeployedGlobally || Xml.Elements("DeployedWebApplication").Any(); } }

        public Collection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                var list = new Collection<SPWebApplication>();
                foreach (XElement d in Xml.Elements("DeployedWebApplication"))
                {
                    SPWebApplication app = farm.FindWebApplication(FarmData.Attr(d, "Url"));
                    if (app != null) list.Add(app);
                }
                return list;
            }
        }

        /// <summary>The feature folder names the package holds.</summary>
        internal IEnumerable<string> FeatureFolders
        {
            get { return Xml.Elements("FeatureManifest").Select(f => FarmData.Attr(f, "Location").Replace('\\', '/').Split('/')[0]); }
        }

        internal SPSolutionJob Job
        {
            get { return farm.TimerService.JobDefinitions.OfType<SPSolutionJob>().FirstOrDefault(j => j.SolutionId == Id); }
        }

        public bool JobExists { get { return Job != null; } }

        public SPRunningJobStatus JobStatus
        {
            // The value is never Running or Failed here. It is Initialized while a job exists and
            // also before any operation. Once any operation has finished it is Succeeded, whatever
            // result was recorded. SharePoint reports the status of the solution's running job
            // instead.
            get { return JobExists ? SPRunningJobStatus.Initialized : (LastOperationResult == SPSolutionOperationResult.NoOperationPerformed ? SPRunningJobStatus.Initialized : SPRunningJobStatus.Succeeded); }
        }

        public SPSolutionOperationResult LastOperationResult
        {
            get
            {
                string value = FarmData.Attr(Xml, "LastOperationResult");
                return value == null ? SPSolutionOperationResult.NoOperationPerformed : (SPSolutionOperationResult)Enum.Parse(typeof(SPSolutionOperationResult), value);
            }
        }

        public string LastOperationDetails { get { return FarmData.Attr(Xml, "LastOperationDetails") ?? ""; } }

        public void Deploy(DateTime jobTime, bool globalInstallWPPackDlls, bool force)
        {
            Deploy(jobTime, globalInstallWPPackDlls, null, force);
        }

        /// <summary>Deploys to the web applications given, or globally when none are.</summary>
        public void Deploy(DateTime jobTime, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            // globalInstallWPPackDlls and force are ignored in this stub. In SharePoint the first
            // controls whether Web Part package assemblies go to the global assembly cache, and
            // force lets the deployment overwrite files already in place.
            var targets = webApplications == null ? new List<SPWebApplication>() : webApplications.ToList();
            if (targets.Count > 0 && !ContainsWebApplicationResource)
            {
                throw new SPException("This solution contains no resources scoped for a Web application and cannot be deployed to a particular Web application.");
            }
            if (targets.Count == 0 && ContainsWebApplicationResource)
            {
                throw new SPException("This solution contains resources scoped for a Web application and must be deployed to one or more Web applications.");
            }
            // The job only records the targets in the data file and copies no files. SharePoint
            // lays the package's features, assemblies and resources out on every server when it
            // deploys. Retract and Upgrade likewise only edit the record.
            Schedule("Deploy", jobTime, () =>
            {
                if (targets.Count == 0) Xml.SetAttributeValue("DeployedGlobally", "true");
                foreach (SPWebApplication app in targets)
                {
                    if (!DeployedWebApplications.Contains(app)) Xml.Add(new XElement("DeployedWebApplication", new XAttribute("Url", app.Url)));
                }
                return Finish(SPSolutionOperationResult.DeploymentSucceeded, "The solution was successfully deployed.");
            });
        }

        public void Retract(DateTime jobTime)
        {
            Retract(jobTime, null);
        }

        /// <summary>Retracts from the web applications given, or from everywhere when none are.</summary>
        public void Retract(DateTime jobTime, Collection<SPWebApplication> webApplications)
        {
            var targets = webApplications == null ? new List<SPWebApplication>() : webApplications.ToList();
            Schedule("Retract", jobTime, () =>
            {
                if (targets.Count == 0)
                {
                    Xml.SetAttributeValue("DeployedGlobally", null);
                    Xml.Elements("DeployedWebApplication").Remove();
                }
                foreach (SPWebApplication app in targets)
                {
                    Xml.Elements("DeployedWebApplication").Where(d => FarmData.Attr(d, "Url") == app.Url).Remove();
                }
                return Finish(SPSolutionOperationResult.RetractionSucceeded, "The solution was successfully retracted.");
            });
        }

        /// <summary>Replaces the package with a newer one of the same solution id, where it is deployed.</summary>
        public void Upgrade(string path, DateTime jobTime)
        {
            XElement manifest = ReadPackage(path);
            if (new Guid(FarmData.Attr(manifest, "SolutionId")) != Id)
            {
                throw new SPException("The solution package \"" + FileName(path) + "\" is not an upgrade of solution \"" + Name + "\": its id differs.");
            }
            if (!Deployed)
            {
                throw new SPException("The solution \"" + Name + "\" is not deployed, so it cannot be upgraded.");
            }
            Schedule("Upgrade", jobTime, () =>
            {
                SetContents(Xml, manifest);
                return Finish(SPSolutionOperationResult.DeploymentSucceeded, "The solution was successfully upgraded.");
            });
        }

        /// <summary>Removes the solution from the store; it must be retracted first.</summary>
        public override void Delete()
        {
            if (Deployed)
            {
                throw new SPException("The solution \"" + Name + "\" is deployed and cannot be removed. Retract it first.");
            }
            Xml.Remove();
            FarmData.Persist(farm.Xml, "Solution");
        }

        private bool Finish(SPSolutionOperationResult result, string details)
        {
            Xml.SetAttributeValue("LastOperationResult", result);
            Xml.SetAttributeValue("LastOperationDetails", farm.LocalServer.Address + " : " + details);
            FarmData.Persist(farm.Xml, "Solution");
            return true;
        }

        private void Schedule(string operation, DateTime jobTime, Func<bool> work)
        {
            if (JobExists)
            {
                throw new SPException("A deployment or retraction is already under way for the solution \"" + Name + "\".");
            }
            new SPSolutionJob(this, operation, work) { Schedule = new SPOneTimeSchedule(jobTime) }.Update();
        }

        internal static string FileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>Reads a package's manifest; anything that is not one is refused.</summary>
        internal static XElement ReadPackage(string path)
        {
            string file = path;
            if (!File.Exists(file)) file = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(file)) throw new FileNotFoundException("The solution package \"" + path + "\" was not found.", path);
            XElement manifest;
            try
            {
                manifest = XDocument.Load(file).Root;
            }
            catch (System.Xml.XmlException ex)
            {
                throw new SPException("\"" + FileName(path) + "\" is not a valid solution package.", ex);
            }
            Guid id;
            if (manifest.Name.LocalName != "Solution" || !Guid.TryParse(FarmData.Attr(manifest, "SolutionId") ?? "", out id))
            {
                throw new SPException("\"" + FileName(path) + "\" is not a valid solution package: its manifest has no SolutionId.");
            }
            return manifest;
        }

        internal static void SetContents(XElement xml, XElement manifest)
        {
            bool webApplicationResources = manifest.Descendants().Any(e => e.Name.LocalName == "ApplicationResourceFiles"
                || (e.Name.LocalName == "Assembly" && FarmData.Attr(e, "DeploymentTarget") == "WebApplication"));
            xml.SetAttributeValue("ContainsWebApplicationResource", webApplicationResources ? "true" : "false");
            xml.Elements("FeatureManifest").Remove();
            foreach (XElement f in manifest.Descendants().Where(e => e.Name.LocalName == "FeatureManifest"))
            {
                xml.Add(new XElement("FeatureManifest", new XAttribute("Location", FarmData.Attr(f, "Location"))));
            }
        }
    }

    /// <summary>The one-time job a solution operation runs through.</summary>
    internal class SPSolutionJob : SPJobDefinition
    {
        private readonly Func<bool> work;

        internal SPSolutionJob(SPSolution solution, string operation, Func<bool> work)
            : base("solution-" + operation.ToLowerInvariant() + "-" + solution.Name, FarmData.Farm.TimerService, null, SPJobLockType.None)
        {
            SolutionId = solution.Id;
            Title = "Windows SharePoint Services Solution " + operation + " for \"" + solution.Name + "\"";
            this.work = work;
        }

        internal Guid SolutionId { get; private set; }

        public override void Execute(Guid targetInstanceId)
        {
            work();
        }
    }
}
