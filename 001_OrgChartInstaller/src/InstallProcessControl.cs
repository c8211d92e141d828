/*
 * Runs one installer operation (install, update, upgrade, repair, remove or uninstall) as an
 * ordered list of command objects, advanced by a Windows Forms timer that fires once a second on
 * the UI thread. Open builds the execute list for the static Operation and, for install and repair
 * only, a rollback list that reuses the same command instances. TimerEventInstall runs one step
 * per tick, and a command that returns false is polled again on a later tick. An exception or a
 * cancel request makes InitiateRollback switch the timer to TimerEventRollback, which calls
 * Rollback on each entry of the rollback list. HandleCompletion then builds a completion page from
 * the messages gathered by the static logger and picks its title from the error count, so
 * Operation must be set before Open runs.
 */
namespace OrgChartInstaller {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using SyviTra;
    using SyviTra.Common;
    using ElmeDex;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System.ServiceProcess;
    using System.Diagnostics;


    /// <content>
    /// A implementation of the <see cref="InstallerControl"/> class to show the installation progress.
    /// </content>
    public partial class InstallProcessControl : InstallerControl {
        #region Fields

        /// <summary>
        /// Shared by the whole control and every nested command. Info and Error calls also store
        /// their text for the completion page, and every level appends to InstallerLog.txt beside
        /// the executable. Because the field is static, stored messages build up across all
        /// instances in the same process.
        /// </summary>
        private static readonly MessageCollector log = new MessageCollector(LogManager.GetLogger());
        /// <summary>
        /// Limit for one solution job. WaitForJobCompletionCommand throws "Timeout error" when a
        /// job still exists this long after its first poll, and the "max. 15 minutes" wording in
        /// Open's wait descriptions matches it.
        /// </summary>
        private static readonly TimeSpan JobTimeout = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Process-wide and Install by default. Open, the Load handler, HandleCompletion,
        /// AddOrUpdateLicense and several command descriptions and Execute methods read it, so it
        /// has to be assigned through Operation before Open is called.
        /// </summary>
        private static InstallOperation operation = InstallOperation.Install;

        /// <summary>
        /// Drives the command loop at 1000 ms once Open starts it. Each tick handler stops it first
        /// and starts it again only when another tick is needed. InitiateRollback replaces it with
        /// a new timer bound to TimerEventRollback.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Set on the first false poll of any command marked ExcuteTillTimeOut. bFirst is set only
        /// once, so the five-minute notice in TimerEventInstall counts from the first such poll of
        /// the whole run. For example, in an upgrade the second wait step inherits the start time
        /// of the first.
        /// </summary>
        DateTime CommandStartTime;
        bool bFirst = false;
        /// <summary>
        /// Both lists are built by Open. The rollback list holds the very instances from the
        /// execute list, so state captured during Execute, such as
        /// RegisterVersionNumberCommand.oldVersion, is still there when Rollback runs.
        /// </summary>
        private CommandList executeCommands;
        private CommandList rollbackCommands;
        /// <summary>
        /// Index into whichever list is running. Open sets it to 0 for execution, and
        /// InitiateRollback sets it to 0 again for the rollback list.
        /// </summary>
        private int nextCommand;
        /// <summary>
        /// Counts false results in a row from a command that is not marked ExcuteTillTimeOut. It
        /// goes back to 0 when a command completes, and the third false in a row throws and starts
        /// rollback.
        /// </summary>
        private int retryCount;
        /// <summary>
        /// Set by HandleCompletion. RequestCancel uses it to choose between passing the cancel to
        /// the base class and setting requestCancel.
        /// </summary>
        private bool completed;
        /// <summary>
        /// Set by RequestCancel and read at the start of each install tick. A cancel therefore
        /// takes effect only between steps, never during one.
        /// </summary>
        private bool requestCancel;
        /// <summary>
        /// Raised by a failed step or a cancel. HandleCompletion shows the "Failed" title whenever
        /// it is nonzero.
        /// </summary>
        private int errors;
        /// <summary>
        /// Counts rollback steps that threw. It only picks the wording of the final status line and
        /// does not change the completion title.
        /// </summary>
        private int rollbackErrors;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallProcessControl"/> class.
        /// </summary>
        public InstallProcessControl() {
            // The error picture and text box stay hidden until TimerEventInstall catches an
            // exception. Titles are set in the Load handler because it uses the hosting Form.
            this.InitializeComponent();
            this.errorPictureBox.Visible = false;
            this.errorDetailsTextBox.Visible = false;
            this.Load += this.InstallProcessControl_Load;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Lets other installer classes in the assembly choose the operation before this page is
        /// opened.
        /// </summary>
        internal static InstallOperation Operation {
            get {
                return operation;
            }
            set {
                operation = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Base for every step. Execute returns true when the step is done and false to be polled
        /// again on the next tick, and it throws to start rollback. Rollback follows the same rule
        /// in TimerEventRollback, except that an exception there is counted and the step is
        /// skipped. The default bodies return true at once, so a subclass without an override does
        /// nothing in that direction.
        /// </summary>
        private abstract class Command {
            /// <summary>
            /// When true, TimerEventInstall polls a false-returning Execute with no retry limit and
            /// relies on the command's own timeout. When false, three false results in a row abort
            /// the run.
            /// </summary>
            bool _excuteTillTimeOut;
            private readonly InstallProcessControl parent;

            /// <summary>
            /// Shown in descriptionLabel before the step first runs. Open reads the first entry's
            /// Description as soon as the list is built.
            /// </summary>
            internal abstract string Description {
                get;
            }

            internal bool ExcuteTillTimeOut { get { return _excuteTillTimeOut; } set { _excuteTillTimeOut = value; } }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.Diagnostics.Debug.WriteLine(System.String)", Justification="Debug code.")]
            protected Command(InstallProcessControl parent, bool excuteTillTimeOut) {
                this.parent = parent;
                this._excuteTillTimeOut = excuteTillTimeOut;
            }

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.Diagnostics.Debug.WriteLine(System.String)", Justification="Debug code.")]
            protected Command(InstallProcessControl parent) {
                this.parent = parent;
            }

            internal InstallProcessControl Parent {
                get {
                    return this.parent;
                }
            }

            /// <summary>
            /// The default treats the step as complete, which suits commands with nothing to
            /// execute.
            /// </summary>
            protected internal virtual bool Execute() {
                return true;
            }

            /// <summary>
            /// The default treats rollback as complete, so commands without an override are passed
            /// over in the rollback list at the cost of one tick.
            /// </summary>
            protected internal virtual bool Rollback() {
                return true;
            }

            /// <summary>
            /// Runs stsadm.exe with the given arguments, with no window and no shell, and blocks
            /// the UI thread until the process exits. Only a failure to start or wait raises an
            /// error. The process exit code is not read, so a failing stsadm operation still counts
            /// as success here. Exceptions are logged and rethrown, and every caller wraps them in
            /// InstallException.
            /// </summary>
            protected static void TimerServiceProcess(string strArguments) {
                log.Error(" ***** Running Process for Timer Service Feature ****** ");
                try {
                    // The executable is expected at a fixed path under the Common Program Files
                    // folder, joined as a string, so a missing file shows up as an exception from
                    // Start.
                    string strStsAdmLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\Microsoft Shared\\web server extensions\\12\\BIN\\stsadm.exe";
                    Process DeployGPI = new Process();
                    DeployGPI.EnableRaisingEvents = true;
                    DeployGPI.StartInfo.CreateNoWindow = true;

                    DeployGPI.StartInfo.FileName = strStsAdmLocation;

                    DeployGPI.StartInfo.UseShellExecute = false;

                    DeployGPI.StartInfo.Arguments = strArguments;
                    DeployGPI.Start();
                    DeployGPI.WaitForExit();
                    // The arguments are logged only after the process has exited, so a run that
                    // hangs leaves no argument line in the log.
                    log.Error(" Arguments are :  " + strArguments);
                    log.Error(" ***** Process for Timer Service Feature Successfully****** ");
                } catch (Exception ex) {
                    log.Error("Exception occured in TimerServiceProcess Exception : " + ex.ToString());
                    throw;
                }
            }
        }

        /// <summary>
        /// A named List&lt;Command&gt; used for both the execute and the rollback sequence.
        /// </summary>
        private class CommandList : List<Command> {
        }

        /// <summary>
        /// Base for the web.config steps. It supplies ResetConfig, which removes the modifications
        /// tagged with one owner string, and a lookup of the Default-zone IIS path.
        /// </summary>
        private abstract class ConfigCommand : Command {
            /// <summary>
            /// ResetConfig removes only the entries whose Owner equals this string exactly, and
            /// UpdateConfig uses the same value for the product settings.
            /// </summary>
            private string OwnerModif = "BraleTo_1OrgChart_WebConfig_Owner";

            /// <summary>
            /// Only parent reaches the base class. Subclasses read the targets from options in
            /// their own constructors.
            /// </summary>
            protected ConfigCommand(InstallProcessControl parent, InstallOptions Options)
                : base(parent) {
            }

            /// <summary>
            /// Walks WebConfigModifications from the end so that removing an entry does not shift
            /// the ones not yet visited. For example, with 5 entries where indexes 1 and 3 match,
            /// removing 3 first leaves index 1 where it was. Update runs only when something was
            /// removed. A null application does nothing, any failure becomes an InstallException,
            /// and the caller must still call ApplyWebConfigModifications to write the files.
            /// </summary>
            protected void ResetConfig(SPWebApplication WebApplication) {
                if (WebApplication != null) {
                    try {
                        Collection<SPWebConfigModification> modifications = WebApplication.WebConfigModifications;
                        int count = modifications.Count;
                        for (int i = count - 1; i >= 0; i--) {
                            SPWebConfigModification mod = modifications[i];
                            if (mod.Owner == OwnerModif) {
                                modifications.Remove(mod);
                            }
                        }

                        if (count != modifications.Count) {
                            WebApplication.Update();
                        }
                    } catch (Exception ex) {
                        throw new InstallException(ex.Message, ex);
                    }
                }
            }

            /// <summary>
            /// Returns the IIS path of the Default zone, using the fallback lookup when that zone
            /// has no settings of its own. Any failure becomes an InstallException.
            /// </summary>
            protected string GetVirtualDirectoryPath(SPWebApplication webApp) {
                string strVirtualDir = string.Empty;
                try {
                    strVirtualDir = webApp.GetIisSettingsWithFallback(SPUrlZone.Default).Path.ToString();
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
                return strVirtualDir;
            }
        }

        /// <summary>
        /// Adds the Ajax entries and the product's config entries to web.config. Entries are queued
        /// in mListModifications, moved into the application's WebConfigModifications by
        /// SaveWebConfig, and stored by Update. Execute applies the changes to the farm once, after
        /// all applications are done.
        /// </summary>
        private class UpdateConfig : ConfigCommand {
            /// <summary>
            /// A snapshot of options.Targets taken when the command is built. It is null when no
            /// targets were chosen, and then Execute acts only during an upgrade.
            /// </summary>
            private readonly Collection<SPWebApplication> WebApplications;

            /// <summary>
            /// The batch still waiting to be moved into an application. AddConfigurationToWebConfig
            /// ends with SaveWebConfig, so the batch is empty again before the next application
            /// starts.
            /// </summary>
            private List<SPWebConfigModification> mListModifications = new List<SPWebConfigModification>();
            /// <summary>
            /// Two owner tags keep the product entries and the Ajax entries apart in the
            /// application's modification collection.
            /// </summary>
            string OwnerModif = "BraleTo_1OrgChart_WebConfig_Owner";
            string OwnerAjaxModif = "BraleTo_1OrgChart_WebConfig_Ajax_Owner";

            internal UpdateConfig(InstallProcessControl parent, InstallOptions options)
                : base(parent, options) {

                // Copies the targets into a Collection because the same collection type is used in
                // the upgrade branch of Execute.
                if (options.Targets.Count > 0) {
                    this.WebApplications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in options.Targets) {
                        this.WebApplications.Add(webApp);
                    }
                }
                else {
                    this.WebApplications = null;
                }    
            }

            internal override string Description {
                get {
                    return "Updating the web config of the web application.";
                }
            }

            /// <summary>
            /// With targets, each one receives the entries and is updated. Without targets, and
            /// only during an upgrade, the web applications the solution is already deployed to are
            /// used instead. In any other operation without targets nothing changes and the step
            /// still succeeds. Only IO, argument and SQL errors are wrapped here, while
            /// UpdateApplicationWebConfig already turns its own failures into InstallException.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    if (this.WebApplications != null) {
                        log.Info("***** Updating Config *****");
                        foreach (SPWebApplication WebApplication in this.WebApplications) {
                            log.Info("***** Updating " + WebApplication.DisplayName + " Config *****");
                            this.UpdateApplicationWebConfig(WebApplication);
                            log.Info("***** Updated Successfully " + WebApplication.DisplayName + " Config *****");
                        }
                        // Called once after the loop, so the farm writes the queued changes of all
                        // applications in a single pass.
                        SPFarm.Local.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                        log.Info("***** Config Updated*****");
                    }
                    else if (InstallProcessControl.Operation == InstallOperation.Upgrade) {
                        SPFarm farm = SPFarm.Local;
                        // Looked up by solution id. A missing solution, or one with no deployed
                        // applications, leaves config untouched.
                        SPSolution solution = farm.Solutions[InstallConfiguration.ProductSolutionId];
                        if (solution != null && solution.DeployedWebApplications != null) {
                            log.Info("***** Updating Config *****");
                            foreach (SPWebApplication WebApplication in solution.DeployedWebApplications) {
                                log.Info("***** Updating " + WebApplication.DisplayName + " Config *****");
                                this.UpdateApplicationWebConfig(WebApplication);
                                log.Info("***** Updated Successfully " + WebApplication.DisplayName + " Config *****");
                            }
                            SPFarm.Local.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                            log.Info("***** Config Updated*****");
                        }
                    }

                    return true;
                } catch (IOException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (ArgumentException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Undoes Execute for the stored targets only, by removing the entries tagged with the
            /// product owner and applying the change to the farm. Without targets nothing is reset.
            /// </summary>
            protected internal override bool Rollback() {
                if (this.WebApplications != null) {
                    log.Info("***** Reseting Config *****");
                    foreach (SPWebApplication WebApplication in this.WebApplications) {
                        log.Info("***** Reseting " + WebApplication.DisplayName + " Config *****");
                        this.ResetConfig(WebApplication);
                        log.Info("***** Reset Succesfully " + WebApplication.DisplayName + " Config *****");
                    }
                    SPFarm.Local.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                    log.Info("***** Config Reset *****");
                }
                
                return true;
            }

            /// <summary>
            /// AddConfigurationToWebConfig only moves entries into the collection, and Update is
            /// what stores them on the web application. A null application is passed over.
            /// </summary>
            private void UpdateApplicationWebConfig(SPWebApplication WebApplication) {
                if (WebApplication != null) {
                    try {
                        this.AddConfigurationToWebConfig(WebApplication);
                        WebApplication.Update();
                    } catch (Exception ex) {
                        throw new InstallException(ex.Message, ex);
                    }
                }
            }

            /// <summary>
            /// Writes each byte as two lower-case hex digits. The leading zero is added by hand for
            /// values below 16 because "{0:x}" alone gives one digit. For example, bytes {0x31,
            /// 0x05, 0xbf} become "3105bf" and not "315bf".
            /// </summary>
            StringBuilder ConvertByteToString(byte[] publicKeyTokenValue) {
                StringBuilder publicKeyToken = new StringBuilder();
                foreach (byte bitem in publicKeyTokenValue) {
                    if (bitem < 16) {
                        publicKeyToken.AppendFormat("0{0:x}", bitem);
                    }
                    else {
                        publicKeyToken.AppendFormat("{0:x}", bitem);
                    }
                }
                return publicKeyToken;
            }

            /// <summary>
            /// Queues entries parent first. Every section group, pages, controls,
            /// system.web.extensions and system.webServer node is queued before the entries whose
            /// XPath points inside it. Except where noted, each entry is an EnsureChildNode with
            /// Sequence 0, whose name is an XPath inside the parent path that finds an existing
            /// node so the same element is not added twice.
            /// </summary>
            protected void AddConfigurationToWebConfig(SPWebApplication app) {
               
                #region Ajax

                // An EnsureAttribute entry: it sets the level attribute of system.web/trust to
                // Full, under the Ajax owner.
                UpdateAttributeValue("level", "configuration/system.web/trust", "Full", OwnerAjaxModif);
                SaveWebConfig(app);
                Assembly asmb;

                // Picks a System.Web.Extensions assembly by its simple name only. If none is found
                // the whole Ajax block is skipped and only the product settings below are added.
                asmb = Assembly.LoadWithPartialName("System.Web.Extensions");
                Version systemExtensionVersion;
                String hVersion = string.Empty;
                StringBuilder publicKeyToken;

                string name;
                string xpath;
                string content;

                if (asmb != null) {
                    systemExtensionVersion = asmb.GetName().Version;
                    hVersion = systemExtensionVersion.ToString().Trim();
                    byte[] publicKeyTokenValue = asmb.GetName().GetPublicKeyToken();
                    publicKeyToken = ConvertByteToString(publicKeyTokenValue);

                    // First link of the chain system.web.extensions, scripting, webServices. Each
                    // group's name predicate is the same path that later entries use as their
                    // parent XPath.
                    name = "sectionGroup[@name='system.web.extensions']";
                    xpath = "configuration/configSections";
                    content = "<sectionGroup name='system.web.extensions' type='System.Web.Configuration.SystemWebExtensionsSectionGroup, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' ></sectionGroup>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);


                    name = "sectionGroup[@name='scripting']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']";
                    content = "<sectionGroup name='scripting' type='System.Web.Configuration.ScriptingSectionGroup, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' ></sectionGroup>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // The sections are queued under the scripting group after that group's entry
                    // has been queued.
                    name = "section[@name='scriptResourceHandler']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']";
                    content = "<section name='scriptResourceHandler' type='System.Web.Configuration.ScriptingScriptResourceHandlerSection, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' requirePermission='false' allowDefinition='MachineToApplication'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);


                    name = "sectionGroup[@name='webServices']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']";
                    content = "<sectionGroup name='webServices' type='System.Web.Configuration.ScriptingWebServicesSectionGroup, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'></sectionGroup>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // Three sections go under webServices, and all of them are queued before the
                    // batch is saved.
                    name = "section[@name='jsonSerialization']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']/sectionGroup[@name='webServices']";
                    content = "<section name='jsonSerialization' type='System.Web.Configuration.ScriptingJsonSerializationSection, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' requirePermission='false' allowDefinition='Everywhere' />";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "section[@name='profileService']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']/sectionGroup[@name='webServices']";
                    content = "<section name='profileService' type='System.Web.Configuration.ScriptingProfileServiceSection, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' requirePermission='false' allowDefinition='MachineToApplication' />";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "section[@name='authenticationService']";
                    xpath = "configuration/configSections/sectionGroup[@name='system.web.extensions']/sectionGroup[@name='scripting']/sectionGroup[@name='webServices']";
                    content = "<section name='authenticationService' type='System.Web.Configuration.ScriptingAuthenticationServiceSection, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' requirePermission='false' allowDefinition='MachineToApplication' />";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // Uses the EnsureSection type instead of EnsureChildNode for the pages
                    // element. Its attributes tie page parsing to the SharePoint page parser
                    // filter type named in the string.
                    AddSection("pages", "configuration/system.web", "<pages enableSessionState='false' enableViewState='true' enableViewStateMac='true' validateRequest='false' pageParserFilterType='Microsoft.SharePoint.ApplicationRuntime.SPPageParserFilter, Microsoft.SharePoint, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c' asyncTimeout='7'/>", OwnerAjaxModif);
                    SaveWebConfig(app);
                    // An empty controls element is created so that the following add entry has a
                    // parent to attach to.
                    AddNodeValue("controls", "configuration/system.web/pages", "<controls />", OwnerAjaxModif);
                    SaveWebConfig(app);

                    // The name matches on the namespace plus an assembly attribute that only
                    // contains the assembly name. An existing entry is therefore found whatever
                    // version it carries.
                    name = "add[@namespace='System.Web.UI'][contains(@assembly, 'System.Web.Extensions')]";
                    xpath = "configuration/system.web/pages/controls";
                    content = "<add tagPrefix='asp' namespace='System.Web.UI' assembly='System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' />";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    // Registers the assembly for page compilation under
                    // system.web/compilation/assemblies.
                    name = "add[contains(@assembly, 'System.Web.Extensions')]";
                    xpath = "configuration/system.web/compilation/assemblies";
                    content = "<add assembly='System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' /> ";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // The three httpHandlers entries are told apart by path, and each name also
                    // checks the handler type text.
                    name = "add[@path='*.asmx'][contains(@type, 'System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions')]";
                    xpath = "configuration/system.web/httpHandlers";
                    content = "<add verb='*' path='*.asmx' validate='false' type='System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "add[@path='*_AppService.axd'][contains(@type, 'System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions')]";
                    xpath = "configuration/system.web/httpHandlers";
                    content = "<add verb='*' path='*_AppService.axd' validate='false' type='System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "add[@path='ScriptResource.axd'][contains(@type, 'System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions')]";
                    xpath = "configuration/system.web/httpHandlers";
                    content = "<add verb='GET,HEAD' path='ScriptResource.axd' type='System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' validate='false'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // The classic-pipeline module. A matching module is queued for
                    // system.webServer further down.
                    name = "add[@name='ScriptModule'][contains(@type, 'System.Web.Handlers.ScriptModule, System.Web.Extensions')]";
                    xpath = "configuration/system.web/httpModules";
                    content = "<add name='ScriptModule' type='System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);
                    SaveWebConfig(app);

                    // The empty containers system.web.extensions, scripting and webServices are
                    // created in parent-to-child order, each saved before the next.
                    AddNodeValue("system.web.extensions", "configuration", "<system.web.extensions />", OwnerAjaxModif);
                    SaveWebConfig(app);
                    AddNodeValue("scripting", "configuration/system.web.extensions", "<scripting />", OwnerAjaxModif);
                    SaveWebConfig(app);
                    AddNodeValue("webServices", "configuration/system.web.extensions/scripting", "<webServices />", OwnerAjaxModif);
                    SaveWebConfig(app);

                    // Creates the system.webServer, modules and handlers containers that the
                    // integrated-mode entries below need.
                    AddNodeValue("system.webServer", "configuration", "<system.webServer />", OwnerAjaxModif);
                    AddNodeValue("modules", "configuration/system.webServer", "<modules />", OwnerAjaxModif);
                    AddNodeValue("handlers", "configuration/system.webServer", "<handlers />", OwnerAjaxModif);
                    SaveWebConfig(app);

                    // Sets validateIntegratedModeConfiguration to false so that the
                    // classic-pipeline handlers and modules added above can sit beside the
                    // system.webServer ones.
                    AddNodeValue("validation[@validateIntegratedModeConfiguration='false']", "configuration/system.webServer", "<validation validateIntegratedModeConfiguration='false'/>", OwnerAjaxModif);

                    name = "add[@name='ScriptModule'][contains(@type, 'System.Web.Handlers.ScriptModule, System.Web.Extensions')]";
                    xpath = "configuration/system.webServer/modules";
                    content = "<add name='ScriptModule' preCondition='managedHandler' type='System.Web.Handlers.ScriptModule, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    // Adds a remove element for the named handler, listed before the add elements
                    // that follow it.
                    AddNodeValue("remove[@name='WebServiceHandlerFactory-Integrated']", "configuration/system.webServer/handlers", "<remove name='WebServiceHandlerFactory-Integrated' />", OwnerAjaxModif);

                    name = "add[@name='ScriptHandlerFactory'][contains(@type, 'System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions')]";
                    xpath = "configuration/system.webServer/handlers";
                    content = "<add name='ScriptHandlerFactory' verb='*' path='*.asmx' preCondition='integratedMode' type='System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "add[@name='ScriptHandlerFactoryAppServices'][contains(@type, 'System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions')]";
                    xpath = "configuration/system.webServer/handlers";
                    content = "<add name='ScriptHandlerFactoryAppServices' verb='*' path='*_AppService.axd' preCondition='integratedMode' type='System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "'/>";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    name = "add[@name='ScriptResource'][contains(@type, 'System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions')]";
                    xpath = "configuration/system.webServer/handlers";
                    content = "<add name='ScriptResource' preCondition='integratedMode' verb='GET,HEAD' path='ScriptResource.axd' type='System.Web.Handlers.ScriptResourceHandler, System.Web.Extensions, Version=" + hVersion + ", Culture=neutral, PublicKeyToken=" + publicKeyToken + "' />";
                    AddNodeValue(name, xpath, content, OwnerAjaxModif);

                    SaveWebConfig(app);

                    string hOldVersion = "1.0.0.0-" + hVersion;

                    // The redirect is added only when the version found differs from this fixed
                    // version string.
                    if (hVersion != "1.0.61025.0")
                    {
                        name = "*[local-name()='dependentAssembly'][*/@name='System.Web.Extensions']";
                        // The assemblyBinding element is in the urn:schemas-microsoft-com:asm.v1
                        // namespace, so a plain element name in XPath would not match it.
                        // local-name() and namespace-uri() select it no matter which prefix the
                        // file uses.
                        xpath = "configuration/runtime/*[local-name()='assemblyBinding' and namespace-uri()='urn:schemas-microsoft-com:asm.v1']";
                        content = "<dependentAssembly><assemblyIdentity name='System.Web.Extensions' publicKeyToken='" + publicKeyToken + "' culture='neutral' /><bindingRedirect oldVersion='" + hOldVersion + "' newVersion='" + hVersion + "' /></dependentAssembly>";
                        AddNodeValue(name, xpath, content, OwnerAjaxModif);
                        SaveWebConfig(app);
                    }
                }

                #endregion

                #region OrgChart Settings
                // These entries are added whether or not System.Web.Extensions was found. They
                // declare a section handled by NameValueFileSectionHandler, add the section
                // element itself, and add a LogFilePath key with an empty value, all under the
                // product owner that ResetConfig removes.
                name = "section[@name='OrgChart'][contains(@type, 'System.Configuration.NameValueFileSectionHandler, System, Version=1.0.5000.0')]";
                xpath = "configuration/configSections";
                content = "<section name='OrgChart' type='System.Configuration.NameValueFileSectionHandler, System, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089' />";
                AddNodeValue(name, xpath, content, OwnerModif);
                this.SaveWebConfig(app);

                AddNodeValue("OrgChart", "configuration", "<OrgChart />", OwnerModif);
                this.SaveWebConfig(app);

                AddNodeValue("add[@key='LogFilePath']", "configuration/OrgChart", "<add key='LogFilePath' value='' />", OwnerModif); 
                this.SaveWebConfig(app);
                #endregion
            }

            /// <summary>
            /// Only queues an EnsureChildNode entry. Nothing reaches the web application until
            /// SaveWebConfig runs.
            /// </summary>
            protected void AddNodeValue(string name, string xpath, string scriptResource, string owner) {
                this.mListModifications.Add(this.GetSPWebModifChild(name, xpath, scriptResource, owner));
            }

            /// <summary>
            /// Only queues an EnsureSection entry.
            /// </summary>
            protected void AddSection(string name, string xpath, string scriptResource, string owner) {
                this.mListModifications.Add(this.GetSPWebModifSection(name, xpath, scriptResource, owner));
            }

            /// <summary>
            /// Only queues an EnsureAttribute entry, where name is the attribute name and value its
            /// value at the given XPath.
            /// </summary>
            protected void UpdateAttributeValue(string name, string xpath, string value, string owner) {
                this.mListModifications.Add(this.GetSPWebModifAttribut(name, xpath, value, owner));
            }

            /// <summary>
            /// Every builder uses Sequence 0, so the order of the entries comes only from the order
            /// in which they are queued and saved.
            /// </summary>
            protected SPWebConfigModification GetSPWebModifChild(string name, string xpath, string scriptResource, string owner) {
                SPWebConfigModification scriptModification = new SPWebConfigModification(name, xpath);
                scriptModification.Owner = owner;
                scriptModification.Sequence = 0;
                scriptModification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                scriptModification.Value = scriptResource;
                return scriptModification;
            }

            protected SPWebConfigModification GetSPWebModifSection(string name, string xpath, string scriptResource, string owner) {
                SPWebConfigModification scriptModification = new SPWebConfigModification(name, xpath);
                scriptModification.Owner = owner;
                scriptModification.Value = scriptResource;
                scriptModification.Sequence = 0;
                scriptModification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureSection;
                return scriptModification;
            }

            protected SPWebConfigModification GetSPWebModifAttribut(string name, string xpath, string value, string owner) {
                SPWebConfigModification scriptModification = new SPWebConfigModification(name, xpath);
                scriptModification.Owner = owner;
                scriptModification.Sequence = 0;
                scriptModification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute;
                scriptModification.Value = value;
                return scriptModification;
            }

            /// <summary>
            /// Moves each queued entry into the application's WebConfigModifications and empties
            /// the queue. It does not call Update, so the entries are not stored until
            /// UpdateApplicationWebConfig calls it.
            /// </summary>
            protected void SaveWebConfig(SPWebApplication application) {
                foreach (SPWebConfigModification mod in mListModifications) {
                    application.WebConfigModifications.Add(mod);
                }
                mListModifications.Clear();
            }

          
        }

        /// <summary>
        /// Used by Remove. It removes the product-owner entries from each chosen target and applies
        /// the change to the farm. It has no Rollback, so the base method's true is used.
        /// </summary>
        private class ResetConfig : ConfigCommand {
            private readonly Collection<SPWebApplication> WebApplications;

            internal ResetConfig(InstallProcessControl parent, InstallOptions Options)
                : base(parent, Options) {

                // As in UpdateConfig, no targets means a null list, and then Execute returns true
                // without changes.
                if (Options.Targets.Count > 0) {
                    this.WebApplications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in Options.Targets) {
                        this.WebApplications.Add(webApp);
                    }
                }
                else {
                    this.WebApplications = null;
                }
            }

            internal override string Description {
                get {
                    return "Resetting the web config of the web application.";
                }
            }

            protected internal override bool Execute() {
                try {
                    if (this.WebApplications != null) {
                        log.Info("***** Reseting Config *****");
                        foreach (SPWebApplication WebApplication in this.WebApplications) {
                            log.Info("***** Reseting " + WebApplication.DisplayName + " Config *****");
                            this.ResetConfig(WebApplication);
                            log.Info("***** Reset Succesfully " + WebApplication.DisplayName + " Config *****");
                        }

                        SPFarm.Local.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                        log.Info("***** Config Reset *****");
                    }

                    return true;
                } catch (IOException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (ArgumentException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Used by Upgrade and Uninstall. It resets every web application the solution is deployed
        /// to instead of a target list. When the solution is missing nothing is reset and the step
        /// still succeeds.
        /// </summary>
        private class ResetAllConfig : ConfigCommand {
            internal ResetAllConfig(InstallProcessControl parent, InstallOptions Options)
                : base(parent, Options) {
            }

            internal override string Description {
                get {
                    return "Resetting the web configs of all the deployed web application.";
                }
            }

            protected internal override bool Execute() {
                try {
                    log.Info("***** Reseting Config *****");
                    // The inner catch wraps any exception from the lookup, the resets or the apply
                    // in an InstallException.
                    try {

                        SPFarm farm = SPFarm.Local;
                        SPSolution solution = farm.Solutions[InstallConfiguration.ProductSolutionId];
                        // A null DeployedWebApplications, or an empty one, leaves config
                        // untouched.
                        if (solution != null && solution.DeployedWebApplications != null) {
                            foreach (SPWebApplication WebApplication in solution.DeployedWebApplications) {
                                try {
                                    log.Info("***** Reseting " + WebApplication.DisplayName + " Config *****");
                                    this.ResetConfig(WebApplication);
                                    log.Info("***** Reset Succesfully " + WebApplication.DisplayName + " Config *****");
                                } catch (Exception ex) {
                                    throw new InstallException(ex.Message, ex);
                                }
                            }

                            // Runs only when the solution was found, after every deployed
                            // application has been reset.
                            SPFarm.Local.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();

                        }
                        log.Info("***** Config Reset Succesfully *****");
                        return true;
                    } catch (Exception ex) {
                        throw new InstallException(ex.Message, ex);
                    }
                } catch (IOException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (ArgumentException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Base for steps that remove the solution from the farm's solution store.
        /// </summary>
        private abstract class SolutionCommand : Command {
            protected SolutionCommand(InstallProcessControl parent)
                : base(parent) {
            }

            /// <summary>
            /// Deletes the solution only when it exists and is not deployed. A solution that is
            /// still deployed is left in the store without an error, which is why removal follows a
            /// finished retraction in every list built by Open.
            /// </summary>
            protected void RemoveSolution() {
                try {
                    SPFarm farm = SPFarm.Local;
                    SPSolution solution = farm.Solutions[InstallConfiguration.ProductSolutionId];

                    if (solution != null && !solution.Deployed) {
                        solution.Delete();
                    }
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Adds the solution package to the farm store. Its Rollback removes it again, subject to
        /// RemoveSolution's rule about deployed solutions.
        /// </summary>
        private class AddSolutionCommand : SolutionCommand {
            internal AddSolutionCommand(InstallProcessControl parent)
                : base(parent) {
            }

            internal override string Description {
                get {
                    return "Adding solution to the SharePoint solution store.";
                }
            }

            /// <summary>
            /// The configured file name is relative to the installer's folder. For example, "x.wsp"
            /// becomes StartupPath + "\x.wsp". An empty setting throws before the farm is touched.
            /// </summary>
            protected internal override bool Execute() {
                string solutionFile = InstallConfiguration.ProductSolutionFile;

                if (string.IsNullOrEmpty(solutionFile)) {
                    throw new InstallException("Configuration error. No solution file specified.");
                }

                solutionFile = Application.StartupPath + "\\" + solutionFile;

                try {
                    SPFarm farm = SPFarm.Local;
                    farm.Solutions.Add(solutionFile);

                    return true;
                } catch (IOException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (ArgumentException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }

            protected internal override bool Rollback() {
                this.RemoveSolution();
                return true;
            }
        }

        /// <summary>
        /// Executes the license-manager install and, on rollback, uninstalls it only when no
        /// licenses exist or the manager is not in use for the configured token.
        /// </summary>
        private class InstallLicenseManager : Command {
            private byte[] KeyFileBytes;
            InstallOptions options;
            internal InstallLicenseManager(InstallProcessControl parent, InstallOptions Options)
                : base(parent) {
                // Uploaded key bytes and options are kept at construction time. Execute does not
                // read them.
                this.KeyFileBytes = Options.UploadedFileBytes;
                this.options = Options;
            }

            /// <summary>
            /// Text follows the current operation. Repair and the other operations get the install
            /// text.
            /// </summary>
            internal override string Description {
                get {
                    if (InstallProcessControl.operation == InstallOperation.Install)
                        return "Installing License Manager, it may take at max 15 minutes";
                    else if (InstallProcessControl.operation == InstallOperation.Upgrade)
                        return "Upgrading the License Manager to the latest version, it may take at max 15 minutes";
                    else if (InstallProcessControl.operation == InstallOperation.Update)
                        return "Updating the License Manager to the latest version, it may take at max 15 minutes";
                    else
                        return "Installing License Manager, it may take at max 15 minutes";
                }
            }

            protected internal override bool Execute() {
                return LicenseManagerInstaller.InstallLicenseManager();
            }

            /// <summary>
            /// Returning false here makes TimerEventRollback call this again on every tick until
            /// the uninstall succeeds or throws.
            /// </summary>
            protected internal override bool Rollback() {
                LicenseCollection collection = new LicenseCollection();
                if (collection.Count == 0 || !LicenseCollection.IsLicenseManagerInUse(InstallConfiguration.Token)) {
                    if (!LicenseManagerInstaller.UnInstallLicenseManager()) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Used as the last Uninstall step. It keeps the license manager when licenses exist and
        /// the manager is in use for the token.
        /// </summary>
        private class UninstallLicenseManager : Command {
            internal UninstallLicenseManager(InstallProcessControl parent)
                : base(parent) {
            }

            internal override string Description {
                get {
                    return "Uninstalling License Manager";
                }
            }
            /// <summary>
            /// A false result counts as a retry, so three failed uninstall attempts in a row abort
            /// the run.
            /// </summary>
            protected internal override bool Execute() {
                LicenseCollection collection = new LicenseCollection();
                if (collection.Count == 0 || !LicenseCollection.IsLicenseManagerInUse(InstallConfiguration.Token)) {
                    if (!LicenseManagerInstaller.UnInstallLicenseManager()) return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Removes the solution and then marks the stored license's install status.
        /// </summary>
        private class RemoveSolutionCommand : SolutionCommand {
            internal RemoveSolutionCommand(InstallProcessControl parent)
                : base(parent) {
            }

            internal override string Description {
                get {
                    return "Removing solution from the SharePoint solution store.";
                }
            }

            /// <summary>
            /// With no license the step succeeds after removal. Otherwise UpdateInstallStatus
            /// decides the result, and a false result makes the step run again, RemoveSolution
            /// included, up to three times.
            /// </summary>
            protected internal override bool Execute() {
                this.RemoveSolution();
                License license = LicenseCollection.GetLicense(InstallConfiguration.ProductSolutionTitle, InstallConfiguration.Token);
                if (license == null) {
                    return true;
                }
                return license.UpdateInstallStatus(true, false);
            }
        }

        /// <summary>
        /// Helpers shared by the steps that schedule solution timer jobs.
        /// </summary>
        private abstract class JobCommand : Command {
            protected JobCommand(InstallProcessControl parent)
                : base(parent) {
            }

            /// <summary>
            /// Refuses to continue while the solution's job is still Initialized. Otherwise it
            /// deletes the first timer job whose title contains the solution name and waits 500 ms
            /// before the caller schedules a new job.
            /// </summary>
            protected static void RemoveExistingJob(SPSolution solution) {
                if (solution.JobStatus == SPRunningJobStatus.Initialized) {
                    throw new InstallException("Another deployment job for this solution is currently running.");
                }

                SPJobDefinition existingJob = GetSolutionJob(solution);
                if (existingJob != null) {
                    existingJob.Delete();
                    System.Threading.Thread.Sleep(500);
                }
            }

            /// <summary>
            /// A linear scan of the farm timer service's job definitions. The match is a plain
            /// substring test on the title, and the first hit wins.
            /// </summary>
            private static SPJobDefinition GetSolutionJob(SPSolution solution) {
                SPFarm farm = SPFarm.Local;
                SPTimerService timerService = farm.TimerService;

                foreach (SPJobDefinition job in timerService.JobDefinitions) {
                    if (job.Title != null && job.Title.Contains(solution.Name)) {
                        return job;
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns a time one day ago, so a job scheduled with it is already due. For example,
            /// a call at 10:00 schedules the job for 10:00 on the previous day.
            /// </summary>
            protected static DateTime GetImmediateJobTime() {
                return DateTime.Now - TimeSpan.FromDays(1);
            }
        }

        /// <summary>
        /// Deploys the solution through a timer job, and on rollback retracts it from the same
        /// applications.
        /// </summary>
        private class CreateDeploymentJobCommand : JobCommand {
            private readonly Collection<SPWebApplication> applications;

            internal CreateDeploymentJobCommand(InstallProcessControl parent, ICollection applications)
                : base(parent) {
                // A null list stays null, and Execute then deploys without a target list.
                if (applications != null) {
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in applications) {
                        this.applications.Add(webApp);
                    }
                }
                else {
                    this.applications = null;
                }
            }

            internal override string Description {
                get {
                    return "Creating job for deploying the solution to the selected web application(s).";
                }
            }

            /// <summary>
            /// A solution with web application resources and a non-empty list is deployed to those
            /// applications. Otherwise the overload without an application list is used. The job is
            /// only scheduled here, and the next command in Open waits for it to finish.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                    if (solution != null && solution.JobExists) {
                        RemoveExistingJob(solution);
                    }

                    log.Info("***** SOLUTION DEPLOYMENT *****");
                    if (solution.ContainsWebApplicationResource && this.applications != null && this.applications.Count > 0) {
                        solution.Deploy(GetImmediateJobTime(), true, this.applications, false);
                    }
                    else {
                        solution.Deploy(GetImmediateJobTime(), true, true);
                    }

                    log.Info("***** SOLUTION DEPLOYED SUCCESSFULLY *****");
                    return true;
                } catch (SPException ex) {
                    throw new InstallException(ex.Message, ex);
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Any pending job is cleared first, then a retraction job is scheduled, targeted at
            /// the stored applications when the solution has web application resources. A missing
            /// solution counts as already rolled back.
            /// </summary>
            protected internal override bool Rollback() {
                SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                if (solution != null) {
                    if (solution.JobExists) {
                        RemoveExistingJob(solution);
                    }

                    log.Info("***** SOLUTION RETRACTION *****");
                    if (solution.ContainsWebApplicationResource) {
                        solution.Retract(GetImmediateJobTime(), this.applications);
                    }
                    else {
                        solution.Retract(GetImmediateJobTime());
                    }

                    log.Info("***** SOLUTION RETRACTION SUCCESSFULLY *****");
                }

                return true;
            }
        }

        /// <summary>
        /// Used by Update. It schedules an upgrade job from the package file in the installer's
        /// folder.
        /// </summary>
        private class CreateUpgradeJobCommand : JobCommand {
            internal CreateUpgradeJobCommand(InstallProcessControl parent)
                : base(parent) {
            }

            /// <summary>
            /// Text follows the current operation.
            /// </summary>
            internal override string Description {
                get {
                    if (Operation == InstallOperation.Upgrade)
                        return "Creating job for upgrading the solution on all applicable web application(s).";
                    else
                        return "Creating job for updating the solution on all applicable web application(s).";
                }
            }

            /// <summary>
            /// An existing job is cleared first. The file path is built the same way as in
            /// AddSolutionCommand.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    string solutionFile = InstallConfiguration.ProductSolutionFile;
                    if (String.IsNullOrEmpty(solutionFile)) {
                        throw new InstallException("Configuration error. No solution file specified.");
                    }

                    solutionFile = Application.StartupPath + "\\" + solutionFile;

                    SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                    if (solution != null && solution.JobExists) {
                        RemoveExistingJob(solution);
                    }

                    log.Info("***** SOLUTION UPGRADE *****");
                    solution.Upgrade(solutionFile, GetImmediateJobTime());
                    log.Info("***** SOLUTION UPGRADED SUCCESSFULLY *****");

                    return true;
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Schedules retraction of the installed solution. It is used by Upgrade and Uninstall
        /// without a list and by Remove with the chosen targets.
        /// </summary>
        private class CreateRetractionJobCommand : JobCommand {
            private readonly Collection<SPWebApplication> applications;
            private SPSolution installedSolution;

            internal CreateRetractionJobCommand(InstallProcessControl parent)
                : base(parent) {
                // Reads the solution when Open builds the list, so the solution must already be in
                // the store at that point.
                this.installedSolution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                // Uses the deployed applications as they are when the list is built, not when the
                // step runs.
                this.applications = installedSolution.DeployedWebApplications;
            }

            internal CreateRetractionJobCommand(InstallProcessControl parent, ICollection applications)
                : base(parent) {
                this.installedSolution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];

                if (applications != null) {
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in applications) {
                        this.applications.Add(webApp);
                    }
                }
                else {
                    this.applications = null;
                }
            }

            internal override string Description {
                get {
                    return "Creating job for retracting the solution from selected web application(s).";
                }
            }

            /// <summary>
            /// Retracts only when the solution is deployed and an application list exists.
            /// Otherwise the step succeeds with no job, and the following wait step returns at once
            /// because it finds no job.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    if (installedSolution.JobExists) {
                        RemoveExistingJob(installedSolution);
                    }

                    if (installedSolution.Deployed && this.applications != null) {
                        log.Info("***** SOLUTION RETRACTION *****");
                        if (installedSolution.ContainsWebApplicationResource) {
                            installedSolution.Retract(GetImmediateJobTime(), this.applications);
                        }
                        else {
                            installedSolution.Retract(GetImmediateJobTime());
                        }
                        log.Info("***** SOLUTION RETRACTION SUCCESSFULLY *****");
                    }

                    return true;
                } catch (SqlException ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Polls the solution job that the previous step scheduled. The first poll with no job
        /// present succeeds at once. While a job exists the step returns false, so the timer polls
        /// again. When the job is gone, only DeploymentSucceeded and RetractionSucceeded count as
        /// success.
        /// </summary>
        private class WaitForJobCompletionCommand : Command {
            private readonly string description;
            /// <summary>
            /// startTime is set on the first Execute poll and again on the first Rollback poll.
            /// Bservicerestarted limits the timer-service restart to one per instance.
            /// </summary>
            DateTime startTime;
            bool Bservicerestarted;
            private bool first = true;
            private bool rollbackStarted;

            internal WaitForJobCompletionCommand(InstallProcessControl parent, string description, bool excuteTillTimeOut)
                : base(parent, excuteTillTimeOut) {
                this.description = description;
            }

            internal override string Description {
                get {
                    return this.description;
                }
            }

            /// <summary>
            /// A worked timeline, with the first poll at 10:00. From 10:03 on, the first poll that
            /// still sees the job restarts the timer services once. From 10:15 on, the first poll
            /// that still sees it throws "Timeout error". Because the outer catch rewraps
            /// everything, that message reaches the error box unchanged.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                    if (first) {
                        // No job on the first poll means there is nothing to wait for, so the
                        // previous step's job may already have finished.
                        if (!solution.JobExists) return true;
                        startTime = DateTime.Now;
                        first = false;
                    }
                    if (solution.JobExists) {
                        if (DateTime.Now > startTime.Add(JobTimeout)) {
                            throw new InstallException("Timeout error");
                        }

                        if (DateTime.Now > startTime.AddMinutes(3) && !Bservicerestarted) {
                            Bservicerestarted = true;
                            InstallProcessControl.RestartTimerServiceInstances();
                        }
                        return false;
                    }

                    // The result is read only after the job is gone. Any result other than the two
                    // successes throws with the farm's operation details as the message.
                    log.Info(solution.LastOperationDetails);
                    SPSolutionOperationResult result = solution.LastOperationResult;
                    if (result == SPSolutionOperationResult.DeploymentSucceeded ||
                        result == SPSolutionOperationResult.RetractionSucceeded) {
                        return true;
                    }
                    throw new InstallException(solution.LastOperationDetails);
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }

            /// <summary>
            /// When the job status is Succeeded, this discards the solution's cached persisted
            /// state.
            /// </summary>
            private void CheckAllJob(SPSolution installedSolution) {
                if (installedSolution.JobStatus == SPRunningJobStatus.Succeeded) {
                    (installedSolution as SPPersistedObject).Uncache();
                }
            }

            /// <summary>
            /// During rollback this waits for the retraction job scheduled by the preceding
            /// rollback step. Its outcome is only logged, and a missing solution counts as done.
            /// </summary>
            protected internal override bool Rollback() {
                SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                if (solution != null) {
                    // The deadline counts from the first rollback poll. Rollback keeps polling
                    // until the job created by the preceding rollback step is gone.
                    if (!rollbackStarted) {
                        rollbackStarted = true;
                        startTime = DateTime.Now;
                    }
                    if (solution.JobExists) {
                        if (DateTime.Now > startTime.Add(JobTimeout)) {
                            throw new InstallException("Timeout error");
                        }
                        return false;
                    }
                    log.Info(solution.LastOperationDetails);
                }
                return true;
            }
        }

        /// <summary>
        /// Base for the feature activation steps.
        /// </summary>
        private abstract class FeatureCommand : Command {
            protected FeatureCommand(InstallProcessControl parent)
                : base(parent) {
            }
        }

        /// <summary>
        /// Used by Update and Upgrade. It activates the feature id from
        /// InstallConfiguration.OrgChartFeatureId, with force, on every site collection of every
        /// web application the solution is deployed to.
        /// </summary>
        private class ActivateFeatureCommand : FeatureCommand {
            internal ActivateFeatureCommand(InstallProcessControl parent)
                : base(parent) {
            }

            internal override string Description {
                get {
                    return "Activating feature.";
                }
            }

            protected internal override bool Execute() {
                try {
                    log.Error("***** Feature Activating *****");
                    Guid? featureId = InstallConfiguration.OrgChartFeatureId;


                    SPFarm farm = SPFarm.Local;
                    SPSolution solution = farm.Solutions[InstallConfiguration.ProductSolutionId];

                    // Without a configured feature id or an installed solution, the step succeeds
                    // without changes.
                    if (featureId != null && solution != null) {
                        foreach (SPWebApplication WebApplication in solution.DeployedWebApplications) {
                            log.Error("***** Feature Activating For : " + WebApplication.DisplayName + " *****");
                            foreach (SPSite spSite in WebApplication.Sites) {
                                try {
                                    spSite.AllowUnsafeUpdates = true;
                                    log.Error("***** Feature Activating For sitecollection : " + spSite.HostName + " *****");
                                    spSite.Features.Add((Guid)featureId, true);
                                    log.Error("***** Feature Activated Successfully For sitecollection : " + spSite.HostName + " *****");
                                }
                                catch (Exception ex) {
                                    log.Error(ex.Message, ex);
                                }
                            }
                            log.Error("***** Feature Activated Successfully For  : " + WebApplication.DisplayName + " *****");
                        }
                    }
                    log.Error("***** Feature Activated Successfully*****");
                    return true;
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Activates the timer-service feature through stsadm on one site collection per web
        /// application. Its Rollback deactivates it on every deployed application.
        /// </summary>
        private class ActivateTimerFeatureCommand : FeatureCommand {
            private bool IsUpdate;
            private readonly Collection<SPWebApplication> applications;

            /// <summary>
            /// Takes the deployed applications when Open builds the list, which needs the solution
            /// to be present then. bUpdate adds -force to the stsadm call.
            /// </summary>
            internal ActivateTimerFeatureCommand(InstallProcessControl parent, bool bUpdate)
                : base(parent) {
                SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                this.applications = solution.DeployedWebApplications;
                this.IsUpdate = bUpdate;
            }

            /// <summary>
            /// A null or empty list becomes null, and Execute then activates nothing. IsUpdate
            /// stays false here.
            /// </summary>
            internal ActivateTimerFeatureCommand(InstallProcessControl parent, ICollection applications)
                : base(parent) {
                if (applications != null && applications.Count > 0) {
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in applications) {
                        this.applications.Add(webApp);
                    }
                }
                else {
                    this.applications = null;
                }
            }

            internal override string Description {
                get {
                    return "Activating feature for Adding Resource Files.";
                }
            }

            /// <summary>
            /// Restarts the timer service instances before any activation. Then, for each
            /// application, it uses the first site collection with a non-empty URL and waits 1
            /// second after each stsadm run.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    log.Error("restarting the Timer service instances on all servers");
                    InstallProcessControl.RestartTimerServiceInstances();
                    log.Error("restarted the Timer service instances on all servers");

                    log.Error("***** Feature Activating *****");

                    Guid? featureId = InstallConfiguration.TimerServiceFeatureId;
                    if (featureId != null && this.applications != null) {
                        foreach (SPWebApplication WebApplication in this.applications) {
                            log.Error("***** Feature Activating For : " + WebApplication.DisplayName + " *****");

                            string siteUrl = "";
                            foreach (SPSite spSite in WebApplication.Sites) {
                                if (spSite != null && !string.IsNullOrEmpty(spSite.Url)) {
                                    siteUrl = spSite.Url;
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(siteUrl)) {
                                string hProcessArguments = "";
                                if (IsUpdate) {
                                    hProcessArguments = "-o activatefeature -id " + featureId + " -url \"" + siteUrl.Replace("\"", "%22") + "\" -force";
                                    TimerServiceProcess(hProcessArguments);
                                }
                                else {
                                    hProcessArguments = "-o activatefeature -id " + featureId + " -url \"" + siteUrl.Replace("\"", "%22") + "\"";
                                    TimerServiceProcess(hProcessArguments);
                                }

                                System.Threading.Thread.Sleep(1000);
                            }
                            else {
                                // An application with no usable site collection aborts the whole
                                // step, and through it the run.
                                throw new Exception("Site Collection Url is null. Please check and try again");
                            }
                            log.Error("***** Feature Activated Successfully For site  : " + siteUrl + " *****");
                        }


                    }
                    log.Error("***** Feature Activated Successfully*****");
                    return true;
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }

            /// <summary>
            /// Works on the solution's deployed applications at rollback time, not on the list
            /// stored at construction. Applications without a usable site collection are passed
            /// over, with an empty URL in the log line.
            /// </summary>
            protected internal override bool Rollback() {
                try {
                    log.Error("***** Feature Deactivating *****");
                    Guid? featureId = InstallConfiguration.TimerServiceFeatureId;

                    SPSolution solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                    if (featureId != null && solution != null) {
                        foreach (SPWebApplication WebApplication in solution.DeployedWebApplications) {
                            log.Error("***** Feature Deactivating For : " + WebApplication.DisplayName + " *****");

                            string siteUrl = "";
                            foreach (SPSite spSite in WebApplication.Sites) {
                                if (spSite != null && !string.IsNullOrEmpty(spSite.Url)) {
                                    siteUrl = spSite.Url;
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(siteUrl)) {
                                string strArg = "-o deactivatefeature -id " + featureId + " -url \"" + siteUrl.Replace("\"", "%22") + "\"";
                                TimerServiceProcess(strArg);
                                System.Threading.Thread.Sleep(1000);
                            }
                            log.Error("***** Feature Deactivated Successfully For Site : " + siteUrl + " *****");
                        }
                    }
                    log.Error("***** Feature Deactivated Successfully*****");
                    return true;
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Deactivates the timer-service feature through stsadm on one site collection per
        /// application.
        /// </summary>
        private class DeactivateTimerFeatureCommand : FeatureCommand {
            private readonly Collection<SPWebApplication> applications;

            internal DeactivateTimerFeatureCommand(InstallProcessControl parent, ICollection applications)
                : base(parent) {
                // A non-empty list is copied. During Uninstall an empty list falls back to the
                // applications deployed when the list is built. In any other case the list is null
                // and nothing is deactivated.
                if (applications != null && applications.Count > 0) {
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in applications) {
                        this.applications.Add(webApp);
                    }
                }
                else if (Operation == InstallOperation.Uninstall) {
                    var solution = SPFarm.Local.Solutions[InstallConfiguration.ProductSolutionId];
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in solution.DeployedWebApplications) {
                        this.applications.Add(webApp);
                    }
                }
                else {
                    this.applications = null;
                }
            }

            internal override string Description {
                get {
                    return "Deactivating the feature for Removing the Resource Files for 1OrgChart.";
                }
            }

            /// <summary>
            /// Like activation, but without the timer-service restart first. Applications with no
            /// site collection URL are passed over instead of aborting.
            /// </summary>
            protected internal override bool Execute() {
                try {
                    log.Error("***** Feature Deactivating *****");
                    Guid? featureId = InstallConfiguration.TimerServiceFeatureId;

                    if (featureId != null && this.applications != null) {
                        foreach (SPWebApplication WebApplication in this.applications) {
                            log.Error("***** Feature deactivating For : " + WebApplication.DisplayName + " *****");

                            string siteUrl = "";
                            foreach (SPSite spSite in WebApplication.Sites) {
                                if (spSite != null && !string.IsNullOrEmpty(spSite.Url)) {
                                    siteUrl = spSite.Url;
                                    break;
                                }
                            }

                            if (!string.IsNullOrEmpty(siteUrl)) {
                                string strArg = "-o deactivatefeature -id " + featureId + " -url \"" + siteUrl.Replace("\"", "%22") + "\"";
                                TimerServiceProcess(strArg);
                                System.Threading.Thread.Sleep(1000);
                            }
                            log.Error("***** Feature Deactivated Successfully For Site : " + siteUrl + " *****");
                        }
                    }
                    log.Error("***** Feature Deactivated Successfully*****");
                    return true;
                } catch (Exception ex) {
                    throw new InstallException(ex.Message, ex);
                }
            }
        }
        
        /// <summary>
        /// Final step of Install, Upgrade, Update and Repair. It writes license data through
        /// AddOrUpdateLicense.
        /// </summary>
        private class UpdateLicenseCommand : Command {
            InstallOptions options;
            internal UpdateLicenseCommand(InstallProcessControl parent, InstallOptions Options)
                : base(parent) {
                this.options = Options;
            }

            internal override string Description {
                get {
                    return "Updating the license...";
                }
            }

            /// <summary>
            /// For Install, Upgrade and Update, a result other than Error succeeds, and the farm
            /// property stored by Open during an upgrade is removed, with any failure there
            /// ignored. An Error result returns false, which is retried up to three times and then
            /// aborts. Every other operation succeeds with no license change.
            /// </summary>
            protected internal override bool Execute() {
                if (InstallOperation.Install == InstallProcessControl.operation ||
                    InstallOperation.Upgrade == InstallProcessControl.operation
                    || InstallOperation.Update == InstallProcessControl.operation) {
                    if (AddOrUpdateLicense(options).Result != LicenseOperation.Error) {
                        try {
                            SPFarm.Local.Properties.Remove("OrgChart_WebApplications");
                            SPFarm.Local.Update();
                        } catch { }
                        return true;
                    }
                }
                else {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Records the product version as the installed version and keeps the previous value for
        /// rollback.
        /// </summary>
        private class RegisterVersionNumberCommand : Command {
            Version oldVersion;
            internal RegisterVersionNumberCommand(InstallProcessControl parent)
                : base(parent) {
            }

            internal override string Description {
                get {
                    return "Registering version number.";
                }
            }

            /// <summary>
            /// oldVersion is captured here and Rollback writes it back. If rollback reaches this
            /// step before Execute ran, oldVersion is still null and null is written.
            /// </summary>
            protected internal override bool Execute() {
                this.oldVersion = InstallConfiguration.InstalledVersion;
                InstallConfiguration.InstalledVersion = InstallConfiguration.ProductSolutionVersion;
                return true;
            }

            protected internal override bool Rollback() {
                InstallConfiguration.InstalledVersion = this.oldVersion;
                return true;
            }
        }

        /// <summary>
        /// Clears the installed version during Uninstall.
        /// </summary>
        private class UnregisterVersionNumberCommand : Command {
            private readonly Collection<SPWebApplication> applications;

            internal UnregisterVersionNumberCommand(InstallProcessControl parent, ICollection applications)
                : base(parent) {
                // The list is copied as in the other commands. Execute clears the version without
                // reading it.
                if (applications != null) {
                    this.applications = new Collection<SPWebApplication>();
                    foreach (SPWebApplication webApp in applications) {
                        this.applications.Add(webApp);
                    }
                }
                else {
                    this.applications = null;
                }
            }

            internal override string Description {
                get {
                    return "Unregistering version number.";
                }
            }

            /// <summary>
            /// Sets the stored installed version to null whatever applications were chosen.
            /// </summary>
            protected internal override bool Execute() {
                InstallConfiguration.InstalledVersion = null;
                return true;
            }
        }

        /// <summary>
        /// Sets the wizard title and subtitle for the current operation. FormatString fills the
        /// {SolutionTitle} placeholder. An operation without a case keeps the previous titles.
        /// </summary>
        private void InstallProcessControl_Load(object sender, EventArgs e) {
            switch (operation) {
                case InstallOperation.Install:
                    this.Form.SetTitle("Installing");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is installed"));
                    break;
                case InstallOperation.Upgrade:
                    this.Form.SetTitle("Upgrading");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is upgraded"));
                    break;
                case InstallOperation.Update:
                    this.Form.SetTitle("Updating");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is updated"));
                    break;
                case InstallOperation.Repair:
                    this.Form.SetTitle("Deploying");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is deployed"));
                    break;
                case InstallOperation.Remove:
                    this.Form.SetTitle("Removing");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is removed from the web application"));
                    break;
                case InstallOperation.Uninstall:
                    this.Form.SetTitle("Uninstalling");
                    this.Form.SetSubTitle(InstallConfiguration.FormatString("Please wait while {SolutionTitle} is removed"));
                    break;
                default:
                    break;
            }

            // Navigation stays off while commands run. HandleCompletion turns Next back on.
            this.Form.PrevButton.Enabled = false;
            this.Form.NextButton.Enabled = false;
        }

        /// <summary>
        /// Requests cancel.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId="System.IO.Directory.CreateDirectory(System.String)", Justification="Path in use.")]
        protected internal override void RequestCancel() {
            // After completion the base class handles the cancel. Before that, only the flag is
            // set and Abort is disabled, and rollback starts at the next install tick once the
            // current step returns.
            if (this.completed) {
                base.RequestCancel();
            }
            else {
                this.requestCancel = true;
                this.Form.AbortButton.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the control.
        /// </summary>
        /// <param name="options">Install options.</param>
        protected internal override void Open(InstallOptions options) {
            // Rebuilds the lists on every call and resets the command index, so the page can be
            // opened for a new operation.
            this.descriptionLabel.Text = "Working...";
            this.executeCommands = new CommandList();
            this.rollbackCommands = new CommandList();
            this.nextCommand = 0;

            switch (operation) {
                case InstallOperation.Install:
                    this.executeCommands.Add(new InstallLicenseManager(this, options));
                    this.executeCommands.Add(new AddSolutionCommand(this));
                    this.executeCommands.Add(new CreateDeploymentJobCommand(this, options.Targets));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution deployment job to complete. Press Abort to stop.",true));
                    this.executeCommands.Add(new UpdateConfig(this, options));
                    this.executeCommands.Add(new ActivateTimerFeatureCommand(this, options.Targets));
                    this.executeCommands.Add(new RegisterVersionNumberCommand(this));
                    this.executeCommands.Add(new UpdateLicenseCommand(this, options));

                    // Install rollback runs in roughly reverse order. The license step goes first,
                    // then timer feature, config, a retraction job from the deploy step and a wait
                    // for it, removal of the solution (which needs the retraction finished), the
                    // version restore and the license manager. Every entry runs no matter how far
                    // execution got.
                    this.rollbackCommands.Add(this.executeCommands[7]);
                    this.rollbackCommands.Add(this.executeCommands[5]);
                    this.rollbackCommands.Add(this.executeCommands[4]);
                    this.rollbackCommands.Add(this.executeCommands[2]);
                    this.rollbackCommands.Add(this.executeCommands[3]);
                    this.rollbackCommands.Add(this.executeCommands[1]);
                    this.rollbackCommands.Add(this.executeCommands[6]);
                    this.rollbackCommands.Add(this.executeCommands[0]);
                    break;

                // Update keeps the solution in place and upgrades it through a job. No rollback
                // commands are added, so after a failure rollback finishes at once and reports
                // success.
                case InstallOperation.Update:
                    this.executeCommands.Add(new InstallLicenseManager(this, options));
                    this.executeCommands.Add(new CreateUpgradeJobCommand(this));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution update job to complete. Press Abort to stop.",true));
                    this.executeCommands.Add(new ActivateFeatureCommand(this));
                    this.executeCommands.Add(new UpdateConfig(this, options));
                    this.executeCommands.Add(new ActivateTimerFeatureCommand(this, true));
                    this.executeCommands.Add(new RegisterVersionNumberCommand(this));
                    this.executeCommands.Add(new UpdateLicenseCommand(this, options));
                    break;

                case InstallOperation.Upgrade:
                    this.executeCommands.Add(new InstallLicenseManager(this, options));
                    // Filled either from the current deployment or from the farm property kept by
                    // an earlier run.
                    Collection<SPWebApplication> applications = null;
                    // When the solution is deployed to at least one application, that list is
                    // saved in a farm property before retraction. A later run that finds nothing
                    // deployed can then redeploy to the same applications. UpdateLicenseCommand
                    // removes the property after a successful run.
                    if (SPFarm.Local.Farm.Solutions[InstallConfiguration.ProductSolutionId] != null &&
                        SPFarm.Local.Farm.Solutions[InstallConfiguration.ProductSolutionId].DeployedWebApplications != null &&
                        SPFarm.Local.Farm.Solutions[InstallConfiguration.ProductSolutionId].DeployedWebApplications.Count > 0) {
                        applications = SPFarm.Local.Farm.Solutions[InstallConfiguration.ProductSolutionId] != null ? SPFarm.Local.Farm.Solutions[InstallConfiguration.ProductSolutionId].DeployedWebApplications : null;
                        SPFarm.Local.Farm.Properties["OrgChart_WebApplications"] = applications;
                        SPFarm.Local.Farm.Update();
                    }
                    else if(SPFarm.Local.Farm.Properties["OrgChart_WebApplications"] != null)
                    {
                        applications = (Collection<SPWebApplication>)SPFarm.Local.Farm.Properties["OrgChart_WebApplications"];
                    }
                   
                    // The upgrade removes the old package completely, adds the new one and
                    // redeploys it. Deactivate, reset config, retract, wait and remove come first,
                    // then add, deploy to the same applications and wait, and finally features,
                    // config, version and license. There is no rollback list.
                    this.executeCommands.Add(new DeactivateTimerFeatureCommand(this,applications));
                    this.executeCommands.Add(new ResetAllConfig(this, options));
                    this.executeCommands.Add(new CreateRetractionJobCommand(this));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution retract job to complete. Press Abort to stop.", true));
                    this.executeCommands.Add(new RemoveSolutionCommand(this));
                    this.executeCommands.Add(new AddSolutionCommand(this));
                    this.executeCommands.Add(new CreateDeploymentJobCommand(this, applications));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution deploy job to complete. Press Abort to stop.", true));
                    this.executeCommands.Add(new ActivateFeatureCommand(this));
                    this.executeCommands.Add(new UpdateConfig(this, options));                    
                    this.executeCommands.Add(new ActivateTimerFeatureCommand(this, applications));
                    this.executeCommands.Add(new RegisterVersionNumberCommand(this));
                    this.executeCommands.Add(new UpdateLicenseCommand(this, options));
                    break;

                // Repair redeploys the existing solution to the chosen targets and reapplies
                // features, config and the license. It has no AddSolutionCommand, so the solution
                // must already be in the store.
                case InstallOperation.Repair:
                    this.executeCommands.Add(new InstallLicenseManager(this, options));
                    this.executeCommands.Add(new CreateDeploymentJobCommand(this, options.Targets));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution deployment job to complete. Press Abort to stop.", true));
                    this.executeCommands.Add(new ActivateTimerFeatureCommand(this, options.Targets));
                    this.executeCommands.Add(new UpdateConfig(this, options));
                    this.executeCommands.Add(new UpdateLicenseCommand(this, options));

                    // Repair rollback undoes license, config and timer feature, retracts and
                    // waits, then undoes the license manager install.
                    this.rollbackCommands.Add(this.executeCommands[5]);
                    this.rollbackCommands.Add(this.executeCommands[4]);
                    this.rollbackCommands.Add(this.executeCommands[3]);
                    this.rollbackCommands.Add(this.executeCommands[1]);
                    this.rollbackCommands.Add(this.executeCommands[2]);
                    this.rollbackCommands.Add(this.executeCommands[0]);
                    break;

                // Remove only retracts from the chosen targets after deactivating the feature and
                // resetting their config. The solution stays in the store and there is no rollback
                // list.
                case InstallOperation.Remove:
                    this.executeCommands.Add(new DeactivateTimerFeatureCommand(this, options.Targets));
                    this.executeCommands.Add(new ResetConfig(this, options));
                    this.executeCommands.Add(new CreateRetractionJobCommand(this, options.Targets));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution retraction job to complete. Press Abort to stop.", true));                    
                    break;

                // Uninstall retracts from all deployed applications, removes the solution, clears
                // the version and uninstalls the license manager when it is unused. There is no
                // rollback list.
                case InstallOperation.Uninstall:
                    this.executeCommands.Add(new DeactivateTimerFeatureCommand(this, options.Targets));
                    this.executeCommands.Add(new ResetAllConfig(this, options));
                    this.executeCommands.Add(new CreateRetractionJobCommand(this));
                    this.executeCommands.Add(new WaitForJobCompletionCommand(this, "Waiting (max. 15 minutes) for solution retraction job to complete. Press Abort to stop.", true));
                    this.executeCommands.Add(new RemoveSolutionCommand(this));
                    this.executeCommands.Add(new UnregisterVersionNumberCommand(this, options.Targets));
                    this.executeCommands.Add(new UninstallLicenseManager(this));
                    break;

                default:
                    break;
            }

            // Each completed command advances the bar by one, since the step size is 1. For
            // example, the 8 install commands give a maximum of 8. The first tick adds an extra
            // step while index 0 is running.
            this.progressBar.Maximum = this.executeCommands.Count;
            // The label shows the first step's text before the first tick, one second later.
            this.descriptionLabel.Text = this.executeCommands[0].Description;
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.TimerEventInstall);
            this.timer.Start();
        }

        /// <summary>
        /// Runs at most one command per tick, and the timer is started again only when another tick
        /// is needed. The completion and rollback paths leave this timer stopped.
        /// </summary>
        private void TimerEventInstall(Object myObject, EventArgs myEventArgs) {
            this.timer.Stop();

            if (this.requestCancel) {
                // A canceled run did not complete, so the completion page must not report success.
                this.errors++;
                // Rollback uses the same rollback list whether the cause was a cancel or an error.
                this.descriptionLabel.Text = "Operation canceled! Rolling back all operations.";
                this.InitiateRollback();
                return;
            }

            if (this.nextCommand < this.executeCommands.Count) {
                try {
                    // Moves the bar on each tick spent at index 0, so it shows movement before the
                    // first command completes.
                    if (this.nextCommand == 0) {
                        this.progressBar.PerformStep();
                    }

                    Command command = this.executeCommands[this.nextCommand];
                    // Completing a step resets the retry count and shows the next description. A
                    // false result goes to the retry or timeout handling below.
                    if (command.Execute() && this.retryCount < 3) {
                        this.nextCommand++;
                        this.retryCount = 0;
                        this.progressBar.PerformStep();

                        if (this.nextCommand < this.executeCommands.Count) {
                            this.descriptionLabel.Text = this.executeCommands[this.nextCommand].Description;
                        }                        
                    }
                    else {
                        // For ordinary commands the third false in a row throws. For example,
                        // false, false, true succeeds with the count back to 0, while false,
                        // false, false aborts on the third tick.
                        if (!(command.ExcuteTillTimeOut)) {
                            this.retryCount++;

                            if (this.retryCount >= 3) {
                                throw new Exception("Some problem has occured. Please try after sometime. Command : " + command.ToString());
                            }
                        }
                        else {
                            // Timeout-driven commands are polled without limit. After 5 minutes
                            // the label asks for a manual timer-service restart and the
                            // ServiceresetMessage label, hidden at design time, is shown.
                            if (!bFirst) {
                                bFirst = true;
                                CommandStartTime = DateTime.Now;
                            }
                            if (DateTime.Now > CommandStartTime.AddMinutes(5))
                            {
                                this.descriptionLabel.Text = "The installation is taking longer than expected. It may be that the timer service could not be restarted on one or more servers. Please manually restart the Windows SharePoint Timer Service on any additional servers to enable the installation wizard to complete.";
                                this.ServiceresetMessage.Visible = true;
                            }
                        }
                    }

                    this.timer.Start();
                } catch (Exception ex) {
                    log.Error("***** ERROR *****");
                    log.Error(ex.Message, ex);

                    this.errors++;

                    this.errorPictureBox.Visible = true;
                    this.errorDetailsTextBox.Visible = true;
                    this.errorDetailsTextBox.Text = ex.Message;
                    this.descriptionLabel.Text = "Errors detected. Rolling back all operations.";
                    this.InitiateRollback();
                }
            }
            else {
                // All commands are done. The job check below may restart timer services before the
                // completion page is built.
                this.descriptionLabel.Text = "All operations successfully completed.";
                this.CheckAllJobdefinitions();

                this.HandleCompletion();
            }
        }

        /// <summary>
        /// Searches the job definitions of each web service, each of its web applications and the
        /// farm timer service for a name or title equal to one of the two configured job names.
        /// Each break leaves only the inner loop, so the restart can run once for every container
        /// that holds a match.
        /// </summary>
        private void CheckAllJobdefinitions() {
            var webservices = new SPWebServiceCollection(SPFarm.Local);

            foreach (SPWebService webSvcs in webservices) {
                foreach (SPJobDefinition job in webSvcs.JobDefinitions) {
                    if (job.Name == InstallConfiguration.LicenseManageJobUpdate || job.Title == InstallConfiguration.LicenseManageJobUpdate || job.Name == InstallConfiguration.TimerJobUpdateName || job.Title == InstallConfiguration.TimerJobUpdateName) {
                        InstallProcessControl.RestartTimerServiceInstances();
                        break;
                    }
                }

                foreach (SPWebApplication webApp in webSvcs.WebApplications) {
                    foreach (SPJobDefinition job in webApp.JobDefinitions) {
                        if (job.Name == InstallConfiguration.LicenseManageJobUpdate || job.Title == InstallConfiguration.LicenseManageJobUpdate || job.Name == InstallConfiguration.TimerJobUpdateName || job.Title == InstallConfiguration.TimerJobUpdateName) {
                            InstallProcessControl.RestartTimerServiceInstances();
                            break;
                        }
                    }
                }
            }

            var timerService = SPFarm.Local.TimerService;
            {
                foreach (SPJobDefinition job in timerService.JobDefinitions) {
                    if (job.Name == InstallConfiguration.LicenseManageJobUpdate || job.Title == InstallConfiguration.LicenseManageJobUpdate || job.Name == InstallConfiguration.TimerJobUpdateName || job.Title == InstallConfiguration.TimerJobUpdateName) {
                        InstallProcessControl.RestartTimerServiceInstances();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each online instance of the content web service, connects to the service named
        /// SPTimerV3 on that server's address. It stops the service if it is running and waits for
        /// Stopped, then starts it and waits for Running. WaitForStatus is called without a timeout
        /// and blocks the UI thread until that state is reached. Errors for one server are ignored
        /// and the loop continues, and an outer failure is ignored too, so callers never see an
        /// exception from here.
        /// </summary>
        private static void RestartTimerServiceInstances() {
            try {
                SPWebService web = SPWebService.ContentService;
                foreach (SPWebServiceInstance svcInstance in web.Instances) {
                    if (svcInstance.Status == SPObjectStatus.Online) {
                        try {                            
                            ServiceController serviceController = new ServiceController("SPTimerV3", svcInstance.Server.Address);
                            if (serviceController.Status == ServiceControllerStatus.Running)
                            {
                                log.Error("Stopping SPTimer for server : " + svcInstance.Server.Address);
                                serviceController.Stop();
                                serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                            }

                            serviceController.Start();
                            serviceController.WaitForStatus(ServiceControllerStatus.Running);
                            log.Error("Started SPTimer for server : " + svcInstance.Server.Address);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs one rollback command per tick. True moves on, false polls the same command on the
        /// next tick, and an exception is logged, counted and the command skipped. The bar moves
        /// down because the step size is -1.
        /// </summary>
        private void TimerEventRollback(Object myObject, EventArgs myEventArgs) {
            this.timer.Stop();

            if (this.nextCommand < this.rollbackCommands.Count) {
                try {
                    var command = this.rollbackCommands[this.nextCommand];
                    if (command.Rollback()) {
                        this.nextCommand++;
                        this.progressBar.PerformStep();
                    }
                } catch (Exception ex) {
                    log.Error("***** ERROR *****");
                    log.Error(ex.Message, ex);

                    this.rollbackErrors++;
                    this.nextCommand++;
                    this.progressBar.PerformStep();
                }

                this.timer.Start();
                return;
            }

            // Only the wording changes with rollbackErrors. The completion title still depends
            // only on errors.
            if (this.rollbackErrors == 0) {
                this.descriptionLabel.Text = "Rollback successfully completed.";
            }
            else {
                this.descriptionLabel.Text = "Rollback completed with " + this.rollbackErrors + " errors. Please see log file for details.";
            }

            this.HandleCompletion();
        }

        /// <summary>
        /// Marks the run finished so that RequestCancel hands over to the base class. It turns
        /// Abort into Close and adds a completion page that lists every collected Info and Error
        /// message on its own line. Only the Upgrade success case also gets a subtitle.
        /// </summary>
        private void HandleCompletion() {
            this.completed = true;

            this.Form.NextButton.Enabled = true;
            this.Form.AbortButton.Text = "&Close";
            this.Form.AbortButton.Enabled = true;

            CompletionControl completionControl = new CompletionControl();
            foreach (string message in log.Messages) {
                completionControl.Details = completionControl.Details + message + "\r\n";
            }

            // errors is nonzero after any failure or cancel, so a rolled-back run is reported as
            // failed even when the rollback had no errors.
            switch (operation) {
                case InstallOperation.Install:
                    completionControl.Title = errors == 0 ? "Installation Successfully Completed" : "Installation Failed";
                    break;
                case InstallOperation.Upgrade:
                    completionControl.Title = errors == 0 ? "Upgrade Successfully Completed" : "Upgrade Failed";
                    completionControl.SubTitle = errors == 0 ? "Go to SharePoint Central Administration to activate the new license key." : "";
                    break;
                case InstallOperation.Update:
                    completionControl.Title = errors == 0 ? "Update Successfully Completed" : "Update Failed";
                    break;
                case InstallOperation.Repair:
                    completionControl.Title = errors == 0 ? "Repair Successfully Completed" : "Repair Failed";
                    break;
                case InstallOperation.Remove:
                    completionControl.Title = errors == 0 ? "Remove Successfully Completed" : "Remove Failed";
                    break;
                case InstallOperation.Uninstall:
                    completionControl.Title = errors == 0 ? "Uninstall Successfully Completed" : "Uninstall Failed";
                    break;
            }

            this.Form.ContentControls.Add(completionControl);
        }

        /// <summary>
        /// The bar starts full and counts down. For example, with 8 rollback commands it begins at
        /// 8 and drops by one for each finished or skipped step. nextCommand is reused as the
        /// rollback index.
        /// </summary>
        private void InitiateRollback() {
            this.Form.AbortButton.Enabled = false;
            this.progressBar.Maximum = this.rollbackCommands.Count;
            this.progressBar.Value = this.rollbackCommands.Count;
            this.nextCommand = 0;
            this.rollbackErrors = 0;
            this.progressBar.Step = -1;

            // Timer here is System.Windows.Forms.Timer, since that namespace is imported and no
            // other Timer namespace is, so ticks keep running on the UI thread. The install timer
            // was already stopped by the tick that called this.
            this.timer = new Timer();
            this.timer.Interval = 1000;
            this.timer.Tick += new EventHandler(this.TimerEventRollback);

            this.timer.Start();
        }

        /// <summary>
        /// Compares the installed solution's name with the configured file name, ignoring case. For
        /// example, "a.wsp" against "A.WSP" is not a rename. No installed solution returns false.
        /// </summary>
        private bool IsSolutionRenamed() {
            SPFarm farm = SPFarm.Local;
            SPSolution installedSolution = farm.Solutions[InstallConfiguration.ProductSolutionId];
            if (installedSolution == null) {
                return false;
            }

            FileInfo productSolutionFile = new FileInfo(InstallConfiguration.ProductSolutionFile);

            return !installedSolution.Name.Equals(productSolutionFile.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the deployed applications only for a solution with web application resources and
        /// null otherwise. The solution has to exist in the farm store.
        /// </summary>
        private Collection<SPWebApplication> GetDeployedApplications() {
            SPFarm farm = SPFarm.Local;
            SPSolution installedSolution = farm.Solutions[InstallConfiguration.ProductSolutionId];
            if (installedSolution.ContainsWebApplicationResource) {
                return installedSolution.DeployedWebApplications;
            }

            return null;
        }

        /// <summary>
        /// Returns the license outcome for the current operation. Any exception becomes an Error
        /// result with no message.
        /// </summary>
        private static ReturnMessage AddOrUpdateLicense(InstallOptions options) {
            ReturnMessage response = new ReturnMessage();
            try {
                Period defaultPeriod = new Period(InstallConfiguration.ProductPeriod, InstallConfiguration.ProductPeriodUnit);
                // Install with no license adds a trial for the configured period. With a license,
                // versions are compared by major number. Equal majors update the product version.
                // A newer key major overwrites a trial or otherwise updates the trial version. An
                // older key major updates the trial version. For example, key 2.x with product 3.x
                // takes the older-key branch. All of these then refresh period, install status and
                // verification.
                if (operation == InstallOperation.Install) {
                    License license = LicenseCollection.GetLicense(InstallConfiguration.ProductSolutionTitle, InstallConfiguration.Token);

                    if (license == null) {
                        LicenseCollection.AddTrailLicense(InstallConfiguration.ProductSolutionTitle, InstallConfiguration.ProductSolutionVersion, defaultPeriod, InstallConfiguration.Token);
                        response.Result = LicenseOperation.TrailAdded;
                        return response;
                    }
                    else {
                        if (license.KeyVersion.Major == InstallConfiguration.ProductSolutionVersion.Major) {
                            license.UpdateProductVersion(InstallConfiguration.ProductSolutionVersion, false);
                        }
                        else if (license.KeyVersion.Major > InstallConfiguration.ProductSolutionVersion.Major) {
                            if (license.Status == LicenseStatus.Trial) {
                                license.OverwriteTrialInformation(InstallConfiguration.ProductSolutionVersion, defaultPeriod, false);
                            }
                            else {
                                license.UpdateTrialVersion(false);
                            }
                        }
                        else if (license.KeyVersion.Major < InstallConfiguration.ProductSolutionVersion.Major) {
                            license.UpdateTrialVersion(false);
                        }

                        license.UpdateTrialPeriod(defaultPeriod, false);
                        license.UpdateInstallStatus(false, false);
                        license.UpdateVerifiedStatus();

                        response.Result = LicenseOperation.TrailUpdated;
                        return response;
                    }
                }

                else if (operation == InstallOperation.Update) {
                    // Update needs an existing license whose product major equals the new major.
                    // For example, 3.1 to 3.2 passes and 2.x to 3.0 returns Error.
                    License license = LicenseCollection.GetLicense(InstallConfiguration.ProductSolutionTitle, InstallConfiguration.Token);
                    if (license != null && license.ProductVersion.Major == InstallConfiguration.ProductSolutionVersion.Major) {
                        license.UpdateProductVersion(InstallConfiguration.ProductSolutionVersion, false);
                        license.UpdateInstallStatus(false, true);
                        response.Result = LicenseOperation.TrailUpdated;
                    }
                    else {
                        response.Result = LicenseOperation.Error;
                    }
                    return response;
                }

                else if (operation == InstallOperation.Upgrade) {
                    // Upgrade needs uploaded key bytes. An Error from AddOrUpdate is returned with
                    // its own message, and otherwise the license is refreshed and reported as
                    // TrailUpdated.
                    if (options.UploadedFileBytes != null && options.UploadedFileBytes.Length > 0) {
                        response = LicenseCollection.AddOrUpdate(options.UploadedFileBytes, InstallConfiguration.Token);
                        if (response.Result != LicenseOperation.Error) {
                            License license = LicenseCollection.GetLicense(InstallConfiguration.ProductSolutionTitle, InstallConfiguration.Token);
                            license.UpdateProductVersion(InstallConfiguration.ProductSolutionVersion, false);
                            license.UpdateTrialPeriod(defaultPeriod, false);
                            license.UpdateInstallStatus(false, true);
                            response.Result = LicenseOperation.TrailUpdated;
                        }
                        return response;
                    }
                    else {
                        response.Message = "Key file is either corrupted or empty.";
                        response.Result = LicenseOperation.Error;
                        return response;
                    }
                }
                else {
                    // Repair, Remove and Uninstall land here, but UpdateLicenseCommand calls this
                    // only for Install, Update and Upgrade.
                    response.Message = "Invalid operation.";
                    response.Result = LicenseOperation.Error;
                    return response;
                }
            } catch (Exception) { response.Result = LicenseOperation.Error; return response; }
        }

        /// <summary>
        /// Appends to InstallerLog.txt in the installer's folder, opening and closing the file for
        /// each message. A blank line is written before every entry.
        /// </summary>
        public class LogMessage {

            public static void InstallerLogMessage(string message) {
                string filepath = Application.StartupPath + "\\InstallerLog.txt";
                StreamWriter writer = new StreamWriter(filepath, true);
                if (writer != null) {
                    writer.WriteLine();
                    writer.WriteLine(message);
                    writer.Close();
                }
            }

            /// <summary>
            /// Same as the one-argument overload, but also writes the full exception text after the
            /// message.
            /// </summary>
            public static void InstallerLogMessage(string message, Exception ex) {
                string filepath = Application.StartupPath + "\\InstallerLog.txt";
                StreamWriter writer = new StreamWriter(filepath, true);
                if (writer != null) {
                    writer.WriteLine();
                    writer.WriteLine(message);
                    writer.WriteLine(ex.ToString());
                    writer.Close();
                }
            }
        }

        #endregion

        /// <summary>
        /// A named List&lt;string&gt; holding the messages shown on the completion page.
        /// </summary>
        private class MessageList : List<string> {
        }

        /// <summary>
        /// Wraps another ILog. Every call is forwarded to it and to the file log. Only Info and
        /// Error calls are also stored for the completion page, with an exception's text stored as
        /// a separate entry.
        /// </summary>
        private class MessageCollector : ILog {
            private readonly ILog wrappee;
            private readonly MessageList messages = new MessageList();

            internal MessageCollector(ILog wrappee) {
                this.wrappee = wrappee;
            }

            public MessageList Messages {
                get {
                    return this.messages;
                }
            }

            /// <summary>
            /// message.ToString() is called on each path, so a null message throws here before
            /// anything is forwarded.
            /// </summary>
            public void Info(object message) {
                this.messages.Add(message.ToString());
                this.wrappee.Info(message);
                LogMessage.InstallerLogMessage(message.ToString());
            }

            public void Info(object message, Exception t) {
                this.messages.Add(message.ToString());
                this.messages.Add(t.ToString());
                LogMessage.InstallerLogMessage(message.ToString(), t);
                this.wrappee.Info(message, t);
            }

            /// <summary>
            /// Warnings are not stored, so they appear in the logs but not on the completion page.
            /// </summary>
            public void Warn(object message) {
                this.wrappee.Warn(message);
                LogMessage.InstallerLogMessage(message.ToString());
            }

            public void Warn(object message, Exception t) {
                this.wrappee.Warn(message, t);
                LogMessage.InstallerLogMessage(message.ToString(), t);
            }

            public void Error(object message) {
                this.messages.Add(message.ToString());
                this.wrappee.Error(message);
                LogMessage.InstallerLogMessage(message.ToString());
            }

            public void Error(object message, Exception t) {
                this.messages.Add(message.ToString());
                this.messages.Add(t.ToString());
                LogMessage.InstallerLogMessage(message.ToString(), t);
                this.wrappee.Error(message, t);
            }

            /// <summary>
            /// Fatal entries are likewise not stored for the completion page.
            /// </summary>
            public void Fatal(object message) {
                this.wrappee.Fatal(message);
                LogMessage.InstallerLogMessage(message.ToString());
            }

            public void Fatal(object message, Exception t) {
                this.wrappee.Fatal(message, t);
                LogMessage.InstallerLogMessage(message.ToString(), t);
            }
        }
    }
}
