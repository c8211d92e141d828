/*
 * Holds the resource key names used with Localization.GetValue. It also holds the class key of the
 * global resource file those names are looked up in. Each key constant's value is its own name.
 * GetValue looks the key up first in the site's global resources and then in the data layer's
 * embedded copy. When neither has the key, GetValue returns the key text itself.
 */
namespace OrgChart_DAL
{
    /// <summary>Keys of the 1OrgChart strings (Localization.GetValue).</summary>
    public static class LocalizationKeys
    {
        /// <summary>The class key of the 1OrgChart global resource file.</summary>
        public const string OrgchartEditableResource = "1OrgChart";

        /// <summary>
        /// Each value is matched exactly against an entry name in the resource files, so a value
        /// must keep the spelling the files use; a value that matches no entry shows up on the page
        /// as the key text.
        /// </summary>
        public const string BraleTo = "BraleTo";
        /// <summary>
        /// The Yes and No keys form a pair; adding a language means adding both entries to its
        /// resource file.
        /// </summary>
        public const string Constants_String_Yes = "Constants_String_Yes";
        public const string Constants_String_No = "Constants_String_No";
        /// <summary>
        /// The three CreateViewPage_IgnoreField keys share one prefix; like every key here, a value
        /// changed in this file and not in the resource files falls back to the key text.
        /// </summary>
        public const string CreateViewPage_IgnoreFieldList = "CreateViewPage_IgnoreFieldList";
        public const string CreateViewPage_IgnoreFieldSeparator = "CreateViewPage_IgnoreFieldSeparator";
        public const string CreateViewPage_IgnoreFieldEscape = "CreateViewPage_IgnoreFieldEscape";
        /// <summary>
        /// A lookup through GetValue never returns null for this or any other key, so callers can
        /// use the result without a null check.
        /// </summary>
        public const string CreateViewPage_SessionNotConfigured = "CreateViewPage_SessionNotConfigured";
        /// <summary>
        /// The four Enum_CacheTimeUnit keys follow, one for one, the member names of CacheTimeUnit:
        /// Hourly, Daily, Weekly and Monthly.
        /// </summary>
        public const string Enum_CacheTimeUnit_Hourly = "Enum_CacheTimeUnit_Hourly";
        public const string Enum_CacheTimeUnit_Daily = "Enum_CacheTimeUnit_Daily";
        public const string Enum_CacheTimeUnit_Weekly = "Enum_CacheTimeUnit_Weekly";
        public const string Enum_CacheTimeUnit_Monthly = "Enum_CacheTimeUnit_Monthly";
        /// <summary>
        /// The two Enum_ToolBarType keys use the same "Enum_" prefix-and-member pattern as the
        /// cache keys above.
        /// </summary>
        public const string Enum_ToolBarType_FullToolbar = "Enum_ToolBarType_FullToolbar";
        public const string Enum_ToolBarType_NoToolbar = "Enum_ToolBarType_NoToolbar";
        /// <summary>
        /// The ExportViews_Handler keys are two separate entries, one per error text.
        /// </summary>
        public const string ExportViews_Handler_Error_Exporting = "ExportViews_Handler_Error_Exporting";
        public const string ExportViews_Handler_Error_WritingFileToResponse = "ExportViews_Handler_Error_WritingFileToResponse";
        /// <summary>
        /// The licence keys keep the spelling "Licence" and "Trail" as they stand, and the resource
        /// entries must match them exactly.
        /// </summary>
        public const string LicenceFileNotFound_Message = "LicenceFileNotFound_Message";
        public const string Licence_30_Trail_Expired = "Licence_30_Trail_Expired";
        public const string Licence_Full_NotActivated = "Licence_Full_NotActivated";
        public const string Licence_Register = "Licence_Register";
        /// <summary>
        /// The LicencingPage keys share one prefix; each is a separate resource entry.
        /// </summary>
        public const string LicencingPage_Button_Register = "LicencingPage_Button_Register";
        public const string LicencingPage_CompanyNameBlank = "LicencingPage_CompanyNameBlank";
        public const string LicencingPage_ConnectionError = "LicencingPage_ConnectionError";
        public const string LicencingPage_ConnectionErrorUnknown = "LicencingPage_ConnectionErrorUnknown";
        public const string LicencingPage_ProductNameBlank = "LicencingPage_ProductNameBlank";
        public const string LicencingPage_ProductVersionBlank = "LicencingPage_ProductVersionBlank";
        public const string LicencingPage_RegistrationError = "LicencingPage_RegistrationError";
        public const string LicencingPage_RegistrationKeyBlank = "LicencingPage_RegistrationKeyBlank";
        public const string LicencingPage_RegistrationKeyNotValid = "LicencingPage_RegistrationKeyNotValid";
        public const string LicencingPage_RegistrationKeyUsed = "LicencingPage_RegistrationKeyUsed";
        public const string LicencingPage_RegistrationSuccess = "LicencingPage_RegistrationSuccess";
        public const string LicencingPage_RegistrationTrail = "LicencingPage_RegistrationTrail";
        public const string ManagePeople_NoUserMessage = "ManagePeople_NoUserMessage";
        /// <summary>
        /// The OrgChart_ keys in this group use a capital C, and the Orgchart_ keys further down
        /// use a lower-case c; lookups match the case exactly as written.
        /// </summary>
        public const string OrgChart_Error_License_Corrupted = "OrgChart_Error_License_Corrupted";
        public const string OrgChart_Error_TimerService_Stopped = "OrgChart_Error_TimerService_Stopped";
        public const string OrgChart_FullExpired_Message = "OrgChart_FullExpired_Message";
        public const string OrgChart_Full_FarmConfiguraionChanged = "OrgChart_Full_FarmConfiguraionChanged";
        public const string OrgChart_TrailExpired_Message = "OrgChart_TrailExpired_Message";
        public const string OrgChart_Trail_FarmConfiguraionChanged = "OrgChart_Trail_FarmConfiguraionChanged";
        public const string OrgChart_Trail_Message = "OrgChart_Trail_Message";
        public const string OrgChart_Updating = "OrgChart_Updating";
        /// <summary>
        /// From here down, keys start with "Orgchart_", and a lookup must use that spelling.
        /// </summary>
        public const string Orgchart_ApplyingSettings = "Orgchart_ApplyingSettings";
        public const string Orgchart_CreateView = "Orgchart_CreateView";
        public const string Orgchart_CreateViewMessage = "Orgchart_CreateViewMessage";
        public const string Orgchart_ErrorMessage1 = "Orgchart_ErrorMessage1";
        public const string Orgchart_ErrorMessage2 = "Orgchart_ErrorMessage2";
        /// <summary>
        /// The FriendlyName keys are grouped by setting (Cache, EnablePrint, EnableSearch,
        /// LimitUse, ManagePeople, ToolBarType), with Heading and Title entries for most of them.
        /// </summary>
        public const string Orgchart_FriendlyName_Cache_Default = "Orgchart_FriendlyName_Cache_Default";
        public const string Orgchart_FriendlyName_Cache_Heading = "Orgchart_FriendlyName_Cache_Heading";
        public const string Orgchart_FriendlyName_Cache_NoDescription = "Orgchart_FriendlyName_Cache_NoDescription";
        public const string Orgchart_FriendlyName_Cache_Title = "Orgchart_FriendlyName_Cache_Title";
        public const string Orgchart_FriendlyName_EnablePrint_ErrorMessage = "Orgchart_FriendlyName_EnablePrint_ErrorMessage";
        public const string Orgchart_FriendlyName_EnablePrint_Heading = "Orgchart_FriendlyName_EnablePrint_Heading";
        public const string Orgchart_FriendlyName_EnablePrint_Title = "Orgchart_FriendlyName_EnablePrint_Title";
        public const string Orgchart_FriendlyName_EnableSearch_Heading = "Orgchart_FriendlyName_EnableSearch_Heading";
        public const string Orgchart_FriendlyName_EnableSearch_Title = "Orgchart_FriendlyName_EnableSearch_Title";
        public const string Orgchart_FriendlyName_LimitUse_ErrorMessage = "Orgchart_FriendlyName_LimitUse_ErrorMessage";
        public const string Orgchart_FriendlyName_LimitUse_Heading = "Orgchart_FriendlyName_LimitUse_Heading";
        public const string Orgchart_FriendlyName_LimitUse_ToolTip = "Orgchart_FriendlyName_LimitUse_ToolTip";
        /// <summary>
        /// This value reads "LimitUser_Title", unlike the "LimitUse_" keys just above it, and the
        /// resource entry must match it as written.
        /// </summary>
        public const string Orgchart_FriendlyName_LimitUser_Title = "Orgchart_FriendlyName_LimitUser_Title";
        public const string Orgchart_FriendlyName_ManagePeople_Heading = "Orgchart_FriendlyName_ManagePeople_Heading";
        public const string Orgchart_FriendlyName_ManagePeople_Title = "Orgchart_FriendlyName_ManagePeople_Title";
        public const string Orgchart_FriendlyName_ToolBarType_Heading = "Orgchart_FriendlyName_ToolBarType_Heading";
        public const string Orgchart_FriendlyName_ToolBarType_Title = "Orgchart_FriendlyName_ToolBarType_Title";
        public const string Orgchart_GetMessageTable_Message = "Orgchart_GetMessageTable_Message";
        public const string Orgchart_LeftMenu_Title = "Orgchart_LeftMenu_Title";
        public const string Orgchart_LeftMenu_Tooltip = "Orgchart_LeftMenu_Tooltip";
        /// <summary>
        /// The item number is part of each entry name, so Item1 to Item5 are five separate resource
        /// entries.
        /// </summary>
        public const string Orgchart_LeftMenu_Item1 = "Orgchart_LeftMenu_Item1";
        public const string Orgchart_LeftMenu_Item2 = "Orgchart_LeftMenu_Item2";
        public const string Orgchart_LeftMenu_Item3 = "Orgchart_LeftMenu_Item3";
        public const string Orgchart_LeftMenu_Item4 = "Orgchart_LeftMenu_Item4";
        public const string Orgchart_LeftMenu_Item5 = "Orgchart_LeftMenu_Item5";
        public const string Orgchart_LeftMenu_Export = "Orgchart_LeftMenu_Export";
        public const string Orgchart_LeftMenu_Import = "Orgchart_LeftMenu_Import";
        /// <summary>
        /// The RightMenu keys have a title and two numbered items, named in the same pattern as the
        /// LeftMenu keys.
        /// </summary>
        public const string Orgchart_RightMenu_Title = "Orgchart_RightMenu_Title";
        public const string Orgchart_RightMenu_Item1 = "Orgchart_RightMenu_Item1";
        public const string Orgchart_RightMenu_Item2 = "Orgchart_RightMenu_Item2";
        /// <summary>
        /// The four Search keys are separate entries under one prefix.
        /// </summary>
        public const string Orgchart_Search_Title = "Orgchart_Search_Title";
        public const string Orgchart_Search_Tooltip = "Orgchart_Search_Tooltip";
        public const string Orgchart_Search_Previous = "Orgchart_Search_Previous";
        public const string Orgchart_Search_Next = "Orgchart_Search_Next";
        public const string Orgchart_SetDefaultViewMessage = "Orgchart_SetDefaultViewMessage";
        /// <summary>
        /// Like every key above it, this one falls back to its own name when no resource file has
        /// an entry for it.
        /// </summary>
        public const string Orgchart_UnknownError = "Orgchart_UnknownError";
    }
}
