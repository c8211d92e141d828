using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Utilities;

namespace OrgChartFeature
{
    /// <summary>
    /// Shared names, paths and texts. Each value is rebuilt on every get, and most derive from
    /// StrCustomAppResourceFolderName, so changing that renames the lists, templates, files and log
    /// path together.
    /// </summary>
    public static class GeneralConstants
    {

        /// <summary>
        /// Feature folder path.
        /// </summary>
        public static string StrFeatureFolderPath
        {
            get
            {
                // Resolves under the SharePoint setup root, so it needs SharePoint installed on
                // the machine running this code.
                return SPUtility.GetGenericSetupPath(@"template\features");
            }
        }

        /// <summary>
        /// Custom app resource folder name.
        /// </summary>
        public static string StrCustomAppResourceFolderName
        {
            get
            {
                // Base for most names below; e.g. StrWebPartFileName becomes "1OrgChart.dwp" and
                // StrChartViewListName becomes "1OrgChartViewList".
                return "1OrgChart";
            }
        }

        /// <summary>
        /// List template folder name.
        /// </summary>
        public static string StrListTemplateGalaryName
        {
            get
            {
                return "List Template Gallery";
            }
        }

        /// <summary>
        /// Web part folder name.
        /// </summary>
        public static string StrWebPartGalaryName
        {
            get
            {
                return "Web Part Gallery";
            }

        }

        /// <summary>
        /// Catalog folder path.
        /// </summary>
        public static string StrCatalogFolderName
        {
            get
            {
                return "_catalogs";
            }
        }

        /// <summary>
        /// List template galary name.
        /// </summary>
        public static string StrListTemplateGalaryFolderName
        {
            get
            {
                // SharePoint's folder name for the list template gallery under _catalogs.
                return "lt";
            }
        }

        /// <summary>
        /// Web part galary name.
        /// </summary>
        public static string StrWebPartGalaryFolderName
        {
            get
            {
                // SharePoint's folder name for the web part gallery under _catalogs.
                return "wp";
            }
        }

        /// <summary>
        /// V drive path.
        /// </summary>
        public static string StrVDPath
        {
            get
            {
                // Needs a live HTTP request. HttpContext.Current is null outside one, so reading
                // this from a timer job or console process throws NullReferenceException.
                return HttpContext.Current.Server.MapPath("~");
            }
        }

        /// <summary>
        /// Timer job update name.
        /// </summary>
        internal static string TimerJobUpdateName
        {
            get
            {
                return "ccTimerJobUpdate";
            }
        }

        /// <summary>
        /// Timer job reset name.
        /// </summary>
        internal static string TimerJobResetName
        {
            get
            {
                return "ccTimerJobReset";
            }
        }

        /// <summary>
        /// Values list name.
        /// </summary>
        internal static string ValuesList
        {
            get
            {
                return "57A585C0EEDC4643936DE5079664225A";
            }
        }

        /// <summary>
        /// Licensing web service url.
        /// </summary>
        internal static string LicensingWebServiceUrl
        {
            get
            {
                return "http://licensing-server.example:7777/LicenseActivation.asmx";
            }
        }

        /// <summary>
        /// Web config file name.
        /// </summary>
        public static string StrWebConfigFileName
        {
            get
            {
                return "web.config";
            }
        }

        /// <summary>
        /// Registry path.
        /// </summary>
        public static string StrRegistryPath
        {
            get
            {
                // Relative to HKEY_LOCAL_MACHINE in RegistryOperations. It holds one encrypted
                // value per web application URL.
                return @"SOFTWARE\Northwind Works\1OrgChart\Config";
            }
        }

        /// <summary>
        /// Registry path for WSS.
        /// </summary>
        public static string StrRegistryPathForWSS
        {
            get
            {
                // ReadRegistry reads CentralAdministrationURL from this key under
                // HKEY_LOCAL_MACHINE.
                return @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0\WSS\";
            }
        }

        /// <summary>
        /// Cryptography password.
        /// </summary>
        public static string StrCryptoGraphyPwd
        {
            get
            {
                // Key and IV derive only from this value and a fixed salt. Changing it leaves
                // every value already stored by WriteToRegistry impossible to decrypt.
                return "PASSWORD_PLACEHOLDER";
            }
        }

        /// <summary>
        /// Web part file name.
        /// </summary>
        public static string StrWebPartFileName
        {
            get
            {
                return StrCustomAppResourceFolderName + ".dwp";
            }
        }

        /// <summary>
        /// Feature exception message.
        /// </summary>
        public static string StrSolutionNotDeployedExceptionMsg
        {
            get
            {
                return StrCustomAppResourceFolderName + " feature is not deployed to this WebApplication. To use this feature, first deploy the solution to this WebApplication through installer and activate feature.";
            }
        }

        /// <summary>
        /// Custom log exception message.
        /// </summary>
        public static string StrCustomLogExceptionMsg
        {
            get
            {
                return "User does not has the proper permissions to Write Log.";
            }
        }

        /// <summary>
        /// Feature log file path.
        /// </summary>
        public static string StrFeatureLogFilePath
        {
            get
            {
                // Mixes the setup path's backslashes with forward slashes, which Windows accepts,
                // e.g. "<features>/1OrgChart/LogFiles/FeatureLog.txt". The LogFiles folder must
                // already exist, or LogException.WriteLog silently writes nothing.
                return StrFeatureFolderPath + @"/" + StrCustomAppResourceFolderName + @"/LogFiles/FeatureLog.txt";
            }
        }

        /// <summary>
        /// Custom app resource folder path.
        /// </summary>
        public static string StrCustomAppResourceFolderPath
        {
            get
            {
                // Example: "<features>/1OrgChart/AppResources/1OrgChart".
                return StrFeatureFolderPath + @"/" + StrCustomAppResourceFolderName + @"/AppResources/" + StrCustomAppResourceFolderName;
            }
        }

        /// <summary>
        /// LCID 
        /// </summary>
        public static int LCID
        {
            get
            {
                // 1033 is the LCID for English (United States).
                return 1033;
            }
        }

        /// <summary>
        /// Chart user information list template name.
        /// </summary>
        public static string StrChartUserInfoListTemplateName
        {
            get
            {
                // Example: "1OrgChartUserInfoListTemplate.stp". The matching title below is the
                // same text without ".stp".
                return  StrCustomAppResourceFolderName + "UserInfoListTemplate.stp";
            }
        }

        /// <summary>
        /// Chart view list template name.
        /// </summary>
        public static string StrChartViewListTemplateName
        {
            get
            {
                return StrCustomAppResourceFolderName + "ViewListTemplate.stp";
            }
        }

        /// <summary>
        /// Chart hidden user list template name.
        /// </summary>
        public static string StrChartHiddenUserListTemplateName
        {
            get
            {
                return StrCustomAppResourceFolderName + "HiddenUserListTemplate.stp";
            }
        }

        /// <summary>
        /// Chart user information list template title.
        /// </summary>
        public static string StrChartUserInfoListTemplateTitle
        {
            get
            {
                // Must equal the .stp file name without its extension.
                return StrCustomAppResourceFolderName + "UserInfoListTemplate";
            }
        }

        /// <summary>
        /// Chart view list template title.
        /// </summary>
        public static string StrChartViewListTemplateTitle
        {
            get
            {
                return StrCustomAppResourceFolderName + "ViewListTemplate";
            }
        }

        /// <summary>
        /// Chart hidden user list template title.
        /// </summary>
        public static string StrChartHiddenUserListTemplateTitle
        {
            get
            {
                return StrCustomAppResourceFolderName + "HiddenUserListTemplate";
            }
        }

        /// <summary>
        /// Chart user information list name.
        /// </summary>
        public static string StrChartUserInfoListName
        {
            get
            {
                return StrCustomAppResourceFolderName + "UserInfoList";
            }
        }

        /// <summary>
        /// Chart view list name.
        /// </summary>
        public static string StrChartViewListName
        {
            get
            {
                return StrCustomAppResourceFolderName + "ViewList";
            }
        }

        /// <summary>
        /// Chart hidden user list name.
        /// </summary>
        public static string StrChartHiddenUserListName
        {
            get
            {
                return StrCustomAppResourceFolderName + "HiddenUserList";
            }
        }
        /// <summary>
        /// Chart hidden user list name for SpList.
        /// </summary>
        public static string StrChartHiddenUserListNameForSpList
        {
            get
            {
                // Kept distinct from StrChartHiddenUserListName:
                // "1OrgChartHiddenUserListForSpList" versus "1OrgChartHiddenUserList".
                return StrCustomAppResourceFolderName + "HiddenUserListForSpList";
            }
        }

        /// <summary>
        /// Chart user information list description.
        /// </summary>
        public static string StrChartUserInfoListDescription
        {
            get
            {
                return "This list contains the information of all the users that is to be displayed in " +
                                        StrCustomAppResourceFolderName + ".";
            }
        }

        /// <summary>
        /// Chart view list description.
        /// </summary>
        public static string StrChartViewListDescription
        {
            get
            {
                return "This list contains the information of all the views that have been created for " +
                                        StrCustomAppResourceFolderName + ".";
            }
        }

        /// <summary>
        /// Chart hidden user list description.
        /// </summary>
        public static string StrChartHiddenUserListDescription
        {
            get
            {
                return "This list contains the information about hidden users in " + StrCustomAppResourceFolderName + ".";
            }
        }
        /// <summary>
        /// Chart hidden user list description for SpList.
        /// </summary>
        public static string StrChartHiddenUserListDescriptionForSplist
        {
            get
            {
                return "This list contains the information of the users from user information list which are hidden in " +
                    StrCustomAppResourceFolderName;
            }
        }
        /// <summary>
        /// Chart view list title suffix.
        /// </summary>
        public static string StrChartViewListTitleSuffix
        {
            get
            {
                // Starts with an underscore, e.g. "_1OrgChartViewList".
                return "_" + StrCustomAppResourceFolderName + "ViewList";
            }
        }

        /// <summary>
        /// Chart hidden user list title suffix.
        /// </summary>
        public static string StrChartHiddenUserListTitleSuffix
        {
            get
            {
                return "_" + StrCustomAppResourceFolderName + "HiddenUserList";
            }
        }

        /// <summary>
        /// Chart hidden user list title suffix for SpList.
        /// </summary>
        public static string StrChartHiddenUserListTitleSuffixForSpList
        {
            get
            {
                // Example: "_1OrgChartHiddenUserListForSpList".
                return "_" + StrCustomAppResourceFolderName + "HiddenUserListForSpList";
            }
        }
     }
}
