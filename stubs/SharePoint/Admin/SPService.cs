// Stand-in for SharePoint's farm services: the timer service, the content web service and the
// Central Administration web service. Each has one instance, online, on this machine.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class SPService : SPPersistedObject
    {
        private readonly SPFarm farm;

        protected SPService() : this(FarmData.Farm) { }

        internal SPService(SPFarm farm)
        {
            this.farm = farm;
        }

        public override SPFarm Farm { get { return farm; } }

        /// <summary>The jobs created with this service.</summary>
        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(farm, j => j.Service == this); }
        }

        public SPServiceInstanceCollection Instances
        {
            // Lists exactly one online web service instance on the local server for every service,
            // the timer service included. In SharePoint, Instances holds the instances provisioned
            // for the service on each server of the farm.
            get { return new SPServiceInstanceCollection { new SPWebServiceInstance(this, farm.LocalServer) }; }
        }
    }

    public partial class SPTimerService : SPService
    {
        internal SPTimerService(SPFarm farm) : base(farm)
        {
            Name = "SPTimerV3";
        }

        /// <summary>Every job of the farm.</summary>
        public new SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(Farm, j => true); }
        }
    }

    public partial class SPWebService : SPService
    {
        private readonly bool administration;
        private SPFeatureCollection features;

        internal SPWebService(SPFarm farm, bool administration) : base(farm)
        {
            this.administration = administration;
            Name = administration ? "WSS_Administration" : "";
        }

        public static SPWebService ContentService { get { return FarmData.Farm.ContentService; } }

        public static SPWebService AdministrationService { get { return FarmData.Farm.AdministrationService; } }

        public SPWebApplicationCollection WebApplications
        {
            get
            {
                var list = new SPWebApplicationCollection();
                list.AddRange(Farm.AllWebApplications.Where(a => a.IsAdministrationWebApplication == administration));
                return list;
            }
        }

        /// <summary>Farm-scoped features.</summary>
        public SPFeatureCollection Features
        {
            get { return features ?? (features = new SPFeatureCollection(Farm.Xml, Farm)); }
        }

        /// <summary>Writes the web applications' web.config modifications into their web.config files.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication app in WebApplications) app.ApplyWebConfigModifications();
        }
    }

    public partial class SPWebApplicationCollection : List<SPWebApplication>
    {
    }

    public partial class SPWebServiceCollection : List<SPWebService>
    {
        public SPWebServiceCollection(SPFarm farm)
        {
            Add(farm.ContentService);
            Add(farm.AdministrationService);
        }
    }

    public partial class SPServiceInstance : SPPersistedObject
    {
        internal SPServiceInstance(SPService service, SPServer server)
        {
            Service = service;
            Server = server;
        }

        public SPService Service { get; private set; }

        public SPServer Server { get; private set; }

        /// <summary>
        /// Status is always Online in this stub. In SharePoint it reports the instance's actual
        /// provisioning state, such as Disabled or Provisioning.
        /// </summary>
        public SPObjectStatus Status { get { return SPObjectStatus.Online; } }
    }

    public partial class SPWebServiceInstance : SPServiceInstance
    {
        internal SPWebServiceInstance(SPService service, SPServer server) : base(service, server) { }
    }

    public partial class SPServiceInstanceCollection : List<SPServiceInstance>
    {
    }
}
