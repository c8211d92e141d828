// The web reference of the 1OrgChart licensing web service: the SOAP client the licensing page
// calls (as wsdl.exe writes it). The service is the maker's licence server; its stand-in is
// stubs/LicensingWebService, and the page takes its address from web.config.
namespace OrgChart_WebPages.LicensingWebService
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "LicensingWebServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class LicensingWebService : SoapHttpClientProtocol
    {
        public LicensingWebService()
        {
        }

        /// <summary>1 when the key is valid and unused, 2 when it is already used, anything else when it is not valid.</summary>
        [SoapDocumentMethod("http://tempuri.org/IsLicenseKeyValid", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int IsLicenseKeyValid(string companyName, string productName, string versionNumber, string licenseKey)
        {
            object[] results = this.Invoke("IsLicenseKeyValid", new object[] { companyName, productName, versionNumber, licenseKey });
            return (int)results[0];
        }

        /// <summary>Records an issued licence; greater than 0 when it was recorded.</summary>
        [SoapDocumentMethod("http://tempuri.org/UpdateDataInLicenseIssueInfoTable", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int UpdateDataInLicenseIssueInfoTable(string companyName, string productName, string versionNumber, string licenseKey, string expiryDate, string trialSettings)
        {
            object[] results = this.Invoke("UpdateDataInLicenseIssueInfoTable", new object[] { companyName, productName, versionNumber, licenseKey, expiryDate, trialSettings });
            return (int)results[0];
        }
    }
}
