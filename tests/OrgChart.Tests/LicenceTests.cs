/*
 * Checks the licence paths when the test farm holds no licence: the status check, the localized
 * messages, and the licensing page's Later and Register buttons. The page is built by reflection.
 * Each web control field is created, the click handlers are invoked directly, and the message
 * label they fill in is read back.
 */
using System;
using System.Reflection;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using OrgChart_BOL;
using OrgChart_DAL;
using OrgChart_WebPages;
using Xunit;

namespace OrgChart.Tests
{
    public class LicenceTests : FarmTest
    {
        [Fact]
        public void MissingLicenceIsAnErrorWithItsOwnMessage()
        {
            // MinValue for both times forces a check; the test folder holds no licence, so the
            // check ends in an error.
            ProductStatusInfo status = Chart.GetProductStatus(DateTime.MinValue, DateTime.MinValue);

            Assert.True(status.Error);
            Assert.Equal(Localization.GetValue(LocalizationKeys.LicenceFileNotFound_Message), status.ErrorMessage);
            // checked less than a day ago and unchanged since: nothing to re-read
            Assert.Null(Chart.GetProductStatus(DateTime.Now, status.LicenseLastVerifiedTime));
        }

        [Fact]
        public void LicenceMessagesCarryTheDayCountPlaceholder()
        {
            // Each message must keep its XX placeholder for the day count.
            Assert.Contains("XX", Localization.GetValue(LocalizationKeys.OrgChart_Trail_Message));
            Assert.Contains("XX", Localization.GetValue(LocalizationKeys.Licence_Full_NotActivated));
            // An unknown key comes back unchanged, not empty and not as an exception.
            Assert.Equal("NoSuchKey", Localization.GetValue("NoSuchKey"));
        }

        /// <summary>The licensing page with its controls, as ASP.NET would build it from the markup.</summary>
        private static OrgChart_Licensing LicensingPage()
        {
            // Without markup parsing the page's control fields would stay null, and handlers
            // touching them would throw.
            OrgChart_Licensing page = new OrgChart_Licensing();
            foreach (FieldInfo field in typeof(OrgChart_Licensing).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only concrete types from System.Web.UI namespaces are made, each by its
                // parameterless constructor.
                if (field.FieldType.Namespace.StartsWith("System.Web.UI", StringComparison.Ordinal) && !field.FieldType.IsAbstract)
                {
                    field.SetValue(page, Activator.CreateInstance(field.FieldType));
                }
            }
            return page;
        }

        private static string Click(OrgChart_Licensing page, string handler)
        {
            // The handler gets the page itself as sender and empty event args.
            typeof(OrgChart_Licensing).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { page, EventArgs.Empty });
            // Both handlers tested here report their outcome through this label's text.
            Label message = (Label)typeof(OrgChart_Licensing).GetField("LonginCustomValidator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            return message.Text;
        }

        [Fact]
        public void LaterStartsTheTrialOnceAndRegisterRefusesAKeyThatIsNotValid()
        {
            OrgChart_Licensing page = LicensingPage();
            // The first Later writes the trial to this test's registry: flags "true_false" and an
            // expiry 30 days from today, formatted MM/dd/yyyy in the invariant culture.
            Click(page, "BtnLater_Click");
            string expiry = null, flags = null;
            Assert.True(RegistryOperations.ReadRegistry(ref expiry, ref flags));
            Assert.Equal("true_false", flags);
            Assert.Equal(DateTime.Today.AddDays(30).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), expiry);

            // A fresh page finds the trial already in the registry and refuses a second one.
            Assert.Equal(Localization.GetValue(LocalizationKeys.Licence_30_Trail_Expired), Click(LicensingPage(), "BtnLater_Click"));

            OrgChart_Licensing register = LicensingPage();
            ((TextBox)typeof(OrgChart_Licensing).GetField("TxtCompanyName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(register)).Text = "Contoso";
            // A company name alone is not enough; a blank key is reported before the key's form is
            // checked.
            Assert.Equal(Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyBlank), Click(register, "BtnRegister_Click"));
            ((TextBox)typeof(OrgChart_Licensing).GetField("TxtLicenseKey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(register)).Text = "AAAA-BBBB-CCCC";
            // A key that is present but malformed gets a different message from a blank one.
            Assert.Equal(Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyNotValid), Click(register, "BtnRegister_Click"));
        }
    }
}
