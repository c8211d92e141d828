/*
 * Serializes the chart views stored for one web part into an XML string. Export writes a
 * ViewCollection root and one View element for each list item that GetViewItems returns. WriteView
 * fills each View with a fixed sequence of child elements. Enum properties go through small
 * mapping methods that emit fixed literal names and fall back to a default for unlisted values, so
 * the text does not depend on enum member names. Nothing is written unless the parent web held by
 * the base class exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Data;

namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    public class ViewExporterV4_1_0_3 : ViewExporter
    {
       public ViewExporterV4_1_0_3(string webPartId)
           : base(webPartId)
       {
       }

        /// <summary>
        /// Passes a specific parent web to the base class. Export writes nothing if that web is
        /// null or does not exist.
        /// </summary>
        public ViewExporterV4_1_0_3(string webPartId, SPWeb parentWeb)
            : base(webPartId, parentWeb)
        {
          
        }

        /// <summary>
        /// Exports this instance.
        /// </summary>
        /// <returns>Return the exported view in xml format.</returns>
        public override string Export()
        {
            // The writer uses the invariant culture. An empty string is returned when the parent
            // web is missing or gone, or when no views are found, because no XML is written in
            // those cases.
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                if (_parentWeb != null && _parentWeb.Exists)
                {
                    SPListItemCollection viewItems = GetViewItems();
                    if (viewItems != null && viewItems.Count > 0)
                    {
                        using (var xmlWriter = new XmlTextWriter(stringWriter))
                        {
													xmlWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
													xmlWriter.WriteStartElement("ViewCollection");
                            // The Version attribute is a fixed literal, not read from the class or
                            // the assembly.
                            xmlWriter.WriteAttributeString("ProductName", Constants.ProductName);
                            // Changed for 4.3 version
                            xmlWriter.WriteAttributeString("Version", "4.3.0.1");
                            foreach (SPListItem pnode in viewItems)
                            {
                                // WriteView catches its own errors, so an opened View element is
                                // still closed here, possibly with only part of its content. If
                                // the ChartView cannot be built from the item, the error is traced
                                // and the item is skipped before any element is started.
                                try
                                {
                                    var objView = new ChartView(pnode);
                                    xmlWriter.WriteStartElement("View");
                                    WriteView(objView, xmlWriter);
                                    xmlWriter.WriteEndElement();
                                }
                                catch (Exception ex)
                                {
                                    TraceProvider.RegisterTraceProvider();
                                    TraceProvider.WriteTrace(ex, GetType());
                                    TraceProvider.UnregisterTraceProvider();
                                }
                            }
                            // Closes ViewCollection. Disposing the XmlTextWriter at the end of the
                            // using block flushes it into stringWriter before ToString is read.
                            xmlWriter.WriteEndElement();
                        }
                    }
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Gets all views.
        /// </summary>
        /// <returns>The all views.</returns>
        private SPListItemCollection GetViewItems()
        {
            // Private and Public restrict the lookup to that audience. Any other audience value
            // returns all normal views of the web part.
            switch (_audienceType)
            {
                case Audience.Private:
                case Audience.Public:
                    return ChartView.GetAllViewCollection(WebPartId, _audienceType, ViewType.Normal);
                default:
                    return ChartView.GetAllViewCollection(WebPartId, ViewType.Normal);
            }
        }

        /// <summary>
        /// Writes the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="xmlWriter">The XML writer.</param>
        private void WriteView(ChartView view, XmlWriter xmlWriter)
        {
            try
            {
                // Elements are written in a fixed order. ChartTypeValue, ViewCreator, ViewName,
                // TreeViewRootNode and UserInfoListUrl are left out when empty. On an exception
                // the elements written so far stay and the rest are dropped.
                string result = null;
                result = GetAudienceValue(view.AudienceType);
                xmlWriter.WriteElementString("Audience", result);
                result = GetChartDataSourceValue(view.DataSource);
                xmlWriter.WriteElementString("ChartDataSource", result);
                result = GetChartTypeValue(view.ChartType);
                xmlWriter.WriteElementString("ChartType", result);

                if (!string.IsNullOrEmpty(view.OrgChartTypeValue))
                    xmlWriter.WriteElementString("ChartTypeValue", view.OrgChartTypeValue);

                result = GetImageAlignmentValue(view.ImageAlignment);
                xmlWriter.WriteElementString("ImageAlignment", result);

                // Booleans are written through ToString, giving True or False.
                xmlWriter.WriteElementString("IsDefaultView", view.IsDefaultView.ToString());
                xmlWriter.WriteElementString("IsPeopleCardCWidthFixed", view.IsPCWidthFixed.ToString());
                xmlWriter.WriteElementString("PeopleCardImageWidth", view.ImageWidth.ToString());
                xmlWriter.WriteElementString("PeopleCardWidth", view.PeopleCardWidth.ToString());

                result = GetPeopleChartWidthUnitValue(view.PeopleCardWidthUnit);
                xmlWriter.WriteElementString("PeopleCardWidthUnit", result);
                xmlWriter.WriteElementString("ShowMySiteImage", view.ShowMySiteImage.ToString());
                xmlWriter.WriteElementString("ShowMySiteLink", view.ShowMySiteLink.ToString());
                xmlWriter.WriteElementString("ShowOnlinePresence", view.ShowOnlinePrsnChart.ToString());
                xmlWriter.WriteElementString("TreeDepth", view.TreeDepth.ToString());

                // The select fields go out as one text node, and the Separator and
                // EscapeToSeparator attributes state how that text is delimited. Nothing is
                // written when SelectFields is null.
                if (view.SelectFields != null)
                {
                    xmlWriter.WriteStartElement("UserProfileItems");
                    xmlWriter.WriteAttributeString("Separator", "~");
                    xmlWriter.WriteAttributeString("EscapeToSeparator", "!@#EscapeQM#@!");
                    xmlWriter.WriteString(view.SelectFields.ToString());
                    xmlWriter.WriteEndElement();
                }

                if (!string.IsNullOrEmpty(view.ViewCreator))
                    xmlWriter.WriteElementString("ViewCreator", view.ViewCreator);

                // ViewId is always written, unlike the name and creator.
                xmlWriter.WriteElementString("ViewId", view.ViewId.ToString());

                if (!string.IsNullOrEmpty(view.ViewName))
                    xmlWriter.WriteElementString("ViewName", view.ViewName);
                // RootAccountName is exported under the element name TreeViewRootNode.
                if (!string.IsNullOrEmpty(view.RootAccountName))
                    xmlWriter.WriteElementString("TreeViewRootNode", view.RootAccountName);
                xmlWriter.WriteElementString("ShowTreeView", view.ShowTree.ToString());
                result = GetApplicationLinkTypeValue(view.ApplicationLinkType);
                xmlWriter.WriteElementString("ApplicationLinkType", result);
                result = GetViewTypeValue(view.ViewType);
                xmlWriter.WriteElementString("ViewType", result);
                
                if(!string.IsNullOrEmpty(view.UserInfoListUrl))
                    xmlWriter.WriteElementString("UserInfoListUrl", view.UserInfoListUrl.ToString());
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Gets the people chart width unit value.
        /// </summary>
        /// <param name="widthUnits">The width units.</param>
        /// <returns></returns>
        private static string GetPeopleChartWidthUnitValue(WidthUnits widthUnits)
        {
            // Maps width units to their names; any unlisted value is written as Pixels.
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
            }

            return "Pixels";
        }

        /// <summary>
        /// Gets the image alignment value.
        /// </summary>
        /// <param name="pictureAllignment">The picture allignment.</param>
        /// <returns></returns>
        private static string GetImageAlignmentValue(Alignment pictureAllignment)
        {
            // Only Left and Right are named; any other alignment falls back to Left.
            switch (pictureAllignment)
            {
                case Alignment.Left:
                    return "Left";
                case Alignment.Right:
                    return "Right";
            }
            return "Left";
        }

        /// <summary>
        /// Gets the chart type value.
        /// </summary>
        /// <param name="orgChartType">Type of the org chart.</param>
        /// <returns></returns>
        private static string GetChartTypeValue(ChartType orgChartType)
        {
            // Unlisted chart types fall back to Organization.
            switch (orgChartType)
            {
                case ChartType.Department:
                    return "Department";
                case ChartType.Organization:
                    return "Organization";
                case ChartType.Person:
                    return "Person";
            }
            return "Organization";
        }

        /// <summary>
        /// Gets the application link type value.
        /// </summary>
        /// <param name="applicationLinkType">Type of the application link.</param>
        /// <returns></returns>
        private static string GetApplicationLinkTypeValue(ApplicationLinkType applicationLinkType)
        {
            // Unlisted link types fall back to DataSource.
            switch (applicationLinkType)
            {
                case ApplicationLinkType.Custom:
                    return "Custom";
                case ApplicationLinkType.DataSource:
                    return "DataSource";
            }
            return "DataSource";
        }

        /// <summary>
        /// Gets the audience value.
        /// </summary>
        /// <param name="audienceType">Type of the audience.</param>
        /// <returns></returns>
        private static string GetAudienceValue(Audience audienceType)
        {
            // Every audience other than Private is written as Public.
            if (audienceType == Audience.Private)
            {
                return "Private";
            }
            return "Public";
        }

        /// <summary>
        /// Gets the chart data source value.
        /// </summary>
        /// <param name="userDataSource">The user data source.</param>
        /// <returns></returns>
        private static string GetChartDataSourceValue(UserDataSource userDataSource)
        {
            // Anything other than UserProfile is written as SharePointList.
            if (userDataSource == UserDataSource.UserProfile)
            {
                return "UserProfile";
            }
            return "SharePointList";
        }

        /// <summary>
        /// Gets the view type value.
        /// </summary>
        /// <param name="viewType">Type of the view.</param>
        /// <returns></returns>
        private static string GetViewTypeValue(ViewType viewType)
        {
            // Unlisted view types fall back to Normal through the default branch.
            switch (viewType)
            {
                case ViewType.Normal:
                    return "Normal";
                case ViewType.Department:
                    return "Department";
                case ViewType.Person:
                    return "Person";
                default:
                    return "Normal";
            }
        }
    }
}
