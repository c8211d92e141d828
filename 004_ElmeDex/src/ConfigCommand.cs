/*
 * Base for steps that edit Central Administration's web.config through SharePoint's web.config
 * modification list, identifying their own entries by one owner string.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace ElmeDex
{
    abstract class ConfigCommand : Command
    {

        protected string OwnerModif = "BraleTo_LicenseManager_WebConfig_Owner";
        
        #region Protected Methods
        protected void DeleteConfigEntries()
        {
            SPWebApplication objWebApp = GetCentralAdminWebApp();
            if (objWebApp != null)
            {
                System.Collections.ObjectModel.Collection<SPWebConfigModification> objSPWebConfigModifColl = objWebApp.WebConfigModifications;
                int count = objSPWebConfigModifColl.Count;
                // delete the Webconfig modification item
                for (int i = count - 1; i >= 0; i--)
                {
                    SPWebConfigModification objSPWebConfigModif = objSPWebConfigModifColl[i];
                    if (objSPWebConfigModif.Owner == OwnerModif)
                    {
                        objSPWebConfigModifColl.Remove(objSPWebConfigModif);
                    }
                }
                // The web application is saved and applied only when something was removed, so a
                // run with no matching entries leaves the farm untouched.
                if (count != objSPWebConfigModifColl.Count)
                {
                    objWebApp.Update();
                    objWebApp.WebService.ApplyWebConfigModifications();
                }
            }
        }
        #endregion
    }
}
