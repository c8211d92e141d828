using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;

namespace OrgChart_BOL.ImportExport
{
    /// <summary>
    /// Class that exports the specified view of a chart
    /// </summary>
    public class ViewExporterV4_0_X : ViewExporter
    {
        #region Constructors
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="webPartId">webpart id for the webpart</param>
        public ViewExporterV4_0_X(string webPartId)
            : base(webPartId)
        {
        }
        public ViewExporterV4_0_X(string webPartId, SPWeb parentWeb)
            : base(webPartId, parentWeb)
        {
        }
        #endregion

        /// <summary>
        /// Main method that returns the xml representation of the selected views
        /// </summary>
        /// <returns>Returns the xml</returns>
        #region Overridden methods
        public override string Export()
        {
            // Export returns an empty string when the web is missing or does not exist, or no view
            // items come back.
            string viewXml;

            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                if (_parentWeb != null && _parentWeb.Exists)
                {
                    SPListItemCollection viewItems = GetViewItems();

                    if (viewItems != null)
                    {
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(sw))
                        {
                            // The declaration names UTF-8 as plain text; the StringWriter itself
                            // reports UTF-16, so a plain WriteStartDocument would declare that
                            // instead.
                            xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                            xmlWriter.WriteStartElement("ViewCollection");
                            xmlWriter.WriteAttributeString("ProductName", GeneralConstants.ProductName);
                            // This version tag is fixed here and is not read from the assembly.
                            xmlWriter.WriteAttributeString("Version", "4.0.1.9");

                            foreach (SPListItem viewItem in viewItems)
                            {
                                try
                                {
                                    // A view that fails to load is skipped so one bad item does
                                    // not stop the rest of the export; if the failure happens
                                    // after the View element opens, the writer state for that
                                    // element is not rolled back.
                                    View currentView = new View(viewItem);
                                    xmlWriter.WriteStartElement("View");
                                    WriteView(currentView, xmlWriter);
                                    xmlWriter.WriteEndElement();
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }


                            // Closes ViewCollection; disposing the writer before sw.ToString
                            // flushes all output into the string.
                            xmlWriter.WriteEndElement();
                        }
                    }
                }

                viewXml = sw.ToString();
            }

            return viewXml;
        }
        #endregion

        /// <summary>
        /// This private method will get the view Items depending upon the list specified, audience type and view Ids specified
        /// </summary>
        /// <returns>Returns the view items in the SPListItemCollection object</returns>
        #region Private methods
        private SPListItemCollection GetViewItems()
        {
            // Only public or private filters by audience; any other value, including
            // INVALID_AUDIENCE_TYPE, returns all views.
            switch (_audienceType)
            {
                case AudienceType.PRIVATE_AUDIENCE:
                case AudienceType.PUBLIC_AUDIENCE:
                    return View.GetAllViews(_viewListName, _audienceType);
                default:
                    return View.GetAllViews(_viewListName);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// This is the helper method which writes the xml representation of a view
        /// </summary>
        /// <param name="view">View object</param>
        /// <param name="xmlWriter">The XmlWriter object where we need to write teh view info</param>
        private static void WriteView(View view, XmlWriter xmlWriter)
        {
            // Any failure is logged and returns, leaving the View element with whatever children
            // were written so far.
            try
            {
                string strValue = null;

                strValue = GetAudienceValue(view.AudienceType);
                xmlWriter.WriteElementString("Audience", strValue);
                strValue = GetChartDataSourceValue(view.DataSource);
                xmlWriter.WriteElementString("ChartDataSource", strValue);
                strValue = GetChartTypeValue(view.OrgChartType);
                xmlWriter.WriteElementString("ChartType", strValue);

                // Optional elements are left out when empty or null, so an importer must treat
                // them as missing rather than blank.
                if (!string.IsNullOrEmpty(view.OrgChartTypeValue))
                {
                    xmlWriter.WriteElementString("ChartTypeValue", view.OrgChartTypeValue);
                }

                strValue = GetImageAlignmentValue(view.ImageAllignment);
                xmlWriter.WriteElementString("ImageAlignment", strValue);
                // Booleans and numbers use ToString, giving "True"/"False" and culture-formatted
                // numbers.
                xmlWriter.WriteElementString("IsDefaultView", view.DefaultView.ToString());
                xmlWriter.WriteElementString("IsPeopleCardCWidthFixed", view.IsPCWidthFixed.ToString());
                xmlWriter.WriteElementString("PeopleCardImageWidth", view.PCImageWidth.ToString());
                xmlWriter.WriteElementString("PeopleCardWidth", view.PeopleCardWidth.ToString());

                strValue = GetPeopleChartWidthUnitValue(view.PeopleCardWidthUnit);
                xmlWriter.WriteElementString("PeopleCardWidthUnit", strValue);
                xmlWriter.WriteElementString("ShowMySiteImage", view.ShowMySiteImage.ToString());
                xmlWriter.WriteElementString("ShowMySiteLink", view.ShowMySiteLink.ToString());
                xmlWriter.WriteElementString("ShowOnlinePresence", view.OnlinePresence.ToString());
                xmlWriter.WriteElementString("TreeDepth", view.TreeDepth.ToString());

                if (view.UserProfileItems != null)
                {
                    xmlWriter.WriteElementString("UserProfileItems", view.UserProfileItems.ToString());
                }

                if (!string.IsNullOrEmpty(view.ViewCreator))
                {
                    xmlWriter.WriteElementString("ViewCreator", view.ViewCreator);
                }

                xmlWriter.WriteElementString("ViewId", view.ViewId.ToString());

                if (!string.IsNullOrEmpty(view.ViewName))
                {
                    xmlWriter.WriteElementString("ViewName", view.ViewName);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// This is the helper method which returns the peoplechart width units value for the xml represntation
        /// </summary>
        /// <param name="widthUnits">object of the enum WidthUnits</param>
        /// <returns>Returns the string value which is later written to the xml element</returns>
        private static string GetPeopleChartWidthUnitValue(WidthUnits widthUnits)
        {
            // Point and Pico are written as "Points" and "Picas"; unknown units fall back to
            // "Pixels", the same as Pixels itself.
            switch (widthUnits)
            {
                case WidthUnits.Centimeters:
                    return "Centimeters";
                case WidthUnits.Inches:
                    return "Inches";
                case WidthUnits.Millimeters:
                    return "Millimeters";
                case WidthUnits.Point:
                    return "Points";
                case WidthUnits.Pico:
                    return "Picas";
                case WidthUnits.Pixels:
                    return "Pixels";
                default:
                    return "Pixels";
            }

        }
        /// <summary>
        /// This is the helper method which returns the image alignment value for the xml represntation
        /// </summary>
        /// <param name="pictureAllignment">object of the enum PictureAllignment</param>
        /// <returns>Returns the string value which is later written to the xml element</returns>
        private static string GetImageAlignmentValue(PictureAllignment pictureAllignment)
        {
            // Any value other than Right is written as "Left".
            switch (pictureAllignment)
            {
                case PictureAllignment.Left:
                    return "Left";
                case PictureAllignment.Right:
                    return "Right";
                default:
                    return "Left";
            }
        }

        /// <summary>
        /// This is the helper method which returns the chart type value for the xml represntation
        /// </summary>
        /// <param name="orgChartType">object of the enum OrgChartType</param>
        /// <returns>Returns the string value which is later written to the xml element</returns>
        private static string GetChartTypeValue(OrgChartType orgChartType)
        {
            // Unknown chart types are written as "Organization".
            switch (orgChartType)
            {
                case OrgChartType.Department:
                    return "Department";
                case OrgChartType.Organization:
                    return "Organization";
                case OrgChartType.Person:
                    return "Person";
                default:
                    return "Organization";
            }
        }

        /// <summary>
        /// This is the helper method which returns the chart data source value for the xml represntation
        /// </summary>
        /// <param name="userDataSource">object of the enum UserDataSoource</param>
        /// <returns>Returns the string value which is later written to the xml element</returns>
        private static string GetChartDataSourceValue(UserDataSource userDataSource)
        {
            // Every source other than UserProfile is written as "SharePointList".
            if (userDataSource == UserDataSource.UserProfile)
            {
                return "UserProfile";
            }
            return "SharePointList";
        }

        /// <summary>
        /// This is the helper method which returns the audience value for the xml represntation
        /// </summary>
        /// <param name="audienceType">object of the enum AudienceType</param>
        /// <returns>Returns the string value which is later written to the xml element</returns>
        private static string GetAudienceValue(OrgChart_DAL.Enumeration.AudienceType audienceType)
        {
            // Every audience other than private, including invalid, is written as "Public".
            if (audienceType == AudienceType.PRIVATE_AUDIENCE)
            {
                return "Private";
            }
            return "Public";
        }
        #endregion
    }
}
