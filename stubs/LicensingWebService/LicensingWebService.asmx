<%@ WebService Language="C#" Class="LicensingWebServiceStandIn.LicensingWebService" %>
// Stand-in for the maker's 1OrgChart licensing web service (a licence server). It always refuses:
// no key is valid and no licence is ever recorded. No setting switches it to grant.
namespace LicensingWebServiceStandIn
{
    using System.Web.Services;

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "LicensingWebServiceSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class LicensingWebService : WebService
    {
        /// <summary>Always 0: the key is not valid.</summary>
        [WebMethod]
        public int IsLicenseKeyValid(string companyName, string productName, string versionNumber, string licenseKey)
        {
            return 0;
        }

        /// <summary>Always 0: nothing is recorded.</summary>
        [WebMethod]
        public int UpdateDataInLicenseIssueInfoTable(string companyName, string productName, string versionNumber, string licenseKey, string expiryDate, string trialSettings)
        {
            return 0;
        }
    }
}
