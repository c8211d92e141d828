/*
 * Works out a product licensing status and keeps it in a web's property bag. GetProductStatus
 * rechecks the license only when the caller's last check is more than a day old or the license
 * store reports a different update time. It then reads the license and maps its status and edition
 * to an error flag, a localized message and a verification time; otherwise it returns null, so
 * callers must keep their previous result. ReadProductStatus and StoreProductStatus move that
 * result through an encrypted property on the current web, and the store side writes through a
 * system-account site built by GetElevatedSite and GetSystemToken. A stored value is read back by
 * decrypting it and handing the text to the ProductStatusInformation string constructor, so its
 * ToString form and that constructor must agree.
 */
using System;

namespace BraleTo.SharePoint.CysaVik.Licensing
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
    using BraleTo.SharePoint.CysaVik.Common;
    using System.Globalization;
    /// <summary>
    /// Every member is static and no fields are kept, so each call reopens SharePoint objects and
    /// reads the license anew.
    /// </summary>
    internal static class LicensingHelper
    {
        #region Internal Static Methods

        /// <summary>
        /// Reads the product status.
        /// </summary>
        /// <param name="LastVerifiedTime">Last verified time</param>
        /// <param name="LicenseLastUpdatedTime">License last updated time</param>
        /// <returns>ProductStatus value</returns>
        public static ProductStatusInformation GetProductStatus(DateTime LastVerifiedTime, DateTime LicenseLastUpdatedTime)
        {
            // Stays null, and is returned as null, when neither recheck condition below holds.
            ProductStatusInformation productStatusInformation = null;
            // Asks the license store when its license was last updated; comparing this with the
            // caller's value detects a license change even inside the one-day window.
            DateTime latestLicenseUpdatedTime = SyviTra.LicenseCollection.GetLicenseLastUpdatedTime(BraleTo.SharePoint.CysaVik.Common.Constants.ProductName
                                                         , BraleTo.SharePoint.CysaVik.Common.Constants.Token);
            // Recheck when more than one day has passed since LastVerifiedTime or the update time
            // differs. Example: a check 20 hours ago with an unchanged update time gives no
            // recheck and a null result, while a check 25 hours ago forces one.
            if (((DateTime.Now - LastVerifiedTime) > TimeSpan.FromDays(1)) || (latestLicenseUpdatedTime != LicenseLastUpdatedTime))
            {
                productStatusInformation = new ProductStatusInformation();
                // The store's update time is kept in LicenseLastVerifiedTime, so a caller can pass
                // it back as LicenseLastUpdatedTime on the next call and skip rechecking until it
                // changes.
                productStatusInformation.LicenseLastVerifiedTime = latestLicenseUpdatedTime;
                SyviTra.License license = null;
                try
                {
                    // Any exception from this read ends the method with IsError set. A missing
                    // file gets a localized message, and any other failure returns the exception's
                    // own message.
                    license = SyviTra.LicenseCollection.ReadLicenseFromHive(BraleTo.SharePoint.CysaVik.Common.Constants.ProductName, BraleTo.SharePoint.CysaVik.Common.Constants.Token);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    // A missing licence file is reported as such.
                    productStatusInformation.IsError = true;
                    productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_LicenceFileNotFound");
                    productStatusInformation.VerifiedTime = DateTime.Now;

                    // Each trace write is wrapped in registering and then unregistering the trace
                    // provider, the same pattern used on the generic failure path below.
                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.RegisterTraceProvider();
                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.WriteTrace(ex, typeof(LicensingHelper));
                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.UnregisterTraceProvider();
                    return productStatusInformation;
                }
                catch (Exception ex)
                {
                    productStatusInformation.IsError = true;
                    productStatusInformation.ErrorMessage = ex.Message;
                    productStatusInformation.VerifiedTime = DateTime.Now;

                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.RegisterTraceProvider();
                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.WriteTrace(ex, typeof(LicensingHelper));
                    BraleTo.SharePoint.CysaVik.Common.TraceProvider.UnregisterTraceProvider();

                    return productStatusInformation;
                }

                // A null license falls through to the corrupted-license result at the end of this
                // block's outer scope.
                if (license != null)
                {
                    // Expired licenses skip the staleness check so they always reach their expired
                    // message. Any other status whose LastVerifiedTimestamp is more than a day old
                    // is returned as an error with the msg_TimerService_Stopped text before its
                    // status is looked at.
                    if (license.Status != SyviTra.Common.LicenseStatus.Expired)
                    {
                        //check for license verification time
                        if ((DateTime.Now - license.LastVerifiedTimestamp) > TimeSpan.FromDays(1))
                        {
                            productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_TimerService_Stopped");
                            productStatusInformation.IsError = true;
                            productStatusInformation.VerifiedTime = DateTime.Now;
                            return productStatusInformation;
                        }
                    }
                    // Each status and edition pair returns directly. An edition other than Full or
                    // Trial breaks out of the switch and ends as a corrupted-license error.
                    switch (license.Status)
                    {
                        case SyviTra.Common.LicenseStatus.Verified:
                            // Verified clears the error flag first; only an expired trial sets it
                            // again.
                            productStatusInformation.IsError = false;
                            switch (license.Edition)
                            {
                                case SyviTra.Common.LicenseEdition.Full:
                                    productStatusInformation.ErrorMessage = string.Empty;
                                    productStatusInformation.VerifiedTime = DateTime.Now;
                                    return productStatusInformation;

                                case SyviTra.Common.LicenseEdition.Trial:
                                    // A trial with no expiration date gets the same result as a
                                    // full license: no error and an empty message.
                                    if (license.Expiration == null)
                                    {
                                        productStatusInformation.ErrorMessage = string.Empty;
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                                    else
                                    {
                                        // TimeSpan.Days truncates toward zero, so an expiration 12
                                        // hours in the past gives 0 days and still takes the
                                        // remaining-days branch with a count of 0. Only a full day
                                        // or more past expiry is an error.
                                        TimeSpan? timeToExpire = license.Expiration - DateTime.Now;
                                        if (timeToExpire.Value.Days < 0)
                                        {
                                            productStatusInformation.IsError = true;
                                            productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_TrialExpired_Message");
                                            productStatusInformation.VerifiedTime = DateTime.Now;
                                            return productStatusInformation;
                                        }
                                        else
                                        {
                                            string message = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Trial_Message");
                                            // The localized message holds the placeholder XX,
                                            // which is replaced with the whole days left in
                                            // invariant digits. Example: an expiration 3.5 days
                                            // away gives Days = 3, so XX becomes 3.
                                            productStatusInformation.ErrorMessage = message.Replace("XX", timeToExpire.Value.Days.ToString(CultureInfo.InvariantCulture));
                                            productStatusInformation.VerifiedTime = DateTime.Now;
                                            return productStatusInformation;
                                        }
                                    }
                            }
                            break;


                        case SyviTra.Common.LicenseStatus.Expired:
                            // Expired is always an error; the edition only picks which message is
                            // shown.
                            productStatusInformation.IsError = true;
                            switch (license.Edition)
                            {
                                case SyviTra.Common.LicenseEdition.Full:
                                    productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_FullExpired_Message");
                                    productStatusInformation.VerifiedTime = DateTime.Now;
                                    return productStatusInformation;

                                case SyviTra.Common.LicenseEdition.Trial:
                                    productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_TrialExpired_Message");
                                    productStatusInformation.VerifiedTime = DateTime.Now;
                                    return productStatusInformation;
                            }
                            break;

                        case SyviTra.Common.LicenseStatus.AdminConsoleConfigChanged:
                            switch (license.Edition)
                            {
                                case SyviTra.Common.LicenseEdition.Full:
                                    // Under AdminConsoleConfigChanged a full license stays valid
                                    // and no message is assigned here, while a trial becomes an
                                    // error.
                                    productStatusInformation.IsError = false;
                                    productStatusInformation.VerifiedTime = DateTime.Now;
                                    return productStatusInformation;

                                case SyviTra.Common.LicenseEdition.Trial:
                                    productStatusInformation.IsError = true;
                                    productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Trial_FarmConfiguraionChanged");
                                    productStatusInformation.VerifiedTime = DateTime.Now;
                                    return productStatusInformation;
                            }
                            break;

                        case SyviTra.Common.LicenseStatus.NotActivated:
                            // NotActivated starts as no error. The error flag is set only once the
                            // grace period, counted from the key upload date, is used up.
                            productStatusInformation.IsError = false;
                            switch (license.Edition)
                            {
                                case SyviTra.Common.LicenseEdition.Full:
                                    // KeyUploadedDate and TrialPeriod must both have values here,
                                    // because .Value is read on the elapsed time and on
                                    // TrialPeriod.
                                    var timeForFullNotActivated = DateTime.Now - license.KeyUploadedDate;
                                    if (timeForFullNotActivated.Value.Days < license.TrialPeriod.Value)
                                    {
                                        // Example: TrialPeriod 30 and an upload 10.6 days ago give
                                        // Days = 10, so 20 days are left. From day 30 on, the else
                                        // branch reports the full license as expired.
                                        int daysLeft = license.TrialPeriod.Value - (timeForFullNotActivated.Value.Days);
                                        string message = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Licence_Full_NotActivated");
                                        productStatusInformation.ErrorMessage = message.Replace("XX", daysLeft.ToString(CultureInfo.InvariantCulture));
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                                    else
                                    {
                                        productStatusInformation.IsError = true;
                                        productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_FullExpired_Message");
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }

                                // The trial edition uses the same day count but the trial
                                // messages.
                                case SyviTra.Common.LicenseEdition.Trial:
                                    var timeForTrialNotActivated = DateTime.Now - license.KeyUploadedDate;
                                    if (timeForTrialNotActivated.Value.Days < license.TrialPeriod.Value)
                                    {
                                        int daysLeft = license.TrialPeriod.Value - (timeForTrialNotActivated.Value.Days);
                                        string message = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Trial_Message");
                                        productStatusInformation.ErrorMessage = message.Replace("XX", daysLeft.ToString(CultureInfo.InvariantCulture));
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                                    else
                                    {
                                        productStatusInformation.IsError = true;
                                        productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_TrialExpired_Message");
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                            }
                            break;

                        case SyviTra.Common.LicenseStatus.Unknown:
                            // Unknown is handled exactly like NotActivated, with the same day
                            // arithmetic and the same messages for each edition.
                            productStatusInformation.IsError = false;
                            switch (license.Edition)
                            {
                                case SyviTra.Common.LicenseEdition.Full:
                                    var timeForFullUnknown = DateTime.Now - license.KeyUploadedDate;
                                    if (timeForFullUnknown.Value.Days < license.TrialPeriod.Value)
                                    {
                                        int daysLeft = license.TrialPeriod.Value - (timeForFullUnknown.Value.Days);
                                        string message = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Licence_Full_NotActivated");
                                        productStatusInformation.ErrorMessage = message.Replace("XX", daysLeft.ToString(CultureInfo.InvariantCulture));
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                                    else
                                    {
                                        productStatusInformation.IsError = true;
                                        productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_FullExpired_Message");
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }

                                case SyviTra.Common.LicenseEdition.Trial:
                                    var timeForTrialUnknown = DateTime.Now - license.KeyUploadedDate;
                                    if (timeForTrialUnknown.Value.Days < license.TrialPeriod.Value)
                                    {
                                        int daysLeft = license.TrialPeriod.Value - (timeForTrialUnknown.Value.Days);
                                        string message = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Trial_Message");
                                        productStatusInformation.ErrorMessage = message.Replace("XX", daysLeft.ToString(CultureInfo.InvariantCulture));
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                                    else
                                    {
                                        productStatusInformation.IsError = true;
                                        productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_TrialExpired_Message");
                                        productStatusInformation.VerifiedTime = DateTime.Now;
                                        return productStatusInformation;
                                    }
                            }
                            break;

                        default:
                            // Any status not listed above is reported as a corrupted license.
                            productStatusInformation.IsError = true;
                            productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Error_License_Corrupted");
                            productStatusInformation.VerifiedTime = DateTime.Now;
                            return productStatusInformation;
                    }
                    // Reached only when a handled status met an edition other than Full or Trial.
                    productStatusInformation.IsError = true;
                    productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Error_License_Corrupted");
                    productStatusInformation.VerifiedTime = DateTime.Now;
                    return productStatusInformation;
                }

                // Reached when ReadLicenseFromHive returned null.
                productStatusInformation.IsError = true;
                productStatusInformation.ErrorMessage = Utilities.GetLocalizedString("CysaVikLicensing", "msg_Error_License_Corrupted");
                productStatusInformation.VerifiedTime = DateTime.Now;
                return productStatusInformation;
            }

            // Null here means no recheck was needed.
            return productStatusInformation;
        }

        /// <summary>
        /// Gives the licensing state by reading the properety bag
        /// </summary>
        /// <returns>product status information read from the decrypted property bag value</returns>
        [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, ObjectModel = true)]
        [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, Impersonate = true)]
        internal static ProductStatusInformation ReadProductStatus()
        {
            ProductStatusInformation productStatusInformation = null;
            // Opens its own SPSite and SPWeb from the current context's site URL and web ID, and
            // disposes both before returning.
            string WebApplicationUrlOfContext = SPContext.Current.Site.Url;
            Guid guid = SPContext.Current.Web.ID;

            using (SPSite site = new SPSite(WebApplicationUrlOfContext))
            {
                using (SPWeb web = site.OpenWeb(guid))
                {
                    productStatusInformation = new ProductStatusInformation();
                    string key = Constants.PropertyBagLicenseInfoKey;
                    string encryptedValue = string.Empty;

                    // A missing key and an empty stored value both yield a default-constructed
                    // status rather than an exception.
                    if (web.Properties.ContainsKey(key))
                    {
                        encryptedValue = web.Properties[key];
                    }
                    if (!string.IsNullOrEmpty(encryptedValue))
                    {
                        // The property holds text written by StoreProductStatus. It is decrypted
                        // here and parsed by the ProductStatusInformation string constructor.
                        string decryptedValue = Cryptography.Decrypt(encryptedValue);
                        productStatusInformation = new ProductStatusInformation(decryptedValue);
                    }
                    else
                    {
                        productStatusInformation = new ProductStatusInformation();
                    }
                }
            }
            return productStatusInformation;
        }

        /// <summary>
        /// Stores the encrypted licensing state in the property bag
        /// </summary>
        [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, ObjectModel = true)]
        [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, Impersonate = true)]
        internal static void StoreProductStatus(ProductStatusInformation value)
        {
            // The write goes through a site opened with the system account token, so the property
            // update does not depend on the current user's rights. The using block disposes that
            // elevated site.
            string key = Constants.PropertyBagLicenseInfoKey;

            using (SPSite site = GetElevatedSite(SPContext.Current.Web.Url))
            {
                Guid guid = SPContext.Current.Web.ID;
                using (SPWeb web = site.OpenWeb(guid))
                {
                    try
                    {
                        // Because encryption comes first, a failure in ToString or Encrypt happens
                        // before AllowUnsafeUpdates is turned on.
                        string encryptedValue = Cryptography.Encrypt(value.ToString());
                        // AllowUnsafeUpdates lets the web accept the write during this request.
                        // The finally block turns it back off whether or not the update succeeds.
                        web.AllowUnsafeUpdates = true;

                        // An existing key is overwritten and a missing one is added, so the
                        // property always ends up holding the new value.
                        if (web.Properties.ContainsKey(key))
                        {
                            web.Properties[key] = encryptedValue;
                        }
                        else
                        {
                            web.Properties.Add(key, encryptedValue);
                        }    
                        // Properties.Update saves the property bag and web.Update saves the web;
                        // both run only after the value is set.
                        web.Properties.Update();
                        web.Update();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        web.AllowUnsafeUpdates = false;
                    }
                }
            }
        }
        #endregion Internal Static Methods

        #region Private Static Methods

        /// <summary>
        /// Gets the system token.
        /// </summary>
        /// <param name="site">The site.</param>
        private static SPUserToken GetSystemToken(SPSite site)
        {
            // With CatchAccessDeniedException off, an access-denied error while reading
            // SystemAccount surfaces here as UnauthorizedAccessException instead of going through
            // SharePoint's own access-denied handling, so the catch below can react.
            site.CatchAccessDeniedException = false;
            try
            {
                return site.SystemAccount.UserToken;
            }
            catch (UnauthorizedAccessException)
            {
                SPUserToken sysToken = null;
                // Fallback when the current user may not read the system account: the token is
                // read again under elevated privileges. It is captured through the closure and
                // returned after the delegate finishes.
                SPSecurity.RunWithElevatedPrivileges(() => 
                {
                    // We require a new site object to elevate.
                    using (SPSite elevatedSite = new SPSite(site.ID))
                    {
                        sysToken = elevatedSite.SystemAccount.UserToken;
                    }
                });
                return sysToken;
            }
        }

        /// <summary>
        /// Gets the site elevation.
        /// </summary>
        /// <param name="url">The site url.</param>
        private static SPSite GetElevatedSite(string url)
        {
            // The URL-based site is used only to find the site ID and the system token, and it is
            // disposed on leaving. The returned SPSite is opened with that token and must be
            // disposed by the caller.
            using (SPSite site = new SPSite(url))
            {
                SPUserToken token = GetSystemToken(site);
                return new SPSite(site.ID, token);
            }
        }
        #endregion Private Static Methods
    }
}
