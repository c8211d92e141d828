/*
 * Reads chart view definitions from an XML string and recreates each one through ChartView in the
 * list named by the inherited _viewListName field. Import parses the XML, finds every View element
 * and hands each one that has child nodes to CreateView. CreateView starts from fixed defaults and
 * overwrites them from the child elements it recognises. It then normalises the view name, picks a
 * name not already taken and makes one ChartView.CreateView call. The static helpers map text to
 * enum values and fall back to a default for any text they do not match.
 */
using System;
using System.Linq;
using System.Xml;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint.Administration;

namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    /// <summary>
    /// Works from the inherited _viewXml and _viewListName fields.
    /// </summary>
    public class ViewImporterV4_1_0_3 : ViewImporter 
    {
        public ViewImporterV4_1_0_3(string viewListName, string viewXml) : base(viewListName,viewXml){}
        /// <summary>
        /// parentWeb is handed to the base class only, and the code in this class never reads it.
        /// </summary>
        public ViewImporterV4_1_0_3(string viewListName, string viewXml, Microsoft.SharePoint.SPWeb parentWeb) : base(viewListName, viewXml, parentWeb) { }
        public override void Import()
        {
            // Null or empty XML makes Import do nothing, with no error.
            if (!string.IsNullOrEmpty(_viewXml))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the XML
                // refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(_viewXml);

                // GetElementsByTagName matches View elements at any depth, case-sensitively and in
                // document order, so views are created in the order they appear.
                XmlNodeList viewNodes = xmlDoc.GetElementsByTagName("View");
                foreach (XmlNode viewNode in viewNodes)
                {
                    // An empty element such as <View/> is skipped. Whitespace or text inside a
                    // View still counts as a child node, but such a view creates nothing without a
                    // ViewName element.
                    if (viewNode.ChildNodes != null && viewNode.ChildNodes.Count > 0)
                    {
                        CreateView(viewNode); 
                    }
                
                }
                               
                
            }

        }

        private void CreateView(XmlNode view)
        {
            // These defaults reach ChartView.CreateView unchanged when the matching element is
            // missing.
            bool isPeopleCardWidthFixed = true;
            
            bool showMySiteImage = true;
            bool showMySiteLink = true;
            bool isDefaultView = false;
            bool showOnlinePresence = false;
            bool showTreeView = true;
            int peopleCardImageWidth = 50;
            int peopleCardWidth = 200;
            int treeDepth = 2;
            
            string chartTypeValue = null;
            string userProfileItems = null;
            string viewCreator = null;
            string viewName = null;
            string treeViewRootNode = null;

            Audience viewAudience = Audience.Public;
            UserDataSource dataSource = UserDataSource.SharePointList;
            ChartType chartType = ChartType.Organization;
            Alignment imageAlignment = Alignment.Left;
            WidthUnits peopleCardWidthUnit = WidthUnits.Pixels;
            ApplicationLinkType applicationLinkType = ApplicationLinkType.DataSource;
            ViewType viewType = ViewType.Normal;
            string userInfoListUrl = null;

            // Element names must match exactly and unknown names are ignored. If an element
            // repeats, the last one wins.
            foreach (XmlNode viewNodes in view.ChildNodes)
            {
                switch (viewNodes.Name)
                {
                    case "Audience":
                        viewAudience = GetAudience(viewNodes.InnerText);
                        break;
                    case "ChartDataSource":
                        dataSource = GetDataSource(viewNodes.InnerText);
                        break;
                    case "ChartType":
                        chartType = GetChartType(viewNodes.InnerText);
                        break;
                    case "ChartTypeValue":
                        chartTypeValue = viewNodes.InnerText;
                        break;
                    case "ImageAlignment":
                        imageAlignment = GetImageAlignment(viewNodes.InnerText);
                        break;
                    case "IsDefaultView":
                        isDefaultView = false;
                        break;
                    case "IsPeopleCardCWidthFixed":
                        isPeopleCardWidthFixed = Utilities.ConvertStringToBool(viewNodes.InnerText);
                        break;
                    case "PeopleCardImageWidth":
                        peopleCardImageWidth = Utilities.ConvertStringToInt(viewNodes.InnerText);
                        // A parsed value of zero or less falls back to the default, so "0" or
                        // "-10" gives 50. PeopleCardWidth and TreeDepth below follow the same
                        // pattern with 200 and 2.
                        if (peopleCardImageWidth <= 0)
                        {
                            peopleCardImageWidth = 50;
                        }
                        break;
                    case "PeopleCardWidth":
                        peopleCardWidth = Utilities.ConvertStringToInt(viewNodes.InnerText);
                        if (peopleCardWidth <= 0)
                        {
                            peopleCardWidth = 200;
                        }
                        break;
                    case "PeopleCardWidthUnit":
                        peopleCardWidthUnit = GetPeopleCardWidthUnit(viewNodes.InnerText);
                        break;
                    case "ShowMySiteImage":
                        showMySiteImage = Utilities.ConvertStringToBool(viewNodes.InnerText);
                        break;
                    case "ShowMySiteLink":
                        showMySiteLink = Utilities.ConvertStringToBool(viewNodes.InnerText);
                        break;
                    case "ShowOnlinePresence":
                        showOnlinePresence = Utilities.ConvertStringToBool(viewNodes.InnerText);
                        break;
                    case "TreeDepth":
                        treeDepth = Utilities.ConvertStringToInt(viewNodes.InnerText);
                        if (treeDepth <= 0)
                        {
                            treeDepth = 2;
                        }
                        break;

                    case "UserProfileItems":
                        // Items are stored joined by "~". A Separator attribute names the
                        // separator used in the XML, so Separator="|" turns "Name|Title" into
                        // "Name~Title".
                        string separator1 = "~";
                        string escapeToSeparator1 = "!@#EscapeQM#@!";
                        if (viewNodes.Attributes["Separator"] != null)
                        {
                            separator1 = viewNodes.Attributes["Separator"].Value;
                        }
                        if (viewNodes.Attributes["EscapeToSeparator"] != null)
                        {
                            escapeToSeparator1 = viewNodes.Attributes["EscapeToSeparator"].Value;
                        }

                        if (separator1 != "~")
                        {
                            userProfileItems = viewNodes.InnerText.Replace(separator1, "~");
                        }
                        else
                        {
                            userProfileItems = viewNodes.InnerText;
                        }

                        // The EscapeToSeparator text is likewise rewritten to the fixed marker
                        // string. Either way, the stored value uses "~" and that marker no matter
                        // which tokens the XML used.
                        if (escapeToSeparator1 != "!@#EscapeQM#@!")
                        {
                            userProfileItems = userProfileItems.Replace(escapeToSeparator1, "!@#EscapeQM#@!");
                        }
                        break;
                    case "ViewCreator":
                        viewCreator = viewNodes.InnerText;
                        break;
                    case "ViewName":
                        viewName = viewNodes.InnerText;
                        break;
                    case "UserInfoListUrl":
                        // Empty text leaves userInfoListUrl null. Here continue only moves on to
                        // the next child node.
                        if (string.IsNullOrEmpty(viewNodes.InnerText)) { continue; }
                        userInfoListUrl = viewNodes.InnerText;
                        break;
                    case "TreeViewRootNode":
                        treeViewRootNode = viewNodes.InnerText;
                        break;
                    case "ShowTreeView":
                        showTreeView = Utilities.ConvertStringToBool(viewNodes.InnerText);
                        break;
                    case "ApplicationLinkType":
                        try
                        {

                            // Enum.Parse is case-sensitive here and also accepts numeric text.
                            // Text it rejects, including empty text, gives Custom, while a missing
                            // element keeps the DataSource default.
                            applicationLinkType = (ApplicationLinkType)Enum.Parse(typeof(ApplicationLinkType), viewNodes.InnerText);
                        }
                        catch (Exception)
                        {
                            applicationLinkType = ApplicationLinkType.Custom;

                        }
                        break;
                    case "ViewType":
                        try
                        {
                            // Rejected text falls back to Normal, which is also the default when
                            // the element is missing.
                            viewType = (ViewType)Enum.Parse(typeof(ViewType), viewNodes.InnerText);

                        }
                        catch (Exception)
                        {
                            viewType =  ViewType.Normal;
                        }
                        break;

                }
            }
            // A view without a non-empty ViewName element is skipped entirely.
            if (!string.IsNullOrEmpty(viewName))
            { 
                if (viewName.Contains("<"))
                {
                    // Each "<" becomes "!~!", so "A<B" is stored as "A!~!B". The duplicate check
                    // below uses this replaced name.
                    viewName = viewName.Replace("<", "!~!");
                }

                string newViewName = viewName;
                int i = 1;
                // Suffixes are always added to the base name and never chained. For example, if
                // "Sales" and "Sales_1" both exist, the first check gives "Sales_1" with i at 2,
                // the second gives "Sales_2" with i at 3, and "Sales_2" is then created.
                while (ChartView.CheckForDuplicateViewName(newViewName, _viewListName, string.Empty))
                {
                    newViewName = viewName + "_" + i++;
                }
                // The width unit is passed as its enum name, for example "Pixels". The first
                // argument is always an empty string, matching the one used in the duplicate
                // check.
                ChartView.CreateView(string.Empty, newViewName, isDefaultView, chartType, chartTypeValue, treeViewRootNode, treeDepth, showOnlinePresence, showTreeView, showMySiteImage, viewAudience, imageAlignment, userProfileItems, viewCreator, _viewListName, isPeopleCardWidthFixed, peopleCardWidth, peopleCardWidthUnit.ToString(), peopleCardImageWidth, dataSource,  userInfoListUrl, showMySiteLink, applicationLinkType, viewType);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "inches", null or any other text gives Pixels.
        /// </summary>
        private static WidthUnits GetPeopleCardWidthUnit(string widthUnitValue)
        {
            switch (widthUnitValue)
            {
                case "Centimeters":
                    return WidthUnits.Centimeters;
                case "Inches":
                    return WidthUnits.Inches;
                case "Millimeters":
                    return WidthUnits.Millimeters;
                case "Picas":
                    return WidthUnits.Picas;
                case "Points":
                    return WidthUnits.Points;
                default:
                    return WidthUnits.Pixels;
            }
        }

        /// <summary>
        /// Only exact "Right" gives Right. Any other value, including null, gives Left.
        /// </summary>
        private static Alignment GetImageAlignment(string alignmentValue)
        {
            switch (alignmentValue)
            {
                case "Right":
                    return Alignment.Right;
                default:
                    return Alignment.Left;
            }
        }

        /// <summary>
        /// "Department" and "Person" are matched exactly. Everything else, including a missing or
        /// misspelled value, becomes Organization.
        /// </summary>
        private static ChartType GetChartType(string chartTypeValue)
        {
            switch (chartTypeValue)
            {
                case "Department":
                    return ChartType.Department;
                case "Person":
                    return ChartType.Person;
                default:
                    return ChartType.Organization;
            }
        }

        /// <summary>
        /// Only exact "UserProfile" selects profile data. Any other text falls back to the
        /// SharePoint list source.
        /// </summary>
        private static UserDataSource GetDataSource(string dataSourceValue)
        {
            
            switch (dataSourceValue)
            {
                case "UserProfile":
                    return UserDataSource.UserProfile;
                default:
                    return UserDataSource.SharePointList;
            }
        }

        /// <summary>
        /// Only exact "Private" makes the view private. Every other value leaves it public.
        /// </summary>
        private static Audience GetAudience(string audienceValue)
        {
            switch (audienceValue)
            {
                case "Private":
                    return Audience.Private;
                default:
                    return Audience.Public;
            }
        }
    }
}
