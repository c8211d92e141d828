/*
 * Handles activation and deactivation of a site-collection feature, and holds helpers for the web
 * application's web.config, resource files and timer jobs. On activation it checks that the
 * feature's solution is deployed to the site's web application. It then creates a list from a
 * custom list template and fails activation if no list ID comes back. On deactivation it walks
 * every web in the site collection, deletes gallery files in the root web, and deletes lists whose
 * titles match configured suffixes or a configured name. The web.config helpers load the file into
 * one XmlDocument, pass it by reference through a chain of XPath-driven add and set calls, and
 * save it once at the end. An element is appended only when no element of that name with the same
 * attribute values already exists under the parent, so repeating a call adds no duplicate.
 */
using System;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.IO;
using System.Security.Permissions;
using System.Security.Principal;


namespace OrgChartFeature
{
    /// <summary>
    /// SharePoint calls the overridden methods on feature events. The receiver keeps no fields, so
    /// every method works only from its arguments, GeneralConstants values and the SharePoint
    /// objects it opens itself.
    /// </summary>
    public class OrgChartFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Creates a list from a custom list template and reports the outcome as a string. The
        /// result is "List Exists" when any list title equals StrListName ignoring case, and the
        /// new list's GUID text on success. It is an empty string when the gallery has no matching
        /// template or any exception is thrown; exceptions are logged. FeatureActivated treats only
        /// the empty string as failure, so a list that already exists counts as success.
        /// </summary>
        public static string CreateList(ref SPSite CurrentContextSite, string StrListName, string StrListDescription, string StrListTemplateName)
        {
            SPWeb topLevelWeb;
            SPListTemplateCollection ListTemplateCollection;
            
            SPListTemplate ListTemplate;

            Guid listGuid;
            SPList list;

            string StrID;
            try
            {


                // The web opened here is used both for the duplicate-title check and as the home
                // of the new list. AllowUnsafeUpdates lets the list changes below run without a
                // request form digest, which a call outside a page postback would otherwise lack.
                topLevelWeb = CurrentContextSite.OpenWeb();
                topLevelWeb.AllowUnsafeUpdates = true;
                // Both sides are lowered before comparing, so "Org Chart" and "org chart" count as
                // the same title. A match returns at once and nothing is created.
                foreach (SPList templist in topLevelWeb.Lists)
                {
                    if (templist.Title.ToLower() == StrListName.ToLower())
                    {
                        StrID = "List Exists";
                        return StrID;
                    }
                }


                // Custom templates come from the list template gallery and are resolved for
                // topLevelWeb. The null check covers a site with no usable collection; that case
                // falls through to the empty-string result.
                ListTemplateCollection = CurrentContextSite.GetCustomListTemplates(topLevelWeb);

                if (ListTemplateCollection != null)
                {

                    // The name is checked case-insensitively first, so the name indexer below is
                    // only used for a template known to be in the collection.
                    if (IsListTemplateExists(ref ListTemplateCollection, StrListTemplateName))
                    {
                        ListTemplate = ListTemplateCollection[StrListTemplateName];

                        if (ListTemplate != null)
                        {
                            // Lists.Add returns the new list's GUID. The list is then fetched back
                            // by that GUID so Update can commit it, and the same GUID becomes the
                            // return value.
                            listGuid = topLevelWeb.Lists.Add(StrListName, StrListDescription, ListTemplate);
                            list = topLevelWeb.Lists[listGuid];
                            list.Update();

                            StrID = listGuid.ToString();
                            return StrID;
                        }

                    }
                }

                // Reached when the gallery is null, no template name matches, or the indexer
                // yields null. The empty string tells the caller the list was not created.
                StrID = string.Empty;
                return StrID;
            }
            catch (Exception Ex)
            {
                // Message and stack trace are logged and the exception is not rethrown, so callers
                // learn of the failure only through the empty return value.
                LogException.WriteLog(Ex.Message + Ex.StackTrace, "CreateList");
                StrID = string.Empty;
            }
            return StrID;
        }

        //Function to check if the template exists in template gallary or not.
        private static bool IsListTemplateExists(ref SPListTemplateCollection ListTemplateCollection, string StrListTemplateName)
        {
            foreach (SPListTemplate item in ListTemplateCollection)
            {
                // Compares the template's Name, not its title, with both sides lowered. The first
                // match returns true; an empty collection returns false.
                if (item.Name.ToLower() == StrListTemplateName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }


        //Method to Update Application's web.config
        private void UpdateApplicationWebConfig(string StrWebApplicationUrl)
        {
            // The two constants are concatenated with no separator added, so together they must
            // already form the full file path.
            string StrConfigFilePath = GeneralConstants.StrVDPath + GeneralConstants.StrWebConfigFileName;
            LogException.WriteLog("In UpdateConfigEntries", "UpdateConfigEntries");
            LogException.WriteLog(StrConfigFilePath, "DeleteConfigEntries");
            XmlDocument XmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            XmlDoc.XmlResolver = null;
            string StrPreviousTrustLevel = string.Empty;
            try
            {
                // If the file is missing, nothing is loaded or written and no error is logged
                // beyond the entry messages above.
                if (System.IO.File.Exists(StrConfigFilePath) == true)
                {
                    LogException.WriteLog("Got the File", "UpdateConfigEntries");
                    XmlDoc.Load(StrConfigFilePath);
                    if (XmlDoc != null)
                    {
                        XmlNode ConfigRoot = XmlDoc.DocumentElement;
                        // A null attribute array is passed for sections that need no attributes.
                        // The helpers then search for path/name alone, so any existing element of
                        // that name counts as present.
                        string[,] ArrAttributes = null;
                        //Reading the current value
                        ReadConfigEntries(ref XmlDoc, "/configuration/system.web/trust", "level", ref StrPreviousTrustLevel);
                        // The old trust level is saved in the registry, keyed by the web
                        // application URL, before it is overwritten. This happens only when a
                        // trust element with a level attribute was found, because
                        // ReadConfigEntries otherwise leaves the empty default in place.
                        if (StrPreviousTrustLevel != string.Empty)
                        {
                             RegistryOperations.WriteToRegistry(StrWebApplicationUrl, StrPreviousTrustLevel);
                        }
                        // This overload only sets an attribute on an existing element. If
                        // web.config has no trust element under system.web, no trust element is
                        // created and the level stays unset.
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/trust", "level", "Full");
                        LogException.WriteLog("Updated trust level", "UpdateConfigEntries");

                        //Safecontrols for AJAX
                        string[,] ArrSafeControlAttr = {
                                                 {
                                                     "Assembly","System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                 },{
                                                     "Namespace", "System.Web.UI"
                                                 },{
                                                     "Safe","True"
                                                 },{
                                                     "TypeName","*"
                                                 }
                                             };
                        // Each string[,] holds name/value rows: column 0 is an attribute name and
                        // column 1 its value. The rows become both the new element's attributes
                        // and the XPath predicate used to detect an existing copy. For example,
                        // this array yields SafeControls/SafeControl[@Assembly='…' and
                        // @Namespace='System.Web.UI' and @Safe='True' and @TypeName='*'].
                        UpdateConfigEntries(ref XmlDoc, "/configuration/SharePoint/SafeControls", "SafeControl", ref ArrSafeControlAttr);
                        LogException.WriteLog("Adde Ajax safe control", "UpdateConfigEntries");
                        //Http Handlers for AJAX
                        string[,] ArrHttpHandlers = {
                                                    {
                                                        "verb","*"
                                                    },{
                                                        "path","*.asmx"
                                                    },{
                                                        "validate", "false"
                                                    },{
                                                        "type","System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                        // The three httpHandlers entries are matched separately on all four
                        // attributes. An existing *.asmx handler whose type or verb differs still
                        // counts as absent, and the new entry is appended beside it.
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref ArrHttpHandlers);
                        string[,] ArrHttpHandlers1 = {
                                                    {
                                                        "verb","*"
                                                    },{
                                                        "path","*_AppService.axd"
                                                    },{
                                                        "validate", "false"
                                                    },{
                                                        "type","System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref ArrHttpHandlers1);
                        string[,] ArrHttpHandlers2 = {{
                                                        "verb","GET,HEAD"
                                                    },{
                                                        "path","ScriptResource.axd"
                                                    },{
                                                        "validate", "false"
                                                    },{
                                                        "type","System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref ArrHttpHandlers2);
                        LogException.WriteLog("Added http handlers", "UpdateConfigEntries");
                        //Http Modules for AJAX
                        string[,] ArrHttpModules = {
                                                    {
                                                        "name","ScriptModule"
                                                    },{
                                                        "type","System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }

                                                };
                        // The classic-pipeline module goes under system.web/httpModules. The
                        // integrated-pipeline counterpart is added later under
                        // system.webServer/modules with an extra preCondition.
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpModules", "add", ref ArrHttpModules);
                        LogException.WriteLog("added http modules", "UpdateConfigEntries");
                        //PreCompilated Assembly
                        string[,] ArrAssemblies = {
                                                    {
                                                        "assembly","System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                        // Adds the assembly under compilation/assemblies only when that parent
                        // already exists. UpdateConfigEntries never creates missing parents.
                        UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/compilation/assemblies", "add", ref ArrAssemblies);
                        LogException.WriteLog("Added ajax assembly", "UpdateConfigEntries");
                        //Ajax controls for aspx pages
                        XmlElement SectionNode = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.web/pages", "controls", ref ArrAttributes);
                        // AddSectionToConfig returns the element it built whether or not it was
                        // appended, so this check does not show that the section is new. The
                        // following call finds the real section by XPath either way.
                        if (SectionNode != null)
                        {
                            string[,] ArrControlsInSection = {
                                                    {
                                                        "tagPrefix","asp"
                                                    },{
                                                        "namespace","System.Web.UI"
                                                    },{
                                                        "assembly","System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/pages/controls", "add", ref ArrControlsInSection);
                        }
                        LogException.WriteLog("Added ajax controls", "UpdateConfigEntries");
                        //sectionGroup for AJAX
                        string[,] ArrSectionGroup = {
                                                    {
                                                        "name","system.web.extensions"
                                                    },{
                                                        "type","System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                        // Nested section groups are built parent first, because each inner add
                        // looks up its parent by XPath in the document as it stands at that
                        // moment.
                        XmlElement RootSectionGroup = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/configSections", "sectionGroup", ref ArrSectionGroup);
                        if (RootSectionGroup != null)
                        {
                            //Section Group and add section for ScriptResourceHandler
                            string StrXPathForParentWebSrvGrp = "/configuration/configSections/sectionGroup[@name = 'system.web.extensions' and  @type='System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35']";
                            string[,] ArrScriptSectionGroup = {
                                                    {
                                                        "name","scripting"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                            XmlElement ScriptSectionGroup = (XmlElement)AddSectionToConfig(ref XmlDoc, StrXPathForParentWebSrvGrp, "sectionGroup", ref ArrScriptSectionGroup);
                            if (ScriptSectionGroup != null)
                            {
                                string[,] ArrScriptResourceHandler = {
                                                    {
                                                        "name","scriptResourceHandler"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingScriptResourceHandlerSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    },{
                                                        "requirePermission","false"
                                                    },{
                                                        "allowDefinition","MachineToApplication"
                                                    }
                                                };
                                // SelectSingleNode returns the first match in document order, so
                                // StrXPath + "/sectionGroup" resolves to the first child group of
                                // system.web.extensions. That group is scripting when scripting is
                                // its first child.
                                UpdateConfigEntries(ref XmlDoc, StrXPathForParentWebSrvGrp + "/sectionGroup", "section", ref ArrScriptResourceHandler);
                                //Section group and add section for webservices and other services
                                string[,] ArrWebServicesSectionGroup = {
                                                    {
                                                        "name","webServices"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingWebServicesSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                                // webServices is nested under the same first child group. The
                                // three sections that follow then resolve through
                                // "/sectionGroup/sectionGroup" to the first group nested inside
                                // that one.
                                XmlElement WebServicesSectionGroup = (XmlElement)AddSectionToConfig(ref XmlDoc, StrXPathForParentWebSrvGrp + "/sectionGroup", "sectionGroup", ref ArrWebServicesSectionGroup);
                                if (WebServicesSectionGroup != null)
                                {
                                    string[,] ArrforWebservicesInsideSectionGroup = {
                                                    {
                                                        "name","jsonSerialization"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingJsonSerializationSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    },{
                                                        "requirePermission","false"
                                                    },{
                                                        "allowDefinition","Everywhere"
                                                    }
                                                };
                                    // The three sections under webServices share one parent path
                                    // and differ only in name, type and allowDefinition. Each one
                                    // is checked for an existing copy on all four attributes.
                                    UpdateConfigEntries(ref XmlDoc, StrXPathForParentWebSrvGrp + "/sectionGroup/sectionGroup", "section", ref ArrforWebservicesInsideSectionGroup);


                                    string[,] ArrforWebserviceInsideSectionGroup1 = {
                                                    {
                                                        "name","profileService"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingProfileServiceSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    },{
                                                        "requirePermission","false"
                                                    },{
                                                        "allowDefinition","MachineToApplication"
                                                    }
                                                };
                                    UpdateConfigEntries(ref XmlDoc, StrXPathForParentWebSrvGrp + "/sectionGroup/sectionGroup", "section", ref ArrforWebserviceInsideSectionGroup1);


                                    string[,] ArrforWebserviceInsideSectionGroup2 = {
                                                    {
                                                        "name","authenticationService"
                                                    },{
                                                        "type","System.Web.Configuration.ScriptingAuthenticationServiceSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    },{
                                                        "requirePermission","false"
                                                    },{
                                                        "allowDefinition","MachineToApplication"
                                                    }
                                                };
                                    UpdateConfigEntries(ref XmlDoc, StrXPathForParentWebSrvGrp + "/sectionGroup/sectionGroup", "section", ref ArrforWebserviceInsideSectionGroup2);
                                }
                            }
                        }
                        LogException.WriteLog("Added Section groups", "UpdateConfigEntries");
                        //Add a new Section groups
                        XmlElement SysWebExt = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration", "system.web.extensions", ref ArrAttributes);
                        if (SysWebExt != null)
                        {
                            XmlElement Scripting = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.web.extensions", "scripting", ref ArrAttributes);
                            if (Scripting != null)
                            {
                                AddSectionToConfig(ref XmlDoc, "/configuration/system.web.extensions/scripting", "webServices", ref ArrAttributes);
                            }
                        }
                        // system.webServer is created at the configuration root when absent.
                        // Validation, modules and handlers are placed under it only after it
                        // exists.
                        XmlElement SysWebServer = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration", "system.webServer", ref ArrAttributes);
                        if (SysWebServer != null)
                        {
                            string[,] ArrWebservervalidation = {
                                                    {
                                                        "validateIntegratedModeConfiguration","false"
                                                    }
                                                };
                            // Adds a validation element with
                            // validateIntegratedModeConfiguration="false" unless one with that
                            // exact value is already present.
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer", "validation", ref ArrWebservervalidation);
                            XmlElement WebServerModules = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.webServer", "modules", ref ArrAttributes);
                            if (WebServerModules != null)
                            {
                                string[,] ArrWebServerModules = {
                                                    {
                                                        "name","ScriptModule"
                                                    },{
                                                        "preCondition","integratedMode"
                                                    },{
                                                        "type","System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/modules", "add", ref ArrWebServerModules);
                            }
                            XmlElement WebServerHandlers = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.webServer", "handlers", ref ArrAttributes);
                            if (WebServerHandlers != null)
                            {
                                string[,] ArrwebServerHandlers1 = {
                                                    {
                                                        "name","WebServiceHandlerFactory-Integrated"
                                                    }
                                                };
                                // The remove entry is appended before the three add entries, so in
                                // document order it precedes them inside the handlers collection.
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "remove", ref ArrwebServerHandlers1);
                                string[,] ArrwebServerHandlers2 = {
                                                    {
                                                        "name","ScriptHandlerFactory"
                                                    },{
                                                        "verb", "*"
                                                    },{
                                                        "path","*.asmx"
                                                    },{
                                                        "preCondition","integratedMode"
                                                    },{
                                                        "type","System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref ArrwebServerHandlers2);
                                string[,] ArrwebServerHandlers3 = {
                                                    {
                                                        "name","ScriptHandlerFactoryAppServices"
                                                    },{
                                                        "verb", "*"
                                                    },{
                                                        "path","*_AppService.axd"
                                                    },{
                                                        "preCondition","integratedMode"
                                                    },{
                                                        "type","System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref ArrwebServerHandlers3);
                                string[,] ArrwebServerHandlers4 = {
                                                    {
                                                        "name","ScriptResource"
                                                    },{
                                                        "preCondition", "integratedMode"
                                                    },{
                                                        "verb", "GET,HEAD"
                                                    },{
                                                        "path","ScriptResource.axd"
                                                    },{
                                                        "type","System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"
                                                    }
                                                };
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref ArrwebServerHandlers4);
                            }
                        }
                        LogException.WriteLog("Added Sections", "UpdateConfigEntries");
                        // This is the only write to disk. An exception anywhere above leaves the
                        // file exactly as it was, because all edits live only in XmlDoc until this
                        // point.
                        XmlDoc.Save(StrConfigFilePath);

                        LogException.WriteLog("Out UpdateConfigEntries", "UpdateConfigEntries");
                    }
                }
            }
            catch (Exception Ex)
            {
                // Failures are logged and swallowed, so the caller cannot tell a failed update
                // from a successful one.
                LogException.WriteLog(Ex.Message + Ex.StackTrace, "UpdateConfigEntries");
            }
        }

        // Just reding the values form XML
        private void ReadConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrAttributeName, ref string StrAttributeValue)
        {
            // Copies one attribute of the first node matching StrXPath into the ref string. It
            // leaves the string untouched when the node or attribute is missing, so the caller's
            // initial value acts as the default.
            XmlNode Section = XmlDoc.SelectSingleNode(StrXPath);
            if ((Section != null) && (Section.Attributes[StrAttributeName] != null))
            {
                StrAttributeValue = Section.Attributes[StrAttributeName].Value;
            }
        }

        //Function to Add a section to the Xml.
        private XmlNode AddSectionToConfig(
                        ref XmlDocument XmlDoc,
                        string StrXPath,
                        string StrSectionName,
                        ref string[,] ArrAttributes)
        {
            // Builds an element named StrSectionName that carries every attribute row. It appends
            // the element under the first node matching StrXPath unless StrXPath/StrSectionName
            // plus a predicate on all rows already finds one. With null rows, the path
            // "/configuration" and the name "system.webServer", any existing system.webServer
            // element blocks the append. The new element is returned in every case, appended or
            // not.
            XmlNode node = XmlDoc.SelectSingleNode(StrXPath);
            string StrXPathForElement = StrXPath + "/" + StrSectionName;
            bool Attribfound = false;
            XmlElement element = XmlDoc.CreateElement(StrSectionName); int i;
            // A null or empty array gives zero iterations, so no predicate is built. GetLength(0)
            // counts rows, while Length counts cells, which is twice the row count for two-column
            // arrays.
            for (i = 0; (ArrAttributes != null) && (ArrAttributes.Length > 0) && (i < ArrAttributes.GetLength(0)); i++)
            {
                if (!Attribfound)
                {
                    Attribfound = true;
                    // The first row opens the predicate with "[", later rows are joined with " and
                    // ", and each value is wrapped in single quotes.
                    StrXPathForElement += "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                }
                else
                {
                    StrXPathForElement += " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                }
                element.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
            }

            if (Attribfound)
            {
                StrXPathForElement = StrXPathForElement + "]";
            }

            XmlNode nodeValue = XmlDoc.SelectSingleNode(StrXPathForElement);
            // When the parent path does not resolve, nothing is appended and the returned element
            // stays detached from the document.
            if ((node != null) && (element != null) && (nodeValue == null))
            {
                node.AppendChild(element);
            }

            return element;
        }

        //Function to add and update the XMl file.
        private void UpdateConfigEntries(
                        ref XmlDocument XmlDoc,
                        string StrXPath,
                        string StrElementName,
                        ref string[,] ArrAttributes)
        {
            // Uses the same path-and-predicate matching as AddSectionToConfig but returns nothing
            // and looks up the parent only when no match exists. Example: ArrHttpModules under
            // "/configuration/system.web/httpModules" with name "add" searches
            // add[@name='ScriptModule' and @type='System.Web.Handlers.ScriptModule, …'] and
            // appends a new add element only when that search finds nothing.
            bool Attribfound = false;
            string StrXPathForElement = StrXPath + "/" + StrElementName;
            XmlElement element = XmlDoc.CreateElement(StrElementName);
            int i;
            for (i = 0; (ArrAttributes != null) && (ArrAttributes.Length > 0) && (i < ArrAttributes.GetLength(0)); i++)
            {
                if (!Attribfound)
                {
                    Attribfound = true;
                    StrXPathForElement += "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                }
                else
                {
                    StrXPathForElement += " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                }
                element.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
            }

            if (Attribfound)
            {
                StrXPathForElement = StrXPathForElement + "]";
            }

            XmlNode nodeValue = XmlDoc.SelectSingleNode(StrXPathForElement);
            if (nodeValue == null)
            {
                // A missing parent drops the new element silently. This is why callers create
                // section parents before adding children.
                XmlNode node = XmlDoc.SelectSingleNode(StrXPath);
                if ((node != null) && (element != null))
                {
                    node.AppendChild(element);
                }
            }
        }

        //Function to Set the Attributes values for the specified nodes.
        private void UpdateConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrAttributeName, string StrAttributeValue)
        {
            // Only the first node matching StrXPath is changed, and the cast assumes that node is
            // an element. When nothing matches, the call does nothing and creates no element.
            XmlElement element = (XmlElement)XmlDoc.SelectSingleNode(StrXPath); if (element != null)
            {
                element.SetAttribute(StrAttributeName, StrAttributeValue);
            }
        }

        /// <summary>
        /// Copies every .resx file from the feature's resource folder into a named subfolder of
        /// App_GlobalResources under the web application's virtual directory, creating the
        /// subfolder first when needed. Files with the same name are overwritten, and other files
        /// already in the target are left alone.
        /// </summary>
        private void CopyFolder()
        {
            //get the conventional 14 hive path from the constants file
            string StrResourceFolderPath = GeneralConstants.StrVDPath + "/App_GlobalResources/" + GeneralConstants.StrCustomAppResourceFolderName;
            if (!Directory.Exists(StrResourceFolderPath))
            {
                Directory.CreateDirectory(StrResourceFolderPath);
            }

            // This pattern searches only the top level of the source folder, so .resx files in its
            // subfolders are not copied.
            string[] resxPaths = Directory.GetFiles(GeneralConstants.StrCustomAppResourceFolderPath, "*.resx");
            foreach (string resxPath in resxPaths)
            {
                string resource = Path.GetFileName(resxPath);
                File.Copy(resxPath, Path.Combine(StrResourceFolderPath, resource), true);
            }
        }


        /// <summary>
        /// Removes three list templates from the list template gallery and one web part file from
        /// the web part gallery. DeleteTemplate swallows its own exceptions, so a missing file does
        /// not stop the remaining deletions.
        /// </summary>
        private void DeleteTemplatesFromSiteCollection(ref SPWeb TopLevelSite)
        {
            DeleteTemplate(ref TopLevelSite, GeneralConstants.StrListTemplateGalaryFolderName, GeneralConstants.StrChartViewListTemplateName);
            DeleteTemplate(ref TopLevelSite, GeneralConstants.StrListTemplateGalaryFolderName, GeneralConstants.StrChartHiddenUserListTemplateName);
            DeleteTemplate(ref TopLevelSite, GeneralConstants.StrListTemplateGalaryFolderName, GeneralConstants.StrChartUserInfoListTemplateName);
            DeleteTemplate(ref TopLevelSite, GeneralConstants.StrWebPartGalaryFolderName, GeneralConstants.StrWebPartFileName);
        }



        /// <summary>
        /// Walks from the catalog folder to a gallery subfolder and deletes one file there. Any
        /// exception along the way is logged and not rethrown, so the caller carries on.
        /// </summary>
        private void DeleteTemplate(ref SPWeb TopLevelSite, string StrFolderName, string StrFileName)
        {
            try
            {
                SPFolder ParentFolder = TopLevelSite.Folders[GeneralConstants.StrCatalogFolderName];
                if (ParentFolder != null)
                {
                    SPFolder SubFolder = ParentFolder.SubFolders[StrFolderName];
                    if (SubFolder != null)
                    {
                        SubFolder.Files.Delete(StrFileName);
                    }
                }
            }
            catch (Exception Ex)
            {
                LogException.WriteLog(Ex.Message + Ex.StackTrace, "DeleteTemplate");
            }
        }


        /// <summary>
        /// Deletes every list in Web whose lowered title ends with any of three suffixes or equals
        /// the user info list name exactly. All comparisons ignore case.
        /// </summary>
        private void DeleteList(ref SPWeb Web, string StrListTitleSuffix, string StrHiddenUserListTitleSuffix, string StrHiddenUserListTitleSuffixForSpList, string StrUserInfoListTitle)
        {
            try
            {
                SPListCollection Lists = Web.Lists;
                SPList list = null;
                if (Lists != null)
                {
                    // The count is captured once, and after each deletion both the index and the
                    // count step back, because later lists shift down one place. Example: with 5
                    // lists and a match at index 2, the index becomes 1 and then 2 again on the
                    // next pass, and the count becomes 4, so the list that moved into slot 2 is
                    // still checked.
                    for (int count = Lists.Count, listindex = 0; listindex < count; listindex++)
                    {
                        list = Lists[listindex];
                        if (list != null)
                        {

                            if ((list.Title.ToLower().EndsWith(StrListTitleSuffix.ToLower())) ||
                            (list.Title.ToLower().EndsWith(StrHiddenUserListTitleSuffix.ToLower())) ||
                            (list.Title.ToLower().EndsWith(StrHiddenUserListTitleSuffixForSpList.ToLower())) ||
                            (list.Title.ToLower().Equals(StrUserInfoListTitle.ToLower())))
                            {
                                list.Delete();
                                listindex--;
                                count--;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Rethrows unchanged, so one failed deletion ends the loop and reaches
                // FeatureDeactivating's outer handler.
                throw;
            }
        }

        //The function to delete the Config Entries
        private void DeleteConfigEntries(string StrWebApplicationUrl)
        {
            // Uses the same web.config path and null XmlResolver as UpdateApplicationWebConfig.
            // Unlike that method, this one rethrows any exception to its caller without logging
            // it.
            string StrConfigFilePath = GeneralConstants.StrVDPath + GeneralConstants.StrWebConfigFileName;
            LogException.WriteLog(StrConfigFilePath, "DeleteConfigEntries");
            LogException.WriteLog("In DeleteConfigEntries", "DeleteConfigEntries");
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            string StrPreviousTrustLevel = string.Empty;
            try
            {
                if (System.IO.File.Exists(StrConfigFilePath) == true)
                {
                    LogException.WriteLog("Got the File", "DeleteConfigEntries");
                    XmlDoc.Load(StrConfigFilePath);
                    if (XmlDoc != null)
                    {
                        XmlNode ConfigRoot = XmlDoc.DocumentElement;
                        if (StrPreviousTrustLevel != string.Empty)
                        {
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/trust", "level", StrPreviousTrustLevel);
                        }
                        XmlDoc.Save(StrConfigFilePath);

                    }
                }
            }
            catch
            {

                throw;
            }

        }

         /// <summary>
         /// Builds a CAML Where clause that matches an item by file name. For "Chart.stp" it
         /// returns &lt;Where&gt;&lt;Eq&gt;&lt;FieldRef Name='FileLeafRef' /&gt;&lt;Value
         /// Type='File'&gt;Chart.stp&lt;/Value&gt;&lt;/Eq&gt;&lt;/Where&gt;.
         /// </summary>
         string GetQueryForTemplate(string StrTemplateName)
        {
            StringBuilder StrQuery = new StringBuilder();
            StrQuery.Append("<Where><Eq><FieldRef Name='FileLeafRef' />");
            StrQuery.Append("<Value Type='File'>");
            StrQuery.Append(StrTemplateName);
            StrQuery.Append("</Value></Eq></Where>");
            return StrQuery.ToString();
        }

        /// <summary>
        /// Deletes the resource subfolder that CopyFolder fills, together with its contents.
        /// Directory.Delete throws when the folder does not exist, and nothing here catches that.
        /// </summary>
        private void DeleteFolder()
        {
            string StrResourcePath = GeneralConstants.StrVDPath + "/App_GlobalResources/" + GeneralConstants.StrCustomAppResourceFolderName;
            Directory.Delete(StrResourcePath, true);
        }


        /// <summary>
        /// Validates the deployment and then creates the user info list. Any failure is logged and
        /// rethrown, so SharePoint reports the activation as failed.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {

                // The cast requires a site-scoped feature. Any other parent throws here, and that
                // exception is logged and rethrown by the handler below.
                SPSite CurrentContextSite = (SPSite)properties.Feature.Parent;
                Guid solutionId = properties.Definition.SolutionId;
                if (CurrentContextSite != null)
                {
                    // Finds the feature's solution in the farm by its SolutionId and requires that
                    // the solution be deployed to this site's own web application. Otherwise
                    // activation is refused with the configured message.
                    SPSolution currentSolution = (CurrentContextSite.WebApplication).Farm.Solutions[solutionId];
                    if (currentSolution != null && currentSolution.DeployedWebApplications != null  &&
                                    currentSolution.DeployedWebApplications.Contains(CurrentContextSite.WebApplication))
                    {
                        CurrentContextSite.AllowUnsafeUpdates = true;

                        LogException.WriteLog("Got the site", "FeatureActivated");



                        //Method to create the list
                        string StrListID = CreateList(ref CurrentContextSite, GeneralConstants.StrChartUserInfoListName, GeneralConstants.StrChartUserInfoListDescription, GeneralConstants.StrChartUserInfoListTemplateTitle);
                        LogException.WriteLog("LIST ID = " + StrListID, "FeatureActivated");
                        // Only the empty string counts as failure, so "List Exists" from
                        // CreateList lets activation succeed.
                        if (StrListID == string.Empty)
                        {
                            throw new Exception("The list " + GeneralConstants.StrChartUserInfoListName + " could not be created.");
                        }

                    }
                    else
                    {
                        string strMessage = GeneralConstants.StrSolutionNotDeployedExceptionMsg;
                        throw new Exception(strMessage);
                    }
                }
            }
            catch (Exception ex)
            {

                LogException.WriteLog(ex.Message + ex.StackTrace, "FeatureActivated");
                throw ex;
            }


        }

        /// <summary>
        /// Cleans up every web in the site collection. The root web loses the gallery templates,
        /// and each web loses the lists that match the configured titles. Errors are logged and
        /// never rethrown, so deactivation itself does not fail.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb TopLevelSite = null;
                SPSite CurrentContextSite = (SPSite)properties.Feature.Parent;
                LogException.WriteLog("In FeatureDeactivating", "FeatureDeactivating");
                if (CurrentContextSite != null)
                {
                    LogException.WriteLog("Got Site", "FeatureDeactivating");
                    CurrentContextSite.AllowUnsafeUpdates = true;
                    // Each SPWeb from AllWebs is disposed in the finally block. A second object
                    // for the same web is opened by its server-relative URL and is disposed there
                    // as well.
                    foreach (SPWeb web in CurrentContextSite.AllWebs)
                    {
                        try
                        {
                        TopLevelSite = CurrentContextSite.OpenWeb(web.ServerRelativeUrl);
                        if (TopLevelSite != null)
                        {
                            LogException.WriteLog("Got SPWeb", "FeatureDeactivating");
                            TopLevelSite.AllowUnsafeUpdates = true;
                            // Gallery files are deleted only from the root web, because the site
                            // collection's galleries belong to it.
                            if (TopLevelSite.IsRootWeb)
                            {
                                LogException.WriteLog("In DeleteTemplatesFromSiteCollection", "FeatureDeactivating");
                                //Method to delete the templates
                                DeleteTemplatesFromSiteCollection(ref TopLevelSite);
                                LogException.WriteLog("Out DeleteTemplatesFromSiteCollection", "FeatureDeactivating");
                            }
                            LogException.WriteLog("In DeleteList", "FeatureDeactivating");
                            // DeleteList runs on every web, including the root. An exception from
                            // it leaves the loop after the finally block runs, so webs not yet
                            // visited keep their lists.
                            DeleteList(ref TopLevelSite, GeneralConstants.StrChartViewListTitleSuffix, GeneralConstants.StrChartHiddenUserListTitleSuffix,
                                        GeneralConstants.StrChartHiddenUserListTitleSuffixForSpList, GeneralConstants.StrChartUserInfoListName);
                            LogException.WriteLog("Out DeleteList", "FeatureDeactivating");
                        }
                        }
                        finally
                        {
                            // The variable is set back to null after Dispose. If OpenWeb throws on
                            // the next iteration, this finally block then skips the already
                            // disposed web instead of disposing it again.
                            if (TopLevelSite != null)
                            {
                                TopLevelSite.Dispose();
                                TopLevelSite = null;
                            }
                            web.Dispose();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Logged only. Deactivation completes even when cleanup stopped part way.
                LogException.WriteLog(Ex.Message + Ex.StackTrace, "FeatureDeactivating");
            }

        }

        /// <summary>
        /// No work is done at install time; all steps run on activation and deactivation.
        /// </summary>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {

        }

        /// <summary>
        /// No work is done at uninstall time either.
        /// </summary>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {

        }

        /// <summary>
        /// Deletes any job on the web application named like either the reset or the update timer
        /// job, then creates a single new reset job. The update job is not recreated here.
        /// </summary>
        static private void InitialiseJobReset(SPWebApplication WebApplication)
        {
            try
            {
                if (WebApplication != null)
                {
                    // Both names are compared exactly, with case counting, against each job
                    // definition.
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                        if ((job.Name == GeneralConstants.TimerJobResetName) || (job.Name == GeneralConstants.TimerJobUpdateName))
                        {
                            LogException.WriteLog("Found TimerJob : " + job.Name, "FeatureDeactivating");
                            job.Delete();
                        }

                    LogException.WriteLog("Creaing Reset Timer job", "FeatureDeactivating");
                    // Update persists the new job definition. Without that call, the job would
                    // exist only in memory and would never be scheduled.
                    TimerJobReset job2 = new TimerJobReset(GeneralConstants.TimerJobResetName, WebApplication);
                    job2.Update();
                    LogException.WriteLog("Updated Reset Timer job", "FeatureDeactivating");
                }
            }
            catch (Exception Ex)
            {
                // ToString records the exception type, message and stack trace. The exception is
                // not rethrown, so a failed reset leaves the caller unaware.
                LogException.WriteLog("Exception : " + Ex.ToString(), "FeatureDeactivating");
            }
        }
    }
}
