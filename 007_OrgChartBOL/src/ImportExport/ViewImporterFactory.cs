using System;
using Microsoft.SharePoint;
using System.Xml;


namespace OrgChart_BOL.ImportExport
{
    public class ViewImporterFactory
    {
        public static ViewImporter CreateViewImporter(string webPartId, string xml)
        {
            if (VerifyXml(xml))
            {
                return new ViewImporterV4_0_X(webPartId, xml);
            }
            
            return null;

        }

        public static ViewImporter CreateViewImporter(string webPartId, string xml, SPWeb parentWeb)
        {
            if (VerifyXml(xml))
            {
                return new ViewImporterV4_0_X(webPartId, xml, parentWeb);
            }

            return null;

        }

        private static bool VerifyXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, no external resources referenced by the document are
            // fetched while it loads.
            xmlDoc.XmlResolver = null;
            Version xmlVersion = null;

            try
            {
                xmlDoc.LoadXml(xml);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("ViewCollection");

                if (nodes != null)
                {
                    // When no ViewCollection element exists, nodes[0] is null, and the exception
                    // this raises is caught below, so such XML is rejected.
                    XmlAttribute xmlAttribute = nodes[0].Attributes["ProductName"];

                    if (xmlAttribute != null && !xmlAttribute.Value.Equals(
                        OrgChart_DAL.Constants.GeneralConstants.ProductName))
                    {
                        // Throw the exception because this is an XML generated for a different
                        // product
                        throw new ArgumentException("Product name does not match.");
                    }

                    // Missing ProductName or Version attributes are not treated as errors; only
                    // values that are present are checked.
                    xmlAttribute = nodes[0].Attributes["Version"];
                    if (xmlAttribute != null)
                    {
                        string version = xmlAttribute.Value;
                        xmlVersion = new Version(version);

                        // Product version 4.0.1.9 or higher is expected.
                        if (xmlVersion < new Version("4.0.1.9"))
                        {
                            throw new ArgumentException("Product version 4.0.1.9 or hiegher is expected.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors, a missing element and both mismatch exceptions all end here and
                // are logged with full details.
                Logger.Instance.LogComment("Could not verify the view definition. More details:" +
                    ex.ToString());

                return false;
            }

            return true;
        }
    } // end of class
}
