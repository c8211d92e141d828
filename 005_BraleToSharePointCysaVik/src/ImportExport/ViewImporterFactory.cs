using System;
using System.Xml;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;
namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    /// <summary>
    /// This factory class is used to instantiate proper version of view importer. 
    /// </summary>
    public class ViewImporterFactory
    {
        /// <summary>
        ///  Creates proper view importer. 
        /// </summary>
        /// <param name="webPartId">Id of webpart.</param>
        /// <param name="xml">Xml input to view importer.</param>
        /// <returns>Instance of view importer if xml is valid.</returns>
        public static ViewImporter CreateViewImporter(string webPartId, string xml)
        {
            // Only XML that passes VerifyXml yields an importer; the caller gets null rather than
            // an exception for rejected input.
            if (VerifyXml(xml))
            {
                // Every accepted document goes to the same importer class, whatever version it
                // declares at or above the minimum.
                return new ViewImporterV4_1_0_3(webPartId, xml);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        ///  Creates proper view importer. 
        /// </summary>
        /// <param name="webPartId">Id of webpart.</param>
        /// <param name="xml">Xml input to view importer.</param>
        /// <param name="parentWeb">Parent web of web to import chart to.</param>
        /// <returns>Instance of view importer if xml is valid.</returns>
        public static ViewImporter CreateViewImporter(string webPartId, string xml, SPWeb parentWeb)
        {
            // Same check as the overload without a parent web; only the importer constructor
            // differs.
            if (VerifyXml(xml))
            {
                return new ViewImporterV4_1_0_3(webPartId, xml, parentWeb);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception thrown here counts as rejection, including malformed XML, a version string
        /// that System.Version cannot parse and a document with no ViewCollection element, where
        /// views[0] is null.
        /// </summary>
        private static bool VerifyXml(string xml)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            Version xmlVersion = null;
            try
            {

                xDoc.LoadXml(xml);
                XmlNodeList views = xDoc.GetElementsByTagName("ViewCollection");
                if (views != null)
                {
                    XmlAttribute attr = views[0].Attributes["ProductName"];
                    // A missing ProductName attribute is accepted; only a present but different
                    // name is rejected.
                    if (attr != null && !attr.Value.Equals(Constants.ProductName))
                    {
                        throw new ArgumentException("Product name does not match.");
                    }
                    attr = views[0].Attributes["Version"];
                    if (attr != null)
                    {
                        string version = attr.Value;
                        xmlVersion = new Version(version);
                        if (xmlVersion < new Version("4.0.1.9"))
                        {
                            throw new ArgumentException("Product version 4.0.1.9 or hiegher is expected.");
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
