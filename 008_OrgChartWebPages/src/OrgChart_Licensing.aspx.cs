/*
 * Shows a licensing page where a user either registers the product with a key or starts a trial
 * period. On registration, a key is first rebuilt locally from the company name, product name and
 * version and compared with the entered key. Only a matching key is sent to the licensing web
 * service. After the service accepts it, the expiry date and two status flags are stored through
 * RegistryOperations. On a trial, the same store is read and then rewritten with a shorter expiry.
 * Both paths set a hidden field to "true", and a startup script copies that value into
 * window.returnValue, so a modal opener can tell whether licensing succeeded.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Collections.Specialized;
using OrgChart_DAL;

namespace OrgChart_WebPages
{
    /// <summary>
    /// Code-behind page whose click handlers run the registration or trial logic and then swap the
    /// input table for a message table. Errors are written into LonginCustomValidator instead of
    /// being rethrown.
    /// </summary>
    public class OrgChart_Licensing : System.Web.UI.Page
    {
        #region Controls

        protected Literal literal;
        protected Microsoft.SharePoint.WebControls.CssLink Licensing_OwsCssLink;
        protected HtmlForm form1;
        protected HtmlTable OuterTable;
        protected Label LonginCustomValidator;
        protected HtmlTable tblRegistrationInner;
        protected Label LblCompanyName;
        protected TextBox TxtCompanyName;
        protected Label LblProductName;
        protected DropDownList DDListProductName;
        protected Label LblVersionNumber;
        protected TextBox TxtVersionNumber;
        protected Label LblRegistrationKey;
        protected TextBox TxtLicenseKey;
        protected Button BtnRegister;
        protected Button BtnLater;
        protected Button BtnCancel;
        protected HtmlTable TblMessage;
        protected Label LblMessage;
        protected Button BtnOk;
        protected Literal literal1;
        /// <summary>
        /// Carries "true" to the client after a successful registration or trial. ReturnOnclose,
        /// registered in SetAttributes, copies its rendered value into window.returnValue.
        /// </summary>
        protected HtmlInputHidden HiddenReturnValue;

        #endregion Controls

        #region Member Variables

        /// <summary>
        /// Created anew inside RegisterProduct only after the local key check passes, and
        /// configured by SetWebServiceProperties before any call.
        /// </summary>
        private OrgChart_WebPages.LicensingWebService.LicensingWebService ws;

        private string _StrConfigSectionName = "OrgChart";
        private string _StrUserConfigEntryName = "admin";
        private string _StrDomainConfigEntryName = "domain";
        private string _StrPasswordConfigEntryName = "password";
        /// <summary>
        /// Key inside the custom configuration section whose value SetWebServiceProperties uses as
        /// the service URL.
        /// </summary>
        private string _StrWebServiceUrlConfigEntryName = "1OrgChartLicensingWebServiceUrl";

        /// <summary>
        /// Days added to today's date to form the expiry stored after a successful registration.
        /// </summary>
        private double _DblActiveDuration = 365;
        /// <summary>
        /// Days added to today's date to form the expiry stored when a trial is granted.
        /// </summary>
        private double _DblTrialDuration = 30;
        /// <summary>
        /// RegisterProduct builds and checks the key from this fixed value, not from
        /// TxtVersionNumber.
        /// </summary>
        private readonly string _StrVersionNumber = "1.0.0.0";
        private readonly string _StrProductName = "1OrgChart";
        /// <summary>
        /// Equals 4095, the largest value that fits in three hex digits, 0xFFF.
        /// GetKeyPartforParameters subtracts each name sum from it, so the sum and the difference
        /// together fill 12 bits.
        /// </summary>
        private const int FinalTotal = 16 * 16 * 16 - 1;

        #endregion Member Variables

        #region Event Handlers

        /// <summary>
        /// Runs before the button click handlers on every request, so their results are applied
        /// after SetAttributes has hidden TblMessage.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reading Page.Session throws when session state is not available to the page. In that
            // case both action buttons are hidden and a configuration message is shown.
            try
            {
                this.Page.Session.ToString();
            }
            catch (Exception Ex)
            {
                BtnLater.Visible = false;
                BtnRegister.Visible = false;

                Logger.Instance.LogComment(Ex.ToString());

                // Still wires the client scripts, so the dialog can be closed and return its value
                // even when no action is possible.
                SetAttributes();
                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.CreateViewPage_SessionNotConfigured);
                return;
            }

            try
            {
                // The product list is filled only on the first request; postbacks keep the item
                // restored from view state.
                if (!IsPostBack)
                {
                    FillProductNameDDList();
                }
                // Runs on every request because the client onclick attributes and scripts must be
                // emitted on each render.
                SetAttributes();
            }
            catch (WebException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (InvalidOperationException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Offers a single fixed product entry. RegisterProduct does not read this list when it
        /// builds or checks the key.
        /// </summary>
        private void FillProductNameDDList()
        {
            DDListProductName.Items.Clear();
            DDListProductName.Items.Add(new ListItem("1OrgChart", "1OrgChart"));
        }
        private string GetCallingPageUrl()
        {
            if (Request.QueryString["Source"] != null && Request.QueryString["Source"] != string.Empty)
                return Request.QueryString["Source"];
            else
                return string.Empty;
        }

        /// <summary>
        /// Formats a date as month/day/year, with month and day padded to two digits. For example,
        /// month 3 and day 5 give "03/05/" followed by the four-digit year. The same string goes to
        /// the service and to the registry.
        /// </summary>
        private string GetDateString(DateTime tempDate)
        {
            return tempDate.Month.ToString("00") + "/" + tempDate.Day.ToString("00") + "/" + tempDate.Year; ;
        }

        /// <summary>
        /// Resets TblMessage to hidden and attaches client handlers: Register runs validateControls
        /// on the four input IDs, and Ok and Cancel run ReturnToParentPage. ReturnOnclose is
        /// registered as a startup call, so whatever value HiddenReturnValue renders with becomes
        /// window.returnValue, and "false" is used if the field is not found.
        /// </summary>
        private void SetAttributes()
        {
            TblMessage.Visible = false;

            BtnRegister.Attributes.Add("OnClick", "return validateControls('" + TxtCompanyName.ClientID + "','" + DDListProductName.ClientID + "','" + TxtVersionNumber.ClientID + "','" + TxtLicenseKey.ClientID + "');");

            BtnOk.Attributes.Add("OnClick", "return ReturnToParentPage('" + HiddenReturnValue.ClientID + "');");
            BtnCancel.Attributes.Add("OnClick", "return ReturnToParentPage('" + HiddenReturnValue.ClientID + "');");
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReturnValueToParentWindow", "<script type=\"text/javascript\" language=\"JavaScript\" >" + "function ReturnOnclose(idHiddenReturnValue)" + "{" + "  var objHiddenReturnValue; " + "  objHiddenReturnValue = document.getElementById(idHiddenReturnValue); " + "if(objHiddenReturnValue != null) " + "  { window.returnValue = objHiddenReturnValue.value;}else{window.returnValue = \"false\";}return true;}</script>");
            this.Page.RegisterStartupScript("onload", "<script type=\"text/javascript\" language=\"JavaScript\" >ReturnOnclose('" + HiddenReturnValue.ClientID + "');</script>");
        }

        /// <summary>
        /// Reads the service URL from the custom configuration section as a NameValueCollection. If
        /// the section is absent, GetSection returns null and the indexer throws. The caller's
        /// general catch then shows the unknown-error text. The call uses the process's default
        /// credentials without pre-authentication.
        /// </summary>
        private void SetWebServiceProperties()
        {
            NameValueCollection _NameValueCollectionSectionProperties = new NameValueCollection();
            _NameValueCollectionSectionProperties = (NameValueCollection)ConfigurationManager.GetSection(_StrConfigSectionName);
            string _StrWebServiceUrl = _NameValueCollectionSectionProperties[_StrWebServiceUrlConfigEntryName];

            ws.PreAuthenticate = false;
            ws.Credentials = CredentialCache.DefaultCredentials;
            ws.Url = _StrWebServiceUrl;
        }

        /// <summary>
        /// Returns true only when every step succeeds: non-empty inputs, a local key match, service
        /// validation result 1, a positive update count, and a successful registry write. Each
        /// failing step sets its own validator message and returns false. The company name is
        /// trimmed and lowercased, and the key is trimmed and uppercased, so both match what
        /// GenerateKey produces.
        /// </summary>
        private bool RegisterProduct()
        {
            string _StrCompanyName = TxtCompanyName.Text.Trim().ToLower();
            string _StrProductName = this._StrProductName.ToLower();
            string _StrVersionNumber = this._StrVersionNumber.ToLower();
            string _StrLicenseKey = TxtLicenseKey.Text.Trim().ToUpper();
            int _IntReturnValue = 0;
            string _StrExpiryDate;
            string _StrTrialSettings;
            string _StrRegLocation = string.Empty;
            string _StrValue = string.Empty;
            bool _BoolRegister = false;

            int _IntValidationResult = 0;

            try
            {
                if (_StrCompanyName != string.Empty)
                {
                    if (_StrProductName != string.Empty)
                    {
                        if (_StrVersionNumber != string.Empty)
                        {
                            if (_StrLicenseKey != string.Empty)
                            {
                                // The local check runs before the service is created, so keys that
                                // do not match the rebuilt key never reach the service.
                                if (MatchRegistrationKey(_StrCompanyName, _StrProductName, _StrVersionNumber, _StrLicenseKey))
                                {
                                    ws = new OrgChart_WebPages.LicensingWebService.LicensingWebService();
                                    SetWebServiceProperties();

                                    // The service answers with a code: 1 means valid, 2 is shown
                                    // as an already-used key, and any other value as an invalid
                                    // key.
                                    _IntValidationResult = ws.IsLicenseKeyValid(_StrCompanyName, _StrProductName, _StrVersionNumber, _StrLicenseKey);

                                    if (_IntValidationResult == 1)
                                    {
                                        // Keeps the first flag already stored (the text before
                                        // "_") and sets the second flag to "true". For example, a
                                        // stored "true_false" becomes "true_true". If nothing can
                                        // be read, or the value has no "_", "false_true" is used.
                                        if (RegistryOperations.ReadRegistry(ref _StrRegLocation, ref _StrValue))
                                        {
                                            if (_StrValue.IndexOf("_") != -1)
                                            {
                                                _StrValue = _StrValue.Substring(0, _StrValue.IndexOf("_"));
                                                _StrTrialSettings = _StrValue + "_true";
                                            }
                                            else
                                                _StrTrialSettings = "false_true";
                                        }
                                        else
                                            _StrTrialSettings = "false_true";

                                        _StrExpiryDate = GetDateString(System.DateTime.Today.AddDays(_DblActiveDuration));
                                        // The service row is updated before the registry is
                                        // written. A failed registry write therefore leaves the
                                        // service updated but shows the unknown-error message.
                                        _IntReturnValue = ws.UpdateDataInLicenseIssueInfoTable(_StrCompanyName, _StrProductName, _StrVersionNumber, _StrLicenseKey, _StrExpiryDate, _StrTrialSettings);

                                        if (_IntReturnValue > 0)
                                        {
                                            if (RegistryOperations.WriteToRegistry(_StrExpiryDate, _StrTrialSettings))
                                            {
                                                _BoolRegister = true;
                                                HiddenReturnValue.Value = "true";
                                            }
                                            else //RegistryOperations.WriteToRegistry(_StrExpiryDate, _StrTrialSettings)
                                                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
                                        }
                                        else //_IntReturnValue > 0
                                            LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
                                    }
                                    else if (_IntValidationResult == 2)
                                        LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyUsed);
                                    else
                                        LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyNotValid);
                                }
                                else //LicenseKeyIsValid if block
                                    LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyNotValid);
                            }
                            else //(_StrLicenseKey != string.Empty)
                                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationKeyBlank);
                        }
                        else //(_StrVersionNumber != string.Empty)
                            LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ProductVersionBlank);
                    }
                    else //(_StrProductName != string.Empty)
                        LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ProductNameBlank);
                }
                else //(_StrCompanyName != string.Empty)
                    LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_CompanyNameBlank);
            }
            catch (WebException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (InvalidOperationException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
            }

            return _BoolRegister;
        }

        /// <summary>
        /// Grants a trial by writing an expiry _DblTrialDuration days ahead with the first flag set
        /// to "true". If nothing is stored yet, "true_false" is written. Otherwise the stored
        /// "first_second" value is split at the first "_". The trial is granted only when the first
        /// flag is "false", keeping the second flag, so a stored "false_true" becomes "true_true".
        /// </summary>
        private bool GrantTrialPeriod()
        {
            string _StrExpiryDate;
            bool _BoolReturnValue = false;
            string _StrRegLocation = string.Empty;
            string _StrValue = string.Empty;
            try
            {
                if (!RegistryOperations.ReadRegistry(ref _StrRegLocation, ref _StrValue))
                {
                    _StrExpiryDate = GetDateString(System.DateTime.Today.AddDays(_DblTrialDuration));

                    if (RegistryOperations.WriteToRegistry(_StrExpiryDate, "true_false"))
                    {
                        _BoolReturnValue = true;
                        HiddenReturnValue.Value = "true";
                    }
                    else
                        LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationError);
                }
                else //if(!RegistryOperations.ReadRegistry(ref _StrRegLocation, ref _StrValue))
                {
                    string _StrActiveLicenseStatus = string.Empty;
                    string _StrTrialLicenseStatus = "false";
                    // Without "_" the first flag stays empty and the second stays "false". That
                    // case falls to the Licence_Register message, as does any first flag other
                    // than "true" or "false".
                    if (_StrValue.IndexOf("_") != -1)
                        _StrActiveLicenseStatus = _StrValue.Substring(0, _StrValue.IndexOf("_"));

                    if (_StrValue.IndexOf("_") != -1)
                        _StrTrialLicenseStatus = _StrValue.Substring(_StrValue.IndexOf("_") + 1);

                    if (_StrActiveLicenseStatus.ToLower().Equals("false"))
                    {
                        _StrExpiryDate = GetDateString(System.DateTime.Today.AddDays(_DblTrialDuration));

                        if (RegistryOperations.WriteToRegistry(_StrExpiryDate, "true_" + _StrTrialLicenseStatus))
                        {
                            _BoolReturnValue = true;
                            HiddenReturnValue.Value = "true";
                        }
                        else
                            LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationError);
                    }
                    else
                    {
                        // A first flag of "true" means a trial was already granted, so no new
                        // expiry is written.
                        if (_StrActiveLicenseStatus.ToLower().Equals("true"))
                            LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.Licence_30_Trail_Expired);
                        else
                            LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.Licence_Register);
                    }
                }
            }
            catch (WebException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (InvalidOperationException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
            }
            return _BoolReturnValue;
        }

        #region Registration

        /// <summary>
        /// Exact, case-sensitive comparison. The key parts are uppercase hex, which is why
        /// RegisterProduct uppercases the entered key first. For example, "abc" gives the part
        /// "FF9006", so a full key has the form part-part-part.
        /// </summary>
        private bool MatchRegistrationKey(string StrCompanyName, string StrProductName, string StrVersionNumber, string StrLicenseKey)
        {
            string _StrKey = string.Empty;

            _StrKey = GenerateKey(StrCompanyName, StrProductName, StrVersionNumber);

            if (_StrKey.Equals(StrLicenseKey))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Joins the three name parts with "-", each part being six hex digits when its sum is at
        /// most 4095. An empty string is returned if any part is empty.
        /// </summary>
        private string GenerateKey(string StrCompanyName, string StrProductName, string StrVersionNumber)
        {
            string _StrCompanyNameKeyPart = GetKeyPartforParameters(StrCompanyName);
            string _StrProductNameKeyPart = GetKeyPartforParameters(StrProductName);
            string _StrVersionNumberKeyPart = GetKeyPartforParameters(StrVersionNumber);

            if (_StrCompanyNameKeyPart == string.Empty || _StrProductNameKeyPart == string.Empty || _StrVersionNumberKeyPart == string.Empty)
                return string.Empty;

            return _StrCompanyNameKeyPart + '-' + _StrProductNameKeyPart + '-' + _StrVersionNumberKeyPart;
        }

        /// <summary>
        /// Builds each key part from a name's weighted sum: the sum and 4095 minus the sum are each
        /// written as three hex digits, joined, and every bit is inverted. For "abc", the sum 6
        /// gives "006" and 4089 gives "FF9". Inverting "006FF9" yields "FF9006". For an empty name,
        /// the sum 0 gives "000FFF", which becomes "FFF000".
        /// </summary>
        private string GetKeyPartforParameters(string StrParameterName)
        {
            int _IntSum = 0;
            int _IntDiffValue = 0;

            _IntSum = FindSum(StrParameterName);
            _IntDiffValue = (FinalTotal - _IntSum);
            string _StrHexNumberSource = GetHexFromDecimal(_IntSum);
            _StrHexNumberSource = AppendZeroAtStart(_StrHexNumberSource);

            string _StrHexNumberDiff = GetHexFromDecimal(_IntDiffValue);
            _StrHexNumberDiff = AppendZeroAtStart(_StrHexNumberDiff);

            string _StrOnesComplemented = GetOnesComplement(_StrHexNumberSource + _StrHexNumberDiff);

            string _StrFinalHexNumber = GetHexFromBinary(_StrOnesComplemented);
            return _StrFinalHexNumber;
        }

        /// <summary>
        /// Left-pads with zeros to three characters, so "6" becomes "006". Strings already three or
        /// more characters long are returned unchanged.
        /// </summary>
        private string AppendZeroAtStart(string StrHexNumber)
        {
            int _IntLengthOfStrHexNumber = StrHexNumber.Length;
            string _StrZeros = string.Empty;
            if (_IntLengthOfStrHexNumber == 3) return StrHexNumber;

            for (int _IntIndex = 0; _IntIndex < (3 - _IntLengthOfStrHexNumber); _IntIndex++)
                _StrZeros += '0';

            return (_StrZeros + StrHexNumber);
        }

        /// <summary>
        /// Converts by repeated division by 16, collecting remainders least-significant first, then
        /// reversing. For 4089, the remainders are 9 and F, and the final quotient 15 adds F,
        /// giving "9FF", reversed to "FF9". A negative input skips the loop and maps to an empty
        /// string.
        /// </summary>
        private string GetHexFromDecimal(int SourceSum)
        {
            string ReturnSource = string.Empty;
            int _IntTempValue = 0;

            while (SourceSum >= 16)
            {
                _IntTempValue = SourceSum % 16;
                SourceSum = SourceSum / 16;
                ReturnSource += GetHexaDecimalCharacter(_IntTempValue);
            }

            ReturnSource += GetHexaDecimalCharacter(SourceSum);

            return Reverse(ReturnSource);
        }

        /// <summary>
        /// Recursively moves the first character to the end of the reversed remainder, so the
        /// recursion depth equals the string length. Here strings are a few hex digits long.
        /// </summary>
        private string Reverse(string strValue)
        {
            if ((strValue.Length == 0) || (strValue.Length == 1))
                return strValue;

            return Reverse(strValue.Substring(1)) + strValue.Substring(0, 1);
        }

        /// <summary>
        /// Maps 0 to 15 onto uppercase hex digits. Any other value, including a negative one,
        /// yields an empty string.
        /// </summary>
        private string GetHexaDecimalCharacter(int Source)
        {
            switch (Source)
            {
                case 0: return "0";
                case 1: return "1";
                case 2: return "2";
                case 3: return "3";
                case 4: return "4";
                case 5: return "5";
                case 6: return "6";
                case 7: return "7";
                case 8: return "8";
                case 9: return "9";
                case 10: return "A";
                case 11: return "B";
                case 12: return "C";
                case 13: return "D";
                case 14: return "E";
                case 15: return "F";
                default: return "";
            }
        }

        /// <summary>
        /// Converts the hex string to bits and flips each one, so a 12-bit value x becomes 4095
        /// minus x. Characters other than '0' and '1' are skipped.
        /// </summary>
        private string GetOnesComplement(string StrHexNumber)
        {
            string _StrReturnValue = string.Empty;
            string _StrBinaryNumber = GetBinaryFromHex(StrHexNumber);

            for (int _IntIndex = 0; _IntIndex < _StrBinaryNumber.Length; _IntIndex++)
            {
                if (_StrBinaryNumber[_IntIndex] == '0') _StrReturnValue += '1';
                else if (_StrBinaryNumber[_IntIndex] == '1') _StrReturnValue += '0';
            }
            return _StrReturnValue;
        }

        /// <summary>
        /// Expands each uppercase hex digit to four bits. Characters outside 0-9 and A-F add
        /// nothing.
        /// </summary>
        private string GetBinaryFromHex(string StrHexNumber)
        {
            string ReturnValue = string.Empty;

            for (int Index = 0; Index < StrHexNumber.Length; Index++)
            {
                switch (StrHexNumber[Index])
                {
                    case '0': ReturnValue = ReturnValue + "0000"; break;
                    case '1': ReturnValue = ReturnValue + "0001"; break;
                    case '2': ReturnValue = ReturnValue + "0010"; break;
                    case '3': ReturnValue = ReturnValue + "0011"; break;
                    case '4': ReturnValue = ReturnValue + "0100"; break;
                    case '5': ReturnValue = ReturnValue + "0101"; break;
                    case '6': ReturnValue = ReturnValue + "0110"; break;
                    case '7': ReturnValue = ReturnValue + "0111"; break;
                    case '8': ReturnValue = ReturnValue + "1000"; break;
                    case '9': ReturnValue = ReturnValue + "1001"; break;
                    case 'A': ReturnValue = ReturnValue + "1010"; break;
                    case 'B': ReturnValue = ReturnValue + "1011"; break;
                    case 'C': ReturnValue = ReturnValue + "1100"; break;
                    case 'D': ReturnValue = ReturnValue + "1101"; break;
                    case 'E': ReturnValue = ReturnValue + "1110"; break;
                    case 'F': ReturnValue = ReturnValue + "1111"; break;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// Takes four bits at a time from the left. Any trailing group shorter than four bits is
        /// dropped, which never happens here because the input comes from whole hex digits.
        /// </summary>
        private string GetHexFromBinary(string StrBinaryNumber)
        {
            string _StrKey = string.Empty;
            string _StrBinaryDigitGroups;
            while (StrBinaryNumber.Length >= 4)
            {
                _StrBinaryDigitGroups = StrBinaryNumber.Substring(0, 4);
                _StrKey += GetEquivivalentHexaDecimalCharacter(_StrBinaryDigitGroups);
                StrBinaryNumber = StrBinaryNumber.Substring(4);
            }

            return _StrKey;
        }

        /// <summary>
        /// Inverse of the GetBinaryFromHex table. Any text that is not exactly four binary digits
        /// maps to an empty string.
        /// </summary>
        private string GetEquivivalentHexaDecimalCharacter(string StrBinaryDigitGroup)
        {
            switch (StrBinaryDigitGroup)
            {
                case "0000": return "0";
                case "0001": return "1";
                case "0010": return "2";
                case "0011": return "3";
                case "0100": return "4";
                case "0101": return "5";
                case "0110": return "6";
                case "0111": return "7";
                case "1000": return "8";
                case "1001": return "9";
                case "1010": return "A";
                case "1011": return "B";
                case "1100": return "C";
                case "1101": return "D";
                case "1110": return "E";
                case "1111": return "F";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Lowercase letters add their alphabet position, from a=1 to z=26, and digits 1 to 9 add
        /// ten times their value. '0', uppercase letters, spaces and punctuation add nothing. For
        /// example, "ab1" sums to 1 + 2 + 10 = 13. Callers lowercase their input first so letters
        /// are counted.
        /// </summary>
        private int FindSum(string StrSource)
        {
            int _IntReturnValue = 0;
            for (int _IntIndex = 0; _IntIndex < StrSource.Length; _IntIndex++)
            {
                switch (StrSource[_IntIndex])
                {
                    case 'a': _IntReturnValue = _IntReturnValue + 1; break;
                    case 'b': _IntReturnValue = _IntReturnValue + 2; break;
                    case 'c': _IntReturnValue = _IntReturnValue + 3; break;
                    case 'd': _IntReturnValue = _IntReturnValue + 4; break;
                    case 'e': _IntReturnValue = _IntReturnValue + 5; break;
                    case 'f': _IntReturnValue = _IntReturnValue + 6; break;
                    case 'g': _IntReturnValue = _IntReturnValue + 7; break;
                    case 'h': _IntReturnValue = _IntReturnValue + 8; break;
                    case 'i': _IntReturnValue = _IntReturnValue + 9; break;
                    case 'j': _IntReturnValue = _IntReturnValue + 10; break;
                    case 'k': _IntReturnValue = _IntReturnValue + 11; break;
                    case 'l': _IntReturnValue = _IntReturnValue + 12; break;
                    case 'm': _IntReturnValue = _IntReturnValue + 13; break;
                    case 'n': _IntReturnValue = _IntReturnValue + 14; break;
                    case 'o': _IntReturnValue = _IntReturnValue + 15; break;
                    case 'p': _IntReturnValue = _IntReturnValue + 16; break;
                    case 'q': _IntReturnValue = _IntReturnValue + 17; break;
                    case 'r': _IntReturnValue = _IntReturnValue + 18; break;
                    case 's': _IntReturnValue = _IntReturnValue + 19; break;
                    case 't': _IntReturnValue = _IntReturnValue + 20; break;
                    case 'u': _IntReturnValue = _IntReturnValue + 21; break;
                    case 'v': _IntReturnValue = _IntReturnValue + 22; break;
                    case 'w': _IntReturnValue = _IntReturnValue + 23; break;
                    case 'x': _IntReturnValue = _IntReturnValue + 24; break;
                    case 'y': _IntReturnValue = _IntReturnValue + 25; break;
                    case 'z': _IntReturnValue = _IntReturnValue + 26; break;

                    case '1': _IntReturnValue = _IntReturnValue + 10; break;
                    case '2': _IntReturnValue = _IntReturnValue + 20; break;
                    case '3': _IntReturnValue = _IntReturnValue + 30; break;
                    case '4': _IntReturnValue = _IntReturnValue + 40; break;
                    case '5': _IntReturnValue = _IntReturnValue + 50; break;
                    case '6': _IntReturnValue = _IntReturnValue + 60; break;
                    case '7': _IntReturnValue = _IntReturnValue + 70; break;
                    case '8': _IntReturnValue = _IntReturnValue + 80; break;
                    case '9': _IntReturnValue = _IntReturnValue + 90; break;
                }
            }

            return _IntReturnValue;
        }

        #endregion

        /// <summary>
        /// On success, the input table is replaced with the success message. On failure,
        /// RegisterProduct has already set the validator text, so nothing more is done here.
        /// HiddenReturnValue is set during this handler and then rendered for the ReturnOnclose
        /// startup script.
        /// </summary>
        protected void BtnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                if (RegisterProduct())
                {
                    LblMessage.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationSuccess);
                    tblRegistrationInner.Visible = false;
                    TblMessage.Visible = true;
                    LonginCustomValidator.Visible = false;
                }
            }
            catch (WebException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (InvalidOperationException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
            }
        }

        /// <summary>
        /// Same as the Register handler, but for the trial path. The message table becomes visible
        /// here after SetAttributes hid it earlier in the request during Page_Load.
        /// </summary>
        protected void BtnLater_Click(object sender, EventArgs e)
        {
            try
            {
                if (GrantTrialPeriod())
                {
                    LblMessage.Text = Localization.GetValue(LocalizationKeys.LicencingPage_RegistrationTrail);
                    tblRegistrationInner.Visible = false;
                    TblMessage.Visible = true;
                    LonginCustomValidator.Visible = false;
                }
            }
            catch (WebException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (InvalidOperationException Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionError);
            }
            catch (Exception Ex)
            {
                Logger.Instance.LogComment(Ex.ToString() + "  Stack Trace: " + Ex.StackTrace + "  InnerException: " + (Ex.InnerException == null ? "None" : Ex.InnerException.ToString()));

                LonginCustomValidator.Text = Localization.GetValue(LocalizationKeys.LicencingPage_ConnectionErrorUnknown);
            }
        }

        protected void BtnCancel_Click(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
