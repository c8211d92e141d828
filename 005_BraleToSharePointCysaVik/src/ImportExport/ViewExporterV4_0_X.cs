/*
 * Serializes the chart views stored for a web part into a ViewCollection XML string. Export
 * gathers the view list items, filtered by audience when the base class holds Private or Public,
 * wraps each item in a ChartView and writes one View element for it. The enum helpers turn
 * settings into fixed names and fall back to a default for unknown values. Failures are swallowed,
 * either per item in Export or traced in WriteView, so a bad view is skipped or left partly
 * written instead of stopping the export. With no parent web or no items, the result is an empty
 * string.
 */
using System;
using Microsoft.SharePoint;
using System.Xml;
using System.IO;
using BraleTo.SharePoint.CysaVik.Common;
using System.Globalization;

namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    public class ViewExporterV4_0_X : ViewExporter
    {
        public ViewExporterV4_0_X(string webPartId)
            : base(webPartId)
        { }

        public ViewExporterV4_0_X(string webPartId, SPWeb parentWeb)
            : base(webPartId, parentWeb)
        { }

        public override string Export()
        {
            SPListItemCollection viewItems;
            string exportedViewCollectionXML;

            // The writer is created with the invariant culture, so its own formatting does not
            // follow the server locale.
            using (StringWriter viewsExportingWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Without an existing parent web nothing is written, and the empty text of the
                // writer is returned.
                if (_parentWeb != null && _parentWeb.Exists)
                {
                    viewItems = GetViewItems();

                    if (viewItems != null)
                    {
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(viewsExportingWriter))
                        {
                            // The declaration is written by hand as a processing instruction, so
                            // its text is fixed whatever the writer settings are.
                            xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                            xmlWriter.WriteStartElement("ViewCollection");
                            xmlWriter.WriteAttributeString("ProductName", Constants.ProductName);
                            // The version attribute is a literal rather than a value read at run
                            // time, so this exporter always labels its output the same way.
                            xmlWriter.WriteAttributeString("Version", "4.0.1.9");

                            foreach (SPListItem viewItem in viewItems)
                            {
                                // If the ChartView constructor throws, the item is skipped before
                                // its View element starts. Errors inside WriteView are caught
                                // there, so the element is still closed.
                                try
                                {

                                    ChartView view = new ChartView(viewItem);

                                    xmlWriter.WriteStartElement("View");

                                    WriteView(view, xmlWriter);

                                    xmlWriter.WriteEndElement();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Leaving the using block closes the XmlTextWriter, which flushes it
                            // into the StringWriter. ToString below still returns the text after
                            // that close.
                            xmlWriter.WriteEndElement();//view collection element
                        }
                    }
                }

                exportedViewCollectionXML = viewsExportingWriter.ToString();
            }

            return exportedViewCollectionXML;
        }

        /// <summary>
        /// Private and Public audiences are passed along to the query. Any other value, such as
        /// None, calls the overload that takes no audience.
        /// </summary>
        private SPListItemCollection GetViewItems()
        {
            switch (_audienceType)
            {
                case Audience.Private:
                case Audience.Public:
                    return ChartView.GetAllViewCollection(WebPartId, _audienceType);
                default:
                    return ChartView.GetAllViewCollection(WebPartId);
            }
        }

        /// <summary>
        /// Writes the child elements in a fixed order. ChartTypeValue, UserProfileItems,
        /// ViewCreator and ViewName are left out when null or empty, so a reader must treat them as
        /// absent rather than as empty elements.
        /// </summary>
        private static void WriteView(ChartView view, XmlWriter xmlWriter)
        {
            try
            {
                string xmlValue = null;

                xmlValue = GetAudienceValue(view.AudienceType);
                xmlWriter.WriteElementString("Audience", xmlValue);

                xmlValue = GetChartDataSourceValue(view.DataSource);
                xmlWriter.WriteElementString("ChartDataSource", xmlValue);

                xmlValue = GetChartTypeValue(view.ChartType);
                xmlWriter.WriteElementString("ChartType", xmlValue);

                if (!string.IsNullOrEmpty(view.OrgChartTypeValue))
                {
                    xmlWriter.WriteElementString("ChartTypeValue", view.OrgChartTypeValue);
                }

                xmlValue = GetImageAlignmentValue(view.ImageAlignment);
                xmlWriter.WriteElementString("ImageAlignment", xmlValue);

                xmlWriter.WriteElementString("IsDefaultView", view.IsDefaultView.ToString());
                xmlWriter.WriteElementString("IsPeopleCardCWidthFixed", view.IsPCWidthFixed.ToString());
                // These ToString calls take no format provider, so any culture-dependent
                // formatting follows the current thread rather than the invariant writer.
                xmlWriter.WriteElementString("PeopleCardImageWidth", view.ImageWidth.ToString());
                xmlWriter.WriteElementString("PeopleCardWidth", view.PeopleCardWidth.ToString());

                //The people chart width unit value
                xmlValue = GetPeopleChartWidthUnitValue(view.PeopleCardWidthUnit);
                xmlWriter.WriteElementString("PeopleCardWidthUnit", xmlValue);

                xmlWriter.WriteElementString("ShowMySiteImage", view.ShowMySiteImage.ToString());
                xmlWriter.WriteElementString("ShowMySiteLink", view.ShowMySiteLink.ToString());
                xmlWriter.WriteElementString("ShowOnlinePresence", view.ShowOnlinePrsnChart.ToString());
                xmlWriter.WriteElementString("TreeDepth", view.TreeDepth.ToString());

                if (view.SelectFields != null)
                {
                    // SelectFields is written through its own ToString, so the format of this
                    // element is whatever that type produces.
                    xmlWriter.WriteElementString("UserProfileItems", view.SelectFields.ToString());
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
                // A failure leaves the View element holding only the elements written so far. The
                // error is traced and not rethrown.
                HandleException(ex);
            }
        }

        /// <summary>
        /// Unknown units fall back to "Pixels", the same text as the Pixels case.
        /// </summary>
        private static string GetPeopleChartWidthUnitValue(WidthUnits widthUnits)
        {
            switch (widthUnits)
            {
                case WidthUnits.Centimeters:
                    return "Centimeters";
                case WidthUnits.Inches:
                    return "Inches";
                case WidthUnits.Millimeters:
                    return "Millimeters";
                case WidthUnits.Points:
                    return "Points";
                case WidthUnits.Picas:
                    return "Picas";
                case WidthUnits.Pixels:
                    return "Pixels";
                default:
                    return "Pixels";
            }
        }

        /// <summary>
        /// "Left" is also the fallback for any value other than Left and Right.
        /// </summary>
        private static string GetImageAlignmentValue(Alignment pictureAllignment)
        {
            switch (pictureAllignment)
            {
                case Alignment.Left:
                    return "Left";
                case Alignment.Right:
                    return "Right";
                default:
                    return "Left";
            }
        }

        /// <summary>
        /// Unrecognised chart types are exported as "Organization".
        /// </summary>
        private static string GetChartTypeValue(ChartType orgChartType)
        {
            switch (orgChartType)
            {
                case ChartType.Department:
                    return "Department";
                case ChartType.Organization:
                    return "Organization";
                case ChartType.Person:
                    return "Person";
                default:
                    return "Organization";
            }
        }

        /// <summary>
        /// Anything other than UserProfile is exported as "SharePointList". These names differ from
        /// the "User Profiles" and "SharePoint List" choice texts used in the color-code query.
        /// </summary>
        private static string GetChartDataSourceValue(UserDataSource userDataSource)
        {
            switch (userDataSource)
            {
                case UserDataSource.UserProfile:
                    return "UserProfile";
                case UserDataSource.SharePointList:
                    return "SharePointList";
                default:
                    return "SharePointList";
            }
        }

        /// <summary>
        /// None and any unlisted value are both exported as "Public".
        /// </summary>
        private static string GetAudienceValue(Audience audienceType)
        {
            switch (audienceType)
            {
                case Audience.Private:
                    return "Private";
                case Audience.Public:
                case Audience.None:
                default:
                    return "Public";
            }
        }

        /// <summary>
        /// Registers the trace provider, writes the exception with this type as the source, then
        /// unregisters. Each call is therefore self-contained and needs no setup from the caller.
        /// </summary>
        private static void HandleException(Exception ex)
        {
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, typeof(ViewExporterV4_0_X));
            TraceProvider.UnregisterTraceProvider();
        }
    }
}
