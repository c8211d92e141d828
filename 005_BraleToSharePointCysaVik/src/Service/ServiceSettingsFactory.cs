using System;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Permissions;
using System.ServiceModel.Channels;
using System.IO;

namespace BraleTo.SharePoint.CysaVik.Service
{
#pragma warning disable 1591
    public class ServiceSettingsFactory : ServiceHostFactory
    {
        /// <summary>
        /// The .svc activation calls this overload with the Service attribute's type name; Mono's
        /// base class does not implement it, so it resolves the type and builds the host below.
        /// </summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return CreateServiceHost(Type.GetType(constructorString, true), baseAddresses);
        }

        /// <summary>
        /// Builds the host by hand so the service gets one basic HTTP endpoint plus a metadata
        /// endpoint.
        /// </summary>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            try
            {
                ServiceHost serviceHost = new ServiceHost(serviceType, baseAddresses);
                // a service instance per call, as WCF gives a binding without sessions (the basic
                // HTTP one below) and Mono's does not: GetInitialData's event serves one call
                serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
                ServiceMetadataBehavior smb = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                // Adds a metadata behaviour only when configuration supplied none, so a configured
                // behaviour keeps its own settings.
                if (smb == null)
                {
                    smb = new ServiceMetadataBehavior();
                    smb.HttpGetEnabled = true;
                    serviceHost.Description.Behaviors.Add(smb);
                }   
             
                ContractDescription cd = ContractDescription.GetContract(typeof(I1OrgChartUsers));
                ServiceEndpoint ep = new ServiceEndpoint(cd);

                BasicHttpBinding b = new BasicHttpBinding();
                b.AllowCookies = true;
                ep.Binding = b;
                // Only the first base address is used; an empty array throws here and ends in the
                // catch below.
                ep.Address = new EndpointAddress(baseAddresses[0].ToString());

                // Endpoints are added directly to the description, so the contract comes from
                // I1OrgChartUsers regardless of serviceType.
                serviceHost.Description.Endpoints.Add(ep);
                
                
                BindingElement httpBinding = new HttpTransportBindingElement();
                CustomBinding mexBinding = new CustomBinding(httpBinding);
                // The relative "mex" address resolves against the base address, giving metadata at
                // the base address plus "/mex".
                serviceHost.AddServiceEndpoint(typeof(IMetadataExchange), mexBinding, "mex");
                 
                return serviceHost;
            }
            catch (Exception ex)
            {
               
                // On any failure the message is written to a fixed file, overwriting it, and null
                // is returned instead of a host.
                StreamWriter sw = new StreamWriter(@"c:\log\servicefactorylog.txt");
                sw.WriteLine(ex.Message);
                sw.Close();
                return null;
            }
        }
    }
#pragma warning restore 1591
}
