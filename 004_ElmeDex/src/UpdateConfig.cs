using System;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;


namespace ElmeDex
{
    /// <summary>
    /// Adds the licence URL appSettings entry to the central administration web.config. Rollback
    /// removes the entries tagged with OwnerModif.
    /// </summary>
    class UpdateConfig : ConfigCommand
    {
        /// <summary>
        /// Pending modifications. SaveWebConfig moves them onto the web application and empties
        /// this list.
        /// </summary>
        private List<SPWebConfigModification> mListModifications = new List<SPWebConfigModification>();
        private string OwnerAppsettingModif = "BraleTo_LicenseManager_WebConfig_AppSettings_Owner";

        internal override bool Execute()
        {
            UpdateCentralAdminWebConfig();
            return true;
        }
        internal override bool Rollback()
        {
            DeleteConfigEntries();
            return true;
        }

        private void UpdateCentralAdminWebConfig()
        {
            try
            {
                SPWebApplication objWebApp = GetCentralAdminWebApp();
                //add AppSetting for LicenceUrl if no other app is there
                AddSectionValue("appSettings", "configuration", "<appSettings />", OwnerAppsettingModif);
                // The section is saved in its own batch, before the child node that goes inside
                // it.
                SaveWebConfig(objWebApp);
                // The URL comes from this installer's own application configuration, key ccActUrl.
                // The name XPath must match the node the value creates, so a later run finds it
                // rather than adding another. With ccActUrl set to v, both describe add with key
                // ccActUrl and value v.
                string strXPAth="add[@key='"+ Constants.KeyForLicenseUrl+"'][@value='"+System.Configuration.ConfigurationSettings.AppSettings["ccActUrl"]+"']";
                string strPath = @"configuration/appSettings";
                string strValue = "<add key='"+ Constants.KeyForLicenseUrl +"' value='"+System.Configuration.ConfigurationSettings.AppSettings["ccActUrl"]+"' />";
                //create an owner for this license manager config files update
                AddNodeValue(strXPAth, strPath, strValue, base.OwnerModif);
          
                SaveWebConfig(objWebApp);
                // Nothing reaches web.config until the web application is saved and the
                // modifications are applied to the farm's servers.
                objWebApp.Update();
                objWebApp.WebService.ApplyWebConfigModifications();
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Add a section entry to be added in the SharePoint10 web application's web.config file
        /// </summary>
        private void AddSectionValue(string name, string xpath, string scriptResource, string owner)
        {
            mListModifications.Add(GetSPWebModifSection(name, xpath, scriptResource, owner));
        }

        /// <summary>
        /// Retrieves a SPWebModifSection specified by the provided name, xpath and scriptResource value.
        /// </summary>
        /// <param name="name">Representing the name of the section</param>
        /// <param name="xpath">Representing the xpath used</param>
        /// <param name="scriptResource">Representing the value to be sett</param>
        /// <returns>a SPWebModifSection object</returns>
        private static SPWebConfigModification GetSPWebModifSection(string name, string xpath, string scriptResource, string owner)
        {
            SPWebConfigModification objSPWebConfigModif = new SPWebConfigModification(name, xpath);
            objSPWebConfigModif.Owner = owner;
            objSPWebConfigModif.Sequence = 0;
            // EnsureSection creates the named section under the XPath only if it is absent.
            objSPWebConfigModif.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureSection;
            objSPWebConfigModif.Value = scriptResource;
            return objSPWebConfigModif;
        }
        /// <summary>
        /// Add a node entry to be added in the SharePoint10 web application's web.config file
        /// </summary>
        protected void AddNodeValue(string name, string xpath, string scriptResource, string owner)
        {
            mListModifications.Add(GetSPWebModifChild(name, xpath, scriptResource, owner));
        }

        /// <summary>
        /// Retrieves a SPWebModifChild specified by the provided name, xpath and scriptResource value.
        /// </summary>
        /// <param name="name">Representing the name of the node</param>
        /// <param name="xpath">Representing the xpath used</param>
        /// <param name="scriptResource">Representing the value to be sett</param>
        /// <returns>a SPWebModifChild object</returns>
        protected static SPWebConfigModification GetSPWebModifChild(string name, string xpath, string scriptResource, string owner)
        {
            SPWebConfigModification objSPWebConfigModif = new SPWebConfigModification(name, xpath);
            objSPWebConfigModif.Owner = owner;
            objSPWebConfigModif.Sequence = 0;
            // EnsureChildNode adds the node unless one matching the name XPath already exists.
            objSPWebConfigModif.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            objSPWebConfigModif.Value = scriptResource;
            return objSPWebConfigModif;
        }
        /// <summary>
        /// Uses the list of SPWebModif that have been added to add the values in the provided application.
        /// </summary>
        protected void SaveWebConfig(SPWebApplication application)
        {
            // Only adds to the in-memory collection. The caller must still Update and apply.
            foreach (SPWebConfigModification mod in mListModifications)
            {
                application.WebConfigModifications.Add(mod);
            }
            //Clear the list after done with the current batch of modifications 
            mListModifications.Clear();
        }
    }
}
