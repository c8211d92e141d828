// Stand-in for SharePoint's farm administration: the solution store, the timer service, the
// farm's servers and services, and the farm property bag (kept in the data file as
// <Property Name="..." [Type="Version|WebApplications"]>value</Property> under <Farm>).
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    public partial class SPFarm
    {
        internal readonly List<SPJobDefinition> Jobs = new List<SPJobDefinition>();
        private SPSolutionCollection solutions;
        private SPTimerService timerService;
        private SPWebService contentService;
        private SPWebService administrationService;
        private SPServer server;

        public SPSolutionCollection Solutions { get { return solutions ?? (solutions = new SPSolutionCollection(this)); } }

        public SPTimerService TimerService { get { return timerService ?? (timerService = new SPTimerService(this)); } }

        /// <summary>One server: this machine.</summary>
        public SPServerCollection Servers { get { return new SPServerCollection { LocalServer }; } }

        internal SPServer LocalServer { get { return server ?? (server = new SPServer(Environment.MachineName)); } }

        public SPServiceCollection Services
        {
            // Only the timer, content and administration services are listed in this stub, whereas
            // SharePoint's farm service collection holds every service installed in the farm.
            get { return new SPServiceCollection { TimerService, ContentService, AdministrationService }; }
        }

        internal SPWebService ContentService { get { return contentService ?? (contentService = new SPWebService(this, false)); } }

        internal SPWebService AdministrationService { get { return administrationService ?? (administrationService = new SPWebService(this, true)); } }

        /// <summary>Saves the property bag into the data file.</summary>
        public override void Update()
        {
            // Nothing but the property bag is written here, unlike SharePoint's Update, which
            // persists the farm object's whole state to the configuration database.
            SaveProperties(this, Xml);
        }

        /// <summary>Runs after load: property bags, and the features the data file lists as active.</summary>
        internal void LoadAdministration()
        {
            LoadProperties(this, Xml);
            foreach (SPWebApplication app in AllWebApplications) LoadProperties(app, app.Xml);
            SPFeatureCollection.ActivateListed(this);
        }

        internal static void LoadProperties(SPPersistedObject owner, XElement xml)
        {
            foreach (XElement p in xml.Elements("Property"))
            {
                string type = FarmData.Attr(p, "Type");
                object value = p.Value;
                if (type == "Version") value = new Version(p.Value);
                else if (type == "WebApplications")
                {
                    var apps = new Collection<SPWebApplication>();
                    foreach (string url in p.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        SPWebApplication app = FarmData.Farm.FindWebApplication(url);
                        if (app != null) apps.Add(app);
                    }
                    value = apps;
                }
                owner.Properties[FarmData.Attr(p, "Name")] = value;
            }
        }

        /// <summary>Writes strings, versions and lists of web applications; other values stay in memory.</summary>
        internal static void SaveProperties(SPPersistedObject owner, XElement xml)
        {
            xml.Elements("Property").Remove();
            foreach (DictionaryEntry e in owner.Properties)
            {
                var p = new XElement("Property", new XAttribute("Name", e.Key));
                if (e.Value is Version) { p.SetAttributeValue("Type", "Version"); p.Value = e.Value.ToString(); }
                else if (e.Value is IEnumerable<SPWebApplication>)
                {
                    p.SetAttributeValue("Type", "WebApplications");
                    p.Value = String.Join(" ", ((IEnumerable<SPWebApplication>)e.Value).Select(a => a.Url).ToArray());
                }
                else if (e.Value is string) p.Value = (string)e.Value;
                else continue;
                xml.Add(p);
            }
            FarmData.Persist(xml, "Property");
        }
    }

    public partial class SPServer : SPPersistedObject
    {
        internal SPServer(string address)
        {
            Name = address;
            Address = address;
        }

        public string Address { get; private set; }
    }

    public partial class SPServerCollection : List<SPServer>
    {
    }

    public partial class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService
        {
            return this.OfType<T>().FirstOrDefault();
        }
    }

    public enum SPObjectStatus
    {
        Online,
        Disabled,
        Offline,
        Unprovisioning,
        Provisioning,
        Upgrading
    }
}
