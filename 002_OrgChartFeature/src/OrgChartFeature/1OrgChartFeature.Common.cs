/*
 * Registers the System.Web.Extensions script runtime and an OrgChart logging section in a
 * SharePoint web application's web.config, removes the OrgChart entries again, and copies or
 * deletes resource files in each zone's App_GlobalResources folder. UpdateApplicationWebConfig
 * loads the Default zone's web.config into one XmlDocument and passes it by reference through
 * AddSectionToConfig and UpdateConfigEntries. Those helpers build XPath predicates from name/value
 * rows so that entries already present are not added twice. The file is saved only after every
 * step has run. Parent elements must be appended before the calls that look up children beneath
 * them, so the order of the calls matters. ResetConfig reverses only the OrgChart section and key,
 * while CopyFolder and DeleteFolder act on every zone listed in IisSettings that has a path.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Reflection;

namespace OrgChartFeature
{
    /// <summary>
    /// This class has common methods to modify web.config, copy files to App_GlobalResources folder 
    /// </summary>
    public class Common
    {
        #region Update Web.Config

        /// <summary>
        /// This method updates the web.config of the application
        /// </summary>
        /// <param name="WebApplication"></param>
        public static void UpdateApplicationWebConfig(SPWebApplication WebApplication)
        {
            // A null web application is ignored without error; nothing is read or written.
            if (WebApplication != null)
            {
                // Any exception is rethrown unchanged, and since Save is the last step, a failure
                // part-way through leaves the file on disk as it was before the call.
                try
                {
                    // The path comes from the Default zone's IIS settings only, so web.config
                    // files belonging to other zones of the same application are not updated here.
                    string StrWebConfigPath = GetVirtualDirectoryPath(WebApplication) + "/" + GeneralConstants.StrWebConfigFileName;
                    XmlDocument XmlDoc = new XmlDocument();
                    // With no resolver set, Load does not fetch external DTDs or entities that the
                    // file refers to.
                    XmlDoc.XmlResolver = null;
                    string StrNewVersion = string.Empty;

                    // If the file does not exist the method returns silently without creating one.
                    if (System.IO.File.Exists(StrWebConfigPath))
                    {
                        XmlDoc.Load(StrWebConfigPath);

                        if (XmlDoc != null)
                        {
                            XmlElement rootNode = XmlDoc.DocumentElement;
                            // Passed wherever an element is added with no attributes;
                            // AddSectionToConfig treats a null array as matching by element name
                            // only.
                            string[,] StrArrNoAttributes = null;
                            string[,] StrArrAttributes;

                            //Update system.web/trust
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/trust", "level", "Full");

                            //Add SharePoint/SafeControls
                            StrArrAttributes = new string[4, 2] {
                                                                    { "Assembly", "System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }, 
                                                                    { "Namespace", "System.Web.UI" }, 
                                                                    { "Safe", "True" }, 
                                                                    { "TypeName", "*" } 
                                                                };
                            // UpdateConfigEntries compares on every attribute except the last, so
                            // an existing SafeControl with the same Assembly, Namespace and Safe
                            // values blocks a new one whatever its TypeName is.
                            UpdateConfigEntries(ref XmlDoc, "/configuration/SharePoint/SafeControls", "SafeControl", ref StrArrAttributes);

                            //Update system.web/httpHandlers
                            StrArrAttributes = new string[4, 2] {
                                                                    { "verb", "*" }, 
                                                                    { "path", "*.asmx" }, 
                                                                    { "validate", "false" }, 
                                                                    { "type", "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                };
                            // Each handler registration is matched on verb, path and validate; the
                            // type is written only when a new element is added. If httpHandlers
                            // itself is missing, nothing is added and no error is raised.
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref StrArrAttributes);

                            // Same four-row shape as the *.asmx entry; the different path makes it
                            // a separate element rather than a duplicate.
                            StrArrAttributes = new string[4, 2] {
                                                                    { "verb", "*" }, 
                                                                    { "path", "*_AppService.axd" }, 
                                                                    { "validate", "false" }, 
                                                                    { "type", "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                };
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref StrArrAttributes);

                            // The verb here is GET,HEAD, so this entry is matched on that verb
                            // together with its path and validate values.
                            StrArrAttributes = new string[4, 2] {
                                                                    { "verb", "GET,HEAD" }, 
                                                                    { "path", "ScriptResource.axd" }, 
                                                                    { "validate", "false" }, 
                                                                    { "type", "System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                };
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpHandlers", "add", ref StrArrAttributes);

                            // With two rows the match is on name alone, so any existing
                            // ScriptModule entry in httpModules is left as it is, even with
                            // another type.
                            StrArrAttributes = new string[2, 2] {
                                                                    { "name", "ScriptModule" }, 
                                                                    { "type", "System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" },                                                                   
                                                                };
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/httpModules", "add", ref StrArrAttributes);

                            
                            // A one-row array is matched on its single attribute, here the full
                            // assembly name, so the entry is added only when that exact string is
                            // absent.
                            StrArrAttributes = new string[1, 2] {
                                                                    { "assembly", "System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }, 
                                                                };
                            UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/compilation/assemblies", "add", ref StrArrAttributes);

                            
                            //Update system.web/pages
                            XmlElement webpageSectionchildElement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.web/pages", "controls", ref StrArrNoAttributes);

                            // AddSectionToConfig returns its new element even when it did not
                            // append it, so this check passes on every call made with no
                            // attributes; the controls element itself is created only if pages has
                            // no controls child yet.
                            if (webpageSectionchildElement != null)
                            {
                                // add the controls section
                                StrArrAttributes = new string[3, 2] {
                                                                        { "tagPrefix", "asp" }, 
                                                                        { "namespace", "System.Web.UI" }, 
                                                                        { "assembly", "System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                    };
                                // Matched on tagPrefix and namespace, so an existing
                                // asp/System.Web.UI control registration naming another assembly
                                // stops this one from being added.
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.web/pages/controls", "add", ref StrArrAttributes);
                            }

                            //Update configSection/sectionGroup
                            StrArrAttributes = new string[2, 2] {
                                                                    { "name", "system.web.extensions" }, 
                                                                    { "type", "System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                };
                            // Because the type value contains "Version", AddSectionToConfig first
                            // looks for a sectionGroup with the same name alone and returns null
                            // if one exists, so on a second run this whole nested block is
                            // skipped.
                            XmlElement ConfigSectionsectionGroupElement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/configSections", "sectionGroup", ref StrArrAttributes);

                            // A non-null result means the group was just appended, so the nested
                            // groups below can be found beneath it by XPath.
                            if (ConfigSectionsectionGroupElement != null)
                            {
                                //Check and create system.web.extensions
                                string strXPath = "/configuration/configSections/sectionGroup[@name = 'system.web.extensions' and  @type='System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35']";
                                // The XPath above pins the exact system.web.extensions group by
                                // name and type, so scripting is placed inside it even when
                                // configSections holds other sectionGroups.
                                StrArrAttributes = new string[2, 2] {
                                                                        { "name", "scripting" }, 
                                                                        { "type", "System.Web.Configuration.ScriptingSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                    };
                                // Returns null if a scripting group already exists inside, by the
                                // same name-only check used for the outer group.
                                XmlElement webServicesElement = (XmlElement)AddSectionToConfig(ref XmlDoc, strXPath, "sectionGroup", ref StrArrAttributes);

                                if (webServicesElement != null)
                                {
                                    StrArrAttributes = new string[4, 2] {
                                                                            { "name", "scriptResourceHandler" }, 
                                                                            { "requirePermission", "false" },
                                                                            { "allowDefinition", "MachineToApplication" },
                                                                            { "type", "System.Web.Configuration.ScriptingScriptResourceHandlerSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                        };
                                    // strXPath + "/sectionGroup" selects the first sectionGroup
                                    // inside system.web.extensions, which is scripting when that
                                    // group was created by the step above; the match covers name,
                                    // requirePermission and allowDefinition.
                                    UpdateConfigEntries(ref XmlDoc, strXPath + "/sectionGroup", "section", ref StrArrAttributes);

                                    
                                    //Update System.web.extensions/sectiongroup 
                                    StrArrAttributes = new string[2, 2] {
                                                                            { "name", "webServices" }, 
                                                                            { "type", "System.Web.Configuration.ScriptingWebServicesSectionGroup, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                         };
                                    // Added under scripting; its non-null result gates the three
                                    // service sections, which must live inside webServices.
                                    XmlElement webServicesSectionGroupElement = (XmlElement)AddSectionToConfig(ref XmlDoc, strXPath + "/sectionGroup", "sectionGroup", ref StrArrAttributes);
                                    if (webServicesSectionGroupElement != null)
                                    {
                                        //Update System.web.extensions/sectiongroup/section name="jsonSerialization"
                                        StrArrAttributes = new string[4, 2] {
                                                                                { "name", "jsonSerialization" }, 
                                                                                { "requirePermission", "false" },
                                                                                { "allowDefinition", "Everywhere" },
                                                                                { "type", "System.Web.Configuration.ScriptingJsonSerializationSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                             };
                                        // The double /sectionGroup path resolves to the first
                                        // group inside scripting, the webServices group created
                                        // just above; the type row is left out of the match.
                                        UpdateConfigEntries(ref XmlDoc, strXPath + "/sectionGroup/sectionGroup", "section", ref StrArrAttributes);

                                        
                                        //Update System.web.extensions/sectiongroup/section name="profileService"
                                        StrArrAttributes = new string[4, 2] {
                                                                                { "name", "profileService" }, 
                                                                                { "requirePermission", "false" },
                                                                                { "allowDefinition", "MachineToApplication" },
                                                                                { "type", "System.Web.Configuration.ScriptingProfileServiceSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                            };
                                        // Same rule as jsonSerialization: added unless a section
                                        // with these name, requirePermission and allowDefinition
                                        // values already exists there.
                                        UpdateConfigEntries(ref XmlDoc, strXPath + "/sectionGroup/sectionGroup", "section", ref StrArrAttributes);

                                        
                                        //Update System.web.extensions/sectiongroup/section name="authenticationService"
                                        StrArrAttributes = new string[4, 2] {
                                                                                { "name", "authenticationService" }, 
                                                                                { "requirePermission", "false" },
                                                                                { "allowDefinition", "MachineToApplication" },
                                                                                { "type", "System.Web.Configuration.ScriptingAuthenticationServiceSection, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                            };
                                        // Last of the three webServices sections; its
                                        // allowDefinition differs from jsonSerialization, which is
                                        // part of the match.
                                        UpdateConfigEntries(ref XmlDoc, strXPath + "/sectionGroup/sectionGroup", "section", ref StrArrAttributes);
                                    }
                                }
                            }

                            //Add System.web.extensions
                            XmlElement rootchildelement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration", "system.web.extensions", ref StrArrNoAttributes);

                            // Elements with no attributes are appended only when no child of that
                            // name exists, and the returned element is never null, so this branch
                            // always runs; on a rerun the existing element is kept and the new one
                            // stays detached.
                            if (rootchildelement != null)
                            {
                                // Looked up by XPath, so on a rerun scripting is found under the
                                // existing system.web.extensions and no second copy is appended.
                                XmlElement scripting = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.web.extensions", "scripting", ref StrArrNoAttributes);

                                if (scripting != null)
                                    AddSectionToConfig(ref XmlDoc, "/configuration/system.web.extensions/scripting", "webServices", ref StrArrNoAttributes);
                            }

                            // system.webServer is created empty when missing, giving the
                            // integrated-mode entries below a parent to be appended to.
                            XmlElement webServerchildElement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration", "system.webServer", ref StrArrNoAttributes);

                            if (webServerchildElement != null)
                            {
                                //Update missing but required Validation
                                StrArrAttributes = new string[1, 2] {
                                                                        { "validateIntegratedModeConfiguration", "false" }
                                                                    };
                                // One-row array: a validation element is appended unless one with
                                // validateIntegratedModeConfiguration='false' is already present.
                                UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer", "validation", ref StrArrAttributes);

                                // The next call finds modules by XPath, so it has to be in the
                                // document first; AddSectionToConfig appends it when
                                // system.webServer has no modules child.
                                XmlElement systemwebserverchildelement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.webServer", "modules", ref StrArrNoAttributes);

                                if (systemwebserverchildelement != null)
                                {
                                    //Update System.WebServer/modules
                                    StrArrAttributes = new string[3, 2] {
                                                                            { "name", "ScriptModule" }, 
                                                                            { "preCondition", "integratedMode" },
                                                                            { "type", "System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                        };
                                    // Matched on name and preCondition; the type is written only
                                    // on a newly added element.
                                    UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/modules", "add", ref StrArrAttributes);
                                }

                                //Update System.WebServer/handlers
                                XmlElement systemwebserverhandlerschildelemnt = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/system.webServer", "handlers", ref StrArrNoAttributes);

                                // As with modules, the handlers element must exist in the document
                                // before the entries below can find it as their parent.
                                if (systemwebserverhandlerschildelemnt != null)
                                {
                                    //Remove handlers
                                    StrArrAttributes = new string[1, 2] {
                                                                            { "name", "WebServiceHandlerFactory-Integrated" }                                      
                                                                        };
                                    // A remove entry for the named handler is appended ahead of
                                    // the add entries that follow, matched on its name alone.
                                    UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "remove", ref StrArrAttributes);

                                    StrArrAttributes = new string[5, 2] {
                                                                            { "name", "ScriptHandlerFactory" }, 
                                                                            { "verb", "*" }, 
                                                                            { "path", "*.asmx" }, 
                                                                            { "preCondition", "integratedMode" },
                                                                            { "type", "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                        };
                                    // Matching covers name, verb, path and preCondition, with type
                                    // left out of the comparison.
                                    UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref StrArrAttributes);
                                    
                                    
                                    StrArrAttributes = new string[5, 2] {
                                                                            { "name", "ScriptHandlerFactoryAppServices" }, 
                                                                            { "verb", "*" }, 
                                                                            { "path", "*_AppService.axd" }, 
                                                                            { "preCondition", "integratedMode" },
                                                                            { "type", "System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                        };
                                    // Differs from the previous entry in name and path, so both
                                    // are kept as separate elements.
                                    UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref StrArrAttributes);
                                    
                                    
                                    // The rows are in a different order here, so the comparison
                                    // uses name, preCondition, verb and path, and type is held
                                    // back.
                                    StrArrAttributes = new string[5, 2] {
                                                                            { "name", "ScriptResource" }, 
                                                                            { "preCondition", "integratedMode" }, 
                                                                            { "verb", "GET,HEAD" }, 
                                                                            { "path", "ScriptResource.axd" },
                                                                            { "type", "System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" }
                                                                        };
                                    UpdateConfigEntries(ref XmlDoc, "/configuration/system.webServer/handlers", "add", ref StrArrAttributes);
                                }
                            }

                            // LoadWithPartialName resolves System.Web.Extensions by simple name;
                            // if none is found it returns null and reading FullName throws, which
                            // aborts the update before anything is saved.
                            Assembly oAssembly = Assembly.LoadWithPartialName("System.Web.Extensions");
                            string oAssemblyFullname = oAssembly.FullName;

                            // Index of "Version" in the display name; for "System.Web.Extensions,
                            // Version=1.0.61025.0, Culture=neutral, ..." this is 23.
                            int nVersion = oAssemblyFullname.IndexOf("Version");
                            // In the same example "Culture" starts at 44, after the version value,
                            // a comma and a space.
                            int nCulture = oAssemblyFullname.IndexOf("Culture");

                            // Start skips the eight characters of "Version="; the length works out
                            // to nCulture - nVersion - 10, dropping "Version=" and ", ". Example:
                            // start 23 + 8 = 31, length (44 - 3) - (23 + 7) = 11, giving
                            // "1.0.61025.0".
                            string StrVersion = oAssemblyFullname.Substring(nVersion + 8, (nCulture - 3) - (nVersion + 7));
                            // Only when the loaded assembly differs from the version all the
                            // entries above name is a binding redirect added, mapping that version
                            // to the installed one.
                            if (StrVersion != "1.0.61025.0")
                            {
                                // Skips the redirect if some dependentAssembly under
                                // runtime/assemblyBinding already maps this assembly from the old
                                // version to StrVersion.
                                bool IsValid = CheckDependencySection(ref XmlDoc, "/configuration/runtime", StrVersion);
                                if (!IsValid)
                                {
                                    //Add dependentAssembly to /configuration/runtime/assemblyBinding
                                    XmlElement ConfigSectionRuntimeElement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration/runtime/default:assemblyBinding", "default", "urn:schemas-microsoft-com:asm.v1", "dependentAssembly", ref StrArrNoAttributes);

                                    // With no attribute rows, the namespaced overload appends a
                                    // fresh dependentAssembly whenever runtime/assemblyBinding in
                                    // the asm.v1 namespace exists; if it does not, the element
                                    // stays detached and the two children below never reach the
                                    // saved file.
                                    if (ConfigSectionRuntimeElement != null)
                                    {
                                        // assemblyIdentity and bindingRedirect are created in the
                                        // asm.v1 namespace and appended to the element returned
                                        // above, not to whatever node the XPath would find.
                                        StrArrAttributes = new string[3, 2] {
                                                                                { "name", "System.Web.Extensions" },
                                                                                { "publicKeyToken", "31bf3856ad364e35" },
                                                                                { "culture", "neutral" }
                                                                            };
                                        UpdateConfigEntries(ref XmlDoc, ConfigSectionRuntimeElement, "/configuration/runtime/default:assemblyBinding/dependentAssembly", "default", "urn:schemas-microsoft-com:asm.v1", "assemblyIdentity", ref StrArrAttributes);

                                        // Redirects the version that every entry above references
                                        // to the version read from the loaded assembly.
                                        StrArrAttributes = new string[2, 2] {
                                                                                { "oldVersion", "1.0.61025.0" },
                                                                                { "newVersion", StrVersion }
                                                                            };
                                        UpdateConfigEntries(ref XmlDoc, ConfigSectionRuntimeElement, "/configuration/runtime/default:assemblyBinding/dependentAssembly", "default", "urn:schemas-microsoft-com:asm.v1", "bindingRedirect", ref StrArrAttributes);
                                    }
                                }
                            }

                            //Belloe will add web.cofig entry for logging the exception
                            //Update configSection/section Name=OrgChart
                            StrArrAttributes = new string[2, 2] {
                                                                    { "name", "OrgChart" }, 
                                                                    { "type", "System.Configuration.NameValueFileSectionHandler, System, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" }
                                                                }; 
                            // The type contains "Version", so the section is appended only when
                            // configSections has no section named OrgChart; the return value is
                            // not needed here.
                            AddSectionToConfig(ref XmlDoc, "/configuration/configSections", "section", ref StrArrAttributes);
                            //Update OrgChart/Add key = "LogFilePath" 
                            XmlElement LogFilePathKeyElement = (XmlElement)AddSectionToConfig(ref XmlDoc, "/configuration", "OrgChart", ref StrArrNoAttributes);
                            // Always non-null; an OrgChart element is appended only if
                            // /configuration has none yet.
                            if (LogFilePathKeyElement != null)
                            {
                                // Matched on key alone, so an existing LogFilePath with a value
                                // already set is kept; a newly added entry gets an empty value.
                                StrArrAttributes = new string[2, 2] {
                                                                    { "key", "LogFilePath" }, 
                                                                    { "value", string.Empty }
                                                                };
                                UpdateConfigEntries(ref XmlDoc, "/configuration/OrgChart", "add", ref StrArrAttributes);
                            }

                            // Writes the whole modified document back over the same file in one
                            // step.
                            XmlDoc.Save(StrWebConfigPath);
                        }
                    }
                }
                catch (Exception)
                {
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// This method checks is binding section is available in web.config
        /// </summary>
        /// <param name="XmlDoc">Instance of XmlDocument</param>
        /// <param name="XPath">Xpath to check</param>
        /// <param name="StrNewVersion">New Version</param>
        /// <returns></returns>
        private static bool CheckDependencySection(ref XmlDocument XmlDoc, string XPath, string StrNewVersion)
        {
            //Select RetrunSelectXpath from the xml document.
            XmlNode parent = XmlDoc.SelectSingleNode(XPath);

            // Returns false when runtime is missing or has no children; only its direct children
            // named assemblyBinding are searched, compared by Name including any prefix.
            if (parent != null && parent.ChildNodes != null && parent.ChildNodes.Count > 0)
            {
                foreach (XmlNode xmlNodes in parent.ChildNodes)
                {
                    if (xmlNodes.Name == "assemblyBinding" && xmlNodes.ChildNodes != null && xmlNodes.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode node in xmlNodes.ChildNodes)
                        {
                            if (node.Name == "dependentAssembly" && node.HasChildNodes)
                            {
                                // Both flags are reset for each dependentAssembly, so the identity
                                // and the redirect must sit in the same element to count.
                                bool blAssemblyEntry = false;
                                bool blVersionEntry = false;
                                foreach (XmlNode InnerNodes in node.ChildNodes)
                                {
                                    // Identity child: name and publicKeyToken must both match
                                    // exactly; culture is not checked.
                                    if (InnerNodes.Attributes != null && InnerNodes.Attributes["name"] != null && InnerNodes.Attributes["name"].Value == "System.Web.Extensions" && InnerNodes.Attributes["publicKeyToken"] != null && InnerNodes.Attributes["publicKeyToken"].Value == "31bf3856ad364e35")
                                    {
                                        blAssemblyEntry = true;
                                    }
                                    else if (InnerNodes.Attributes != null && InnerNodes.Attributes["oldVersion"] != null && InnerNodes.Attributes["oldVersion"].Value == "1.0.61025.0" && InnerNodes.Attributes["newVersion"] != null && InnerNodes.Attributes["newVersion"].Value == StrNewVersion)
                                    {
                                        // Redirect child: oldVersion must be exactly 1.0.61025.0
                                        // and newVersion exactly the given version, so an
                                        // oldVersion written as a range does not match.
                                        blVersionEntry = true;
                                    }
                                }
                                if (blAssemblyEntry && blVersionEntry)
                                {
                                    // Stops at the first dependentAssembly that has both children.
                                    return true;
                                }
                            }
                        }
                    }
                }
                // Reached after scanning every assemblyBinding without finding a complete match.
                return false;
            }
            return false;
        }

        /// <summary>
        /// This method reads the configuration entries
        /// </summary>
        /// <param name="XmlDoc">Instance of XmlDocument</param>
        /// <param name="StrXPath">XmlPath</param>
        /// <param name="StrAttributeName">Atrribute Name</param>
        /// <param name="StrAttributeValue">Atrribute Value</param>
        private static void ReadConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrAttributeName, ref string StrAttributeValue)
        {
            // Leaves StrAttributeValue unchanged when the node or the attribute is missing, so the
            // caller then keeps its own initial value; only the first node the XPath selects is
            // read.
            XmlNode RootXMLNode = XmlDoc.SelectSingleNode(StrXPath);
            if (RootXMLNode != null && RootXMLNode.Attributes[StrAttributeName] != null)
            {
                StrAttributeValue = RootXMLNode.Attributes[StrAttributeName].Value;
            }
        }

        /// <summary>
        /// This method adds the section to configuration
        /// </summary>
        /// <param name="XmlDoc">Instance of xml document</param>
        /// <param name="StrXPath">Xpath to select the node</param>
        /// <param name="ArrAttributes">Element Attributes</param>
        /// <param name="StrSectionName">Xmlelement to create</param>
        /// <returns>Section node</returns>
        private static XmlNode AddSectionToConfig(ref XmlDocument XmlDoc, string StrXPath, string StrSectionName, ref string[,] ArrAttributes)
        {
            // Builds strXPath as StrXPath/StrSectionName[@a='x' and @b='y'] from the rows while
            // copying each row onto a new element, then appends that element to the node at
            // StrXPath only if nothing matches the full predicate. A missing parent means nothing
            // is appended.
            XmlNode parent = XmlDoc.SelectSingleNode(StrXPath);

            string strXPath = StrXPath + "/" + StrSectionName;

            // Marks that the predicate bracket has been opened, so later rows are joined with "
            // and " instead of opening a new one.
            bool isfirstattribute = false;
            XmlElement newSection = XmlDoc.CreateElement(StrSectionName);
            // Null or empty arrays add no predicate, so the element is then matched by its name
            // only.
            if (ArrAttributes != null && ArrAttributes.Length > 0)
            {
                for (int i = 0; i < ArrAttributes.GetLength(0); i++)
                {
                    if (!isfirstattribute)
                    {
                        isfirstattribute = true;
                        if (ArrAttributes[i, 1].Contains("Version"))
                        {
                            if (isfirstattribute)
                            {
                                strXPath += "]";
                            }
                            XmlNode RootCheckVersionNode = XmlDoc.SelectSingleNode(strXPath);
                            if (RootCheckVersionNode == null)
                            {
                                if (strXPath.Contains("]"))
                                {
                                    strXPath = strXPath.Substring(0, strXPath.Length - 1);
                                }
                                strXPath = strXPath + "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            strXPath = strXPath + "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                        }
                    }
                    else
                    {
                        // A row whose value contains "Version" (an assembly-qualified type)
                        // triggers an early check: the predicate built from earlier rows is closed
                        // and, if an element already matches, the method returns null. Example:
                        // name=system.web.extensions then type=... checks
                        // sectionGroup[@name='system.web.extensions'].
                        if (ArrAttributes[i, 1].Contains("Version"))
                        {
                            if(isfirstattribute)
                            {
                                strXPath += "]";
                            }
                            XmlNode RootCheckVersionNode = XmlDoc.SelectSingleNode(strXPath);

                            if (RootCheckVersionNode == null)
                            {
                                // No match: the closing bracket just added is removed so this row
                                // can be joined with " and " like any other.
                                if (strXPath.Contains("]"))
                                {
                                    strXPath = strXPath.Substring(0, strXPath.Length - 1);
                                }
                                strXPath = strXPath + " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            strXPath = strXPath + " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                        }
                    }
                    // Each row becomes an attribute on the new element, in array order.
                    newSection.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
                }
            }
            // Closes the predicate only when at least one row opened it.
            if (isfirstattribute)
            {
                strXPath += "]";
            }
            // Values are placed between single quotes in the XPath, so a value must not itself
            // contain one.
            XmlNode RootCheckNode = XmlDoc.SelectSingleNode(strXPath);
            // The new element is returned whether or not it was appended; null comes only from the
            // "Version" check, so a non-null result can be a detached element when a match already
            // existed.
            if (parent != null && newSection != null && RootCheckNode == null)
                parent.AppendChild(newSection);

            return newSection;
        }

        /// <summary>
        /// This method adds the section to configuration
        /// </summary>
        /// <param name="XmlDoc">Instance of xml document</param>
        /// <param name="StrXPath">Xpath to select the node</param>
        /// <param name="ArrAttributes">Element Attributes</param>
        /// <param name="StrSectionName">Xmlelement to create</param>
        /// <param name="StrNamespacePrefix">Namespace</param>
        /// <param name="StrNamespaceUri">NameSpace url</param>
        /// <returns>Section node</returns>
        private static XmlNode AddSectionToConfig(ref XmlDocument XmlDoc, string StrXPath, string StrNamespacePrefix, string StrNamespaceUri, string StrSectionName, ref string[,] ArrAttributes)
        {
            // The prefix lets StrXPath address elements in a default namespace with names like
            // default:assemblyBinding, which an unprefixed XPath name would not match.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(XmlDoc.NameTable);
            nsmgr.AddNamespace(StrNamespacePrefix, StrNamespaceUri);
            XmlNode parent = XmlDoc.SelectSingleNode(StrXPath, nsmgr);

            string strXPath = StrXPath + "/" + StrSectionName;

            bool isfirstattribute = false;
            // Created in StrNamespaceUri so the new element belongs to the same namespace as the
            // assemblyBinding it is appended to.
            XmlElement newSection = XmlDoc.CreateElement(StrSectionName, StrNamespaceUri);
            // Same predicate building as the other overload, without the early exit for "Version"
            // values.
            if (ArrAttributes != null && ArrAttributes.Length > 0)
            {
                for (int i = 0; i < ArrAttributes.GetLength(0); i++)
                {
                    if (!isfirstattribute)
                    {
                        isfirstattribute = true;
                        strXPath = strXPath + "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    else
                    {
                        strXPath = strXPath + " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    newSection.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
                }
            }
            if (isfirstattribute)
                strXPath += "]";

            XmlNode RootCheckNode = XmlDoc.SelectSingleNode(strXPath, nsmgr);
            // With no attribute rows the element is appended regardless of existing siblings, so
            // each such call adds another; with rows it is appended only when nothing matches.
            if (parent != null && newSection != null && (RootCheckNode == null || !isfirstattribute))
                parent.AppendChild(newSection);

            return newSection;
        }

        /// <summary>
        /// This method updates the configuration entries in web.config
        /// </summary>
        /// <param name="XmlDoc">Instance of XmlDocument</param>
        /// <param name="StrXPath">Xpath of the XML element</param>
        /// <param name="ArrAttributes">Array of element attributes </param>
        private static void UpdateConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrElementName, ref string[,] ArrAttributes)
        {
            // Appends StrElementName under StrXPath unless an element matching every row but the
            // last already exists, so the last row is a value that takes no part in the check.
            bool isfirstAttribute = false;
            
            string strXPath = StrXPath + "/" + StrElementName;

            XmlElement newElement = XmlDoc.CreateElement(StrElementName);
            // Rows minus one is the number of rows used for matching; a one-row array is raised to
            // 1 so its single row is matched. Example: four rows give three matching rows plus one
            // held back. ArrAttributes must be non-null, since its length is read before the null
            // test.
            int totalCount = ArrAttributes.GetLength(0) - 1;
            if (totalCount == 0)
                totalCount =1;
            
            if (ArrAttributes != null && ArrAttributes.Length > 0)
            {
                for (int i = 0; i < totalCount; i++)
                {
                    if (!isfirstAttribute)
                    {
                        isfirstAttribute = true;
                        strXPath = strXPath + "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    else
                    {
                        strXPath = strXPath + " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    newElement.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
                }
            }
            if (isfirstAttribute)
                strXPath = strXPath + "]";

            // Only the first totalCount rows are checked: for verb, path, validate, type, an
            // existing add with the same verb, path and validate stops the insert even if its type
            // differs.
            XmlNode RootXMLNode = XmlDoc.SelectSingleNode(strXPath);
            if (RootXMLNode == null)
            {
                // True only for arrays of two or more rows; the held-back last row is set on the
                // new element only when it is about to be appended.
                if (totalCount < ArrAttributes.GetLength(0))
                {
                    if (strXPath.Contains("[@"))
                    {
                        strXPath = strXPath + " and @" + ArrAttributes[totalCount, 0] + "='" + ArrAttributes[totalCount, 1] + "'";
                    }
                    else
                    {
                        strXPath = strXPath + "[@" + ArrAttributes[totalCount, 0] + "='" + ArrAttributes[totalCount, 1] + "'";
                    }
                    newElement.SetAttribute(ArrAttributes[totalCount, 0], ArrAttributes[totalCount, 1]);
                }
                // The parent is looked up by the original StrXPath; if it is missing, nothing is
                // added and no error is raised.
                XmlNode RootNode = XmlDoc.SelectSingleNode(StrXPath);
                if (RootNode != null && newElement != null)
                    RootNode.AppendChild(newElement);
            }
        }

        /// <summary>
        /// This method updates the configuration entries in web.config
        /// </summary>
        /// <param name="XmlDoc">Instance of XmlDocument</param>
        /// <param name="StrXPath">Xpath of the XML element</param>
        /// <param name="StrAttributeName">Parent Attribute Name</param>
        /// <param name="StrAttributeValue">Parent Attribute Value</param>
        private static void UpdateConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrAttributeName, string StrAttributeValue)
        {
            // Sets or overwrites one attribute on the first node the XPath selects, such as
            // level="Full" on trust, and does nothing if none is found; that node must be an
            // element for the cast.
            XmlElement RootXMLElement = (XmlElement)XmlDoc.SelectSingleNode(StrXPath);

            if (RootXMLElement != null)
            {
                RootXMLElement.SetAttribute(StrAttributeName, StrAttributeValue);
            }
        }

        /// <summary>
        /// This method updates the configuration entries in web.config
        /// </summary>
        /// <param name="XmlDoc">Instance of XmlDocument</param>
        /// <param name="RootXMLElement">XML element in which the child element is to be appended</param>
        /// <param name="StrXPath">Xpath of the XML element</param>
        /// <param name="ArrAttributes">Array of element attributes </param>
        private static void UpdateConfigEntries(ref XmlDocument XmlDoc, XmlElement RootXMLElement, string StrXPath, string StrNamespacePrefix, string StrNamespaceUri, string StrElementName, ref string[,] ArrAttributes)
        {
            // Unlike the other array overload, every row takes part in the match, and the new
            // element goes into the RootXMLElement supplied by the caller rather than into a node
            // found by XPath.
            XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(XmlDoc.NameTable);
            nsmgr.AddNamespace(StrNamespacePrefix, StrNamespaceUri);

            bool isfirstAttribute = false;
            string strXPath = StrXPath + "/" + StrElementName;

            XmlElement newElement = XmlDoc.CreateElement(StrElementName, StrNamespaceUri);

            if (ArrAttributes != null && ArrAttributes.Length > 0)
            {
                for (int i = 0; i < ArrAttributes.GetLength(0); i++)
                {
                    if (!isfirstAttribute)
                    {
                        isfirstAttribute = true;
                        strXPath = strXPath + "[@" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    else
                    {
                        strXPath = strXPath + " and @" + ArrAttributes[i, 0] + "='" + ArrAttributes[i, 1] + "'";
                    }
                    newElement.SetAttribute(ArrAttributes[i, 0], ArrAttributes[i, 1]);
                }
            }
            if (isfirstAttribute)
                strXPath = strXPath + "]";
            XmlNode RootXMLNode = XmlDoc.SelectSingleNode(strXPath, nsmgr);
            // Nothing is appended when a match exists or when the caller passed a null parent
            // element.
            if (RootXMLNode == null && RootXMLElement != null && newElement != null)
                RootXMLElement.AppendChild(newElement);
        }

        /// <summary>
        /// This method resets the configuration entries in web.config
        /// </summary>
        /// <param name="WebApplication">Instance of Web Application</param>
        public static void ResetConfig(SPWebApplication WebApplication)
        {
            // A null web application is ignored without error.
            if (WebApplication != null)
            {
                // Uses the same Default zone path as UpdateApplicationWebConfig, so both methods
                // edit the same file.
                string StrWebConfigPath = GetVirtualDirectoryPath(WebApplication) + "/" + GeneralConstants.StrWebConfigFileName;
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.XmlResolver = null;
                try
                {
                    if (File.Exists(StrWebConfigPath))
                    {
                        XmlDoc.Load(StrWebConfigPath);

                        string StrAttributeValue = string.Empty;
                        if (XmlDoc != null)
                        {
                            XmlNode RootNode = XmlDoc.DocumentElement;
                            // Removes every child of configSections whose name attribute equals
                            // OrgChart in any letter case, which covers the section declaration
                            // added during the update.
                            DeleteConfigEntries(ref XmlDoc, "/configuration/configSections", "name", "OrgChart");
                            //Belloe will delete web.cofig entry for logging the exception
                            DeleteConfigEntries(ref XmlDoc, "/configuration/OrgChart", ref RootNode);
                          
                            // Only the OrgChart entries are removed; the System.Web.Extensions
                            // entries and any binding redirect stay in the saved file.
                            XmlDoc.Save(StrWebConfigPath);
                        }
                    }

                }
                catch (Exception)
                {
                    // A bare throw keeps the original stack trace; if loading or saving fails, the
                    // file is left as it was.
                    throw;
                }
            }
        }
        
        /// <summary>
        /// This method deletes specific config entry
        /// </summary>
        /// <param name="XmlDoc">Xml document instance for web config</param>
        /// <param name="StrXPath">XPath of element to be removed</param>
        /// <param name="XMLParentNode">Instance of Parent Node</param>
        private static void DeleteConfigEntries(ref XmlDocument XmlDoc, string StrXPath, ref XmlNode XMLParentNode)
        {
            // RemoveChild needs XMLRootnode to be a direct child of XMLParentNode;
            // /configuration/OrgChart sits directly under the document element that ResetConfig
            // passes. If the XPath matches nothing, the call does nothing.
            XmlNode XMLRootnode = XmlDoc.SelectSingleNode(StrXPath);
            if (XMLParentNode != null && XMLRootnode != null)
            {
                XMLParentNode.RemoveChild(XMLRootnode);
            }
        }

        /// <summary>
        /// This method deletes specific config entry
        /// </summary>
        /// <param name="XmlDoc">Xml document instance for web config</param>
        /// <param name="StrXPath">XPath of element to be removed</param>
        /// <param name="StrAttributeName">Parent Attribute Name</param>
        /// <param name="StrAttributeValue">Parent Attribute Value</param>
        private static void DeleteConfigEntries(ref XmlDocument XmlDoc, string StrXPath, string StrAttributeName, string StrAttributeValue)
        {
            XmlNode RootNode = XmlDoc.SelectSingleNode(StrXPath);

            XmlNodeList ChildNodes = RootNode != null ? RootNode.ChildNodes : null;

            if (ChildNodes != null && RootNode != null)
            {
                // ChildNodes is a live list, so removing a node shifts the later ones down by one
                // place.
                int TotalCount = ChildNodes.Count;
                for (int i = 0; i < TotalCount; i++)
                {
                    XmlNode ChildNode = ChildNodes[i];
                    // Both sides are lowercased, so "orgchart" and "OrgChart" both match; nodes
                    // without the attribute, such as comments, are skipped.
                    if (ChildNode != null && ChildNode.Attributes != null && ChildNode.Attributes[StrAttributeName] != null && ChildNode.Attributes[StrAttributeName].Value.ToLower().Equals(StrAttributeValue.ToLower()))
                    {
                        RootNode.RemoveChild(ChildNode);
                        TotalCount--;
                        // Decrementing both TotalCount and i makes the loop look at index i again.
                        // Example: children A, B, C with B matching: at i=1 B is removed, C moves
                        // to index 1, and i returns to 1 so C is checked.
                        i--;
                    }
                }
            }
        }
        #endregion

        #region Copy Files

        /// <summary>
        /// This method is used to get the virutal path of the Web Application
        /// </summary>
        /// <param name="webApp"></param>
        /// <returns></returns>
        private static string GetVirtualDirectoryPath(SPWebApplication webApp)
        {
            string virtualDirecPath = string.Empty;
            try
            {
                // Reads the IIS settings for the Default zone; ToString on the directory object
                // gives the physical path that web.config is appended to. Exceptions propagate
                // unchanged.
                virtualDirecPath = webApp.GetIisSettingsWithFallback(SPUrlZone.Default).Path.ToString();
            }
            catch (Exception)
            {
                throw;
            }
            return virtualDirecPath;
        }

        /// <summary>
        /// This method copies content into App_GlobalResources folder
        /// </summary>
        /// <param name="WebApplication"></param>
        public static void CopyFolder(SPWebApplication WebApplication)
        {
            // Goes through each zone the web application has IIS settings for, since each zone has
            // its own directory; a null WebApplication throws here.
            foreach (SPUrlZone urlZone in WebApplication.IisSettings.Keys)
            {
                if ((WebApplication.IisSettings[urlZone] != null) && (!string.IsNullOrEmpty(WebApplication.IisSettings[urlZone].Path.ToString())))
                {
                    LogException.WriteLog(" Entred CopyFolder Method for UrlZone : " + WebApplication.IisSettings[urlZone].Path.ToString(), "CopyFolder");

                    // Target folder for this zone, created if absent so the copy below has a
                    // destination.
                    string AppGResourcesFolderPath = WebApplication.IisSettings[urlZone].Path.ToString() + "/App_GlobalResources/1OrgChart";

                    if (!System.IO.Directory.Exists(AppGResourcesFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(AppGResourcesFolderPath);
                    }

                    // Source is the feature folder under SharePoint's TEMPLATE\FEATURES tree;
                    // Windows path APIs accept the mixed "\" and "/" separators.
                    // Directory.GetFiles throws if this folder does not exist.
                    string SourcePath_AppGlobalResources = SPUtility.GetGenericSetupPath("template\\features")
                               + "/1OrgChartFarmInstaller/AppResources/1OrgChart";

                    // Only .resx files at the top level of the source folder are copied;
                    // subfolders are not searched.
                    string[] xmlResxFiles = Directory.GetFiles(SourcePath_AppGlobalResources, "*.resx");

                    foreach (string f in xmlResxFiles)
                    {
                        // Remove path from the file name.
                        string fName = Path.GetFileName(f);

                        // Use the Path.Combine method to safely append the file name to the path.
                        // Will overwrite if the destination file already exists.
                        System.IO.File.Copy(f, Path.Combine(AppGResourcesFolderPath, fName), true);
                        // One log line per copied file, under the CopyFolder source name.
                        LogException.WriteLog("Copied file : " + fName, "CopyFolder");
                    }
                }
                else
                {
                    LogException.WriteLog("WebApplication.IisSettings[urlZone] is null or Path is empty", "CopyFolder");
                }
            }
        }

        /// <summary>
        /// This method deletes folder and  content into App_GlobalResources folder
        /// </summary>
        /// <param name="WebApplication"></param>
        public static void DeleteFolder(SPWebApplication WebApplication)
        {
            // Removes the whole 1OrgChart resource folder with its contents in each zone; other
            // folders in App_GlobalResources are left in place.
            foreach (SPUrlZone urlZone in WebApplication.IisSettings.Keys)
            {
                // A zone without an entry is skipped, as in CopyFolder.
                if ((WebApplication.IisSettings[urlZone] != null) && (!string.IsNullOrEmpty(WebApplication.IisSettings[urlZone].Path.ToString())))
                {
                    LogException.WriteLog(" Entred DeleteFolder Method for UrlZone : " + WebApplication.IisSettings[urlZone].Path.ToString(), "DeleteFolder");
                    string AppGResourcesFolderPath = WebApplication.IisSettings[urlZone].Path.ToString() + "/App_GlobalResources/1OrgChart";
                    // A missing folder is skipped, so a repeated call for the same zone only
                    // writes the entry log line.
                    if (System.IO.Directory.Exists(AppGResourcesFolderPath))
                    {
                        System.IO.Directory.Delete(AppGResourcesFolderPath, true);
                        LogException.WriteLog("Folder deleted ", "DeleteFolder");
                    }
                }
                else
                {
                    LogException.WriteLog("WebApplication.IisSettings[urlZone] is null or Path is empty", "DeleteFolder");
                }
            }
        }
        #endregion
    }
}
