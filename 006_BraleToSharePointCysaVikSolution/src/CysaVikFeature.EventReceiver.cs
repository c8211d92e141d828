namespace BraleTo.SharePoint.CysaVik.Solution
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>

    public class CysaVikFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Enum to describe a feature operation.
        /// </summary>
        private enum FeatureOperation
        {
            /// <summary>
            /// Add and Remove decide whether ApplyDependancy looks at a dependency's activate flag
            /// or its deactivate flag.
            /// </summary>
            Add = 0,
            Remove = 1
        }

        #region Overridden methods

        /// <summary>
        /// Overridden method that handles feacture activation
        /// Activates the dependent features
        /// </summary>
        /// <param name="properties">SPFeatureReceiverProperties class instance</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Activation does only one thing here: it turns on the dependencies listed in
            // DependentFeatures.xml. No files are deployed by this receiver.
            LogException.WriteLog("Enter FeatureActivated", "FeatureActivated");

            //Create definition file path. DependentFeatures.xml in our case.
            String dependencyXmlFilePath = String.Format("{0}/FEATURES/{1}/DependentFeatures.xml",
                                    SPUtility.GetGenericSetupPath("Template"),
                                    properties.Definition.DisplayName);

            //Apply dependancy on the specific feature.
            ApplyDependancy(properties, dependencyXmlFilePath, FeatureOperation.Add);
            // This line is reached only if ApplyDependancy did not throw. A failure is rethrown
            // from there, so the activation fails as well.
            LogException.WriteLog("Exit FeatureActivated", "FeatureActivated");
        }

        /// <summary>
        /// Overridden method that handles feacture deactivation
        /// Removes the files of the feature's modules
        /// and deactivates the dependent features
        /// </summary>
        /// <param name="properties">SPFeatureReceiverProperties class instance</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            LogException.WriteLog("Enter FeatureDeactivating", "FeatureDeactivating");

            //Get the site to which the feature installed belongs.
            SPSite site = properties.Feature.Parent as SPSite;

            // Module files are removed only when the feature's parent is a site collection. They
            // are taken from the root web that OpenWeb returns, and this happens before the
            // dependencies are deactivated.
            if (site != null)
            {
                //Get the web and site where the feature has been activated.
                using (SPWeb currentSite = site.OpenWeb())
                {
                
                // Elements.xml is read from this feature's folder in the setup hive. The folder
                // name is taken from the definition's DisplayName, so it must match the folder
                // name on disk.
                String elementsPath = string.Format("{0}/FEATURES/{1}/Elements.xml",
                    SPUtility.GetGenericSetupPath("Template"),
                    properties.Definition.DisplayName);

                //Remove the files added in a feature.
                DeleteFeatureFiles(currentSite, elementsPath);
                }
            }

            //Create process feature elements file path.
            String dependencyXmlFilePath = String.Format("{0}/FEATURES/{1}/DependentFeatures.xml",
                    SPUtility.GetGenericSetupPath("Template"),
                    properties.Definition.DisplayName);

            //Apply dependancy on the specific feature.
            ApplyDependancy(properties, dependencyXmlFilePath, FeatureOperation.Remove);
            // As with activation, an exception thrown in ApplyDependancy propagates, and this exit
            // entry is then never written.
            LogException.WriteLog("Exit FeatureDeactivating", "FeatureDeactivating");

        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {}

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {}

        #endregion

        #region Private methods

        /// <summary>
        /// Apply dependancy.
        /// </summary>
        /// <param name="properties">The instance of <c ref="SPFeatureReceiverProperties">SPFeatureReceiverProperties</c></param>
        /// <param name="dependencyXmlFilePath">The file path.</param>
        /// <param name="operation">The <c ref="FeatureOperation">FeatureOperation</c> to perform.</param>
        private void ApplyDependancy(SPFeatureReceiverProperties properties, string dependencyXmlFilePath, FeatureOperation operation)
        {
            // All failures are logged with their stack trace and then rethrown, so SharePoint
            // reports the failed activation or deactivation.
            try
            {
                LogException.WriteLog("Enter ApplyDependancy", "ApplyDependancy");
                //Load the xml document from the provided file path.
                XDocument featureDef = XDocument.Load(dependencyXmlFilePath);

                //Select all the information from the DependentFeatures.xml
                var dependencyFeatures = featureDef.Root
                                                   .Elements("Feature")
                                                   .Select(feature => new
                                                   {
                                                       Id = feature.Attributes("id").Any() ?
                                                           new Guid(feature.Attribute("id").Value)
                                                           : new Guid(),
                                                       Name = feature.Attribute("name").Value,
                                                       Force = bool.Parse(feature.Attribute("force").Value),
                                                       Activate = bool.Parse(feature.Attribute("activate").Value),
                                                       Deactivate = bool.Parse(feature.Attribute("deactivate").Value)
                                                   });
                
                //Get the current site using the properties.
                SPSite currentSite = properties.Feature.Parent as SPSite;

                // The dependencies are applied only when this feature's own solution is deployed
                // to the site's web application. Otherwise the method throws.
                Guid solutionId = properties.Definition.SolutionId;

                // If the parent is not a site collection, the cast leaves null, and the method
                // does nothing and raises no error.
                if (currentSite != null)
                {
                    LogException.WriteLog("Got the site, " + currentSite.Url, "ApplyDependancy");
                    // Looking up the farm solution by this id gives null when it is not found, and
                    // that case falls through to the "Solution not deployed" exception.
                    SPSolution solution = currentSite.WebApplication.Farm.Solutions[solutionId];
                    if (solution != null && solution.DeployedWebApplications != null
                        && solution.DeployedWebApplications.Contains(currentSite.WebApplication))
                    {
                        //For each feature in the DependentFeatures.xml, check if the process
                        //on features is mentioned and then perform the operation.
                        foreach (var dependencyFeature in dependencyFeatures)
                        {
                            // The query over the XML runs lazily, during this loop. A bad Guid or
                            // boolean, or a missing name, force, activate or deactivate attribute,
                            // is therefore only raised here, possibly after earlier entries have
                            // already been processed.
                            switch (operation)
                            {
                                case FeatureOperation.Add:
                                    // Entries whose activate flag is false are skipped on
                                    // activation but can still be removed on deactivation.
                                    if (dependencyFeature.Activate)
                                    {
                                        ActivateFeature(currentSite,
                                            dependencyFeature.Id,
                                            dependencyFeature.Name,
                                            dependencyFeature.Force);
                                    }
                                    break;

                                case FeatureOperation.Remove:
                                    // Entries are deactivated in the same order they appear in the
                                    // file, not in reverse order.
                                    if (dependencyFeature.Deactivate)
                                    {
                                        DeactivateFeature(currentSite,
                                            dependencyFeature.Id,
                                            dependencyFeature.Name,
                                            dependencyFeature.Force);
                                    }
                                    break;
                            }
                        }
                    }
                    else
                        throw new Exception("Solution not deployed");
                }
            }
            catch (Exception ex)
            {
                LogException.WriteLog(ex.Message + ex.StackTrace, "ApplyDependancy");
                throw;
            }
        }

        /// <summary>
        /// Activate a feature.
        /// </summary>
        /// <param name="site">The instance of <c ref="SPSite">SPSite</c></param>
        /// <param name="id">The Id of the feature.</param>
        /// <param name="name">The name of the feature.</param>
        /// <param name="force">if set to <c>true</c> feature will be activated with force.</param>
        private void ActivateFeature(SPSite site, Guid id, string name, bool force)
        {
            // An entry with no id attribute gets Guid.Empty from the query, and such entries are
            // skipped without any log entry.
            if (!id.Equals(new Guid()))
            {
                LogException.WriteLog("Ready to add feature, " + name, "ActivateFeature");
                // The site's AllowUnsafeUpdates flag is switched on before the change and is not
                // reset afterwards.
                site.AllowUnsafeUpdates = true;
                // The force flag from the XML is passed through unchanged to
                // SPFeatureCollection.Add.
                site.Features.Add(id, force);
                LogException.WriteLog("Feature added, " + name, "ActivateFeature");
            }
        }

        /// <summary>
        /// Deactivate a feature.
        /// </summary>
        /// <param name="site">The instance of <c ref="SPSite">SPSite</c></param>
        /// <param name="id">The Id of the feature.</param>
        /// <param name="name">The name of the feature.</param>
        /// <param name="force">if set to <c>true</c> feature will be deactivated with force.</param>
        private void DeactivateFeature(SPSite site, Guid id, string name, bool force)
        {
            // As with activation, an entry without an id is never removed.
            if (!id.Equals(new Guid()))
            {
                LogException.WriteLog("Ready to remove feature, " + name, "DeactivateFeature");
                site.AllowUnsafeUpdates = true;
                // The force flag from the XML is passed through unchanged to
                // SPFeatureCollection.Remove.
                site.Features.Remove(id, force);
                LogException.WriteLog("Feature removed, " + name, "DeactivateFeature");
            }
        }

        /// <summary>
        /// Deletes the files.
        /// </summary>
        /// <param name="currentSite">Current web</param>
        /// <param name="elementsPath">Path to elements.xml file</param>
        private void DeleteFeatureFiles(SPWeb currentSite, string elementsPath)
        {
            //Creating XDocument instance of elements.xml file.
            XDocument featureElementFile = XDocument.Load(elementsPath);

            // Module and File elements are matched only in the SharePoint namespace. Elements in
            // any other namespace are ignored.
            XNamespace sharePointNamespace = @"http://schemas.microsoft.com/sharepoint/";

            //Get all the modules mentioned in the feature
            var moduleList = from module in featureElementFile.Root.Elements(sharePointNamespace + "Module")
                             select new
                             {
                                 // A module without a Url attribute maps to null, which sends its
                                 // files to the web's root folder.
                                 ModuleUrl = module.Attributes("Url").Any() ? module.Attribute("Url").Value : null,
                                 Files = module.Elements(sharePointNamespace + "File")
                             };

            //Loop through the modules and delete the files of modules.
            foreach (var module in moduleList)
            {
                // A failure while deleting is not caught here. It ends FeatureDeactivating before
                // the dependencies are deactivated.
                DeleteModuleFiles(module.ModuleUrl, module.Files, currentSite);
            }
        }

        /// <summary>
        /// Deletes the module files.
        /// </summary>
        /// <param name="moduleUrl">Module Url</param>
        /// <param name="fileList">List of Files</param>
        /// <param name="currentSite">Current Web</param>
        private void DeleteModuleFiles(string moduleUrl, IEnumerable<XElement> fileList, SPWeb currentSite)
        {
            //Loop through the files and and delete the files.
            foreach (XElement file in fileList)
            {
                // The Name attribute is preferred over Url. A File element that has neither
                // attribute throws a NullReferenceException.
                string fileName = file.Attributes("Name").Any() ? file.Attribute("Name").Value : file.Attribute("Url").Value;
                //Delete the file from root level of the web if modul url is empty else delete from Module
                if (!string.IsNullOrEmpty(moduleUrl))
                    currentSite.GetFile(string.Format("{0}/{1}", moduleUrl, fileName)).Delete();
                else
                    currentSite.Files.Delete(fileName);
            }
        }
        #endregion
    }
}
