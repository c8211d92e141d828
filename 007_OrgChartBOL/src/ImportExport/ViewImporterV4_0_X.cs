/*
 * Imports organisation chart views from an XML string into the view list named by the base class.
 * Import loads the XML and passes each View element with child nodes to CreateView. CreateView
 * reads each child element by name into local settings, which start at fixed defaults. It then
 * cleans the view name, adds a numeric suffix until the name is free for that creator, and passes
 * everything to View.CreateView. Small static helpers map element text to enum, bool and int
 * values, falling back to defaults on input they do not recognise.
 */
using System;
using System.Xml;
using Microsoft.SharePoint;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;
using System.Web;

namespace OrgChart_BOL.ImportExport
{
    public class ViewImporterV4_0_X : ViewImporter
    {
        public ViewImporterV4_0_X(string webPartId, string viewXml) : base(webPartId, viewXml)
        {
        }

        public ViewImporterV4_0_X(string webPartId, string viewXml, SPWeb parentWeb) : base(webPartId, viewXml, parentWeb)
        {
        }

        public override void Import()
        {
            // A null or empty XML string imports nothing and raises no error; malformed XML makes
            // LoadXml throw.
            if (!string.IsNullOrEmpty(_viewXml))
            {
                var viewXmlProvider = new XmlDocument();
                // With no resolver, any external DTDs or entities referenced by the imported XML
                // are not fetched while the document loads.
                viewXmlProvider.XmlResolver = null;

                viewXmlProvider.LoadXml(_viewXml);

                // GetElementsByTagName matches View elements at any depth, in document order, so
                // nested View elements are imported too.
                var viewXmlDocElementList = viewXmlProvider.GetElementsByTagName("View");

                foreach (XmlNode view in viewXmlDocElementList)
                {
                    // ChildNodes also counts text and comment nodes, so a View holding only text
                    // still reaches CreateView but is skipped there, because it supplies no
                    // ViewName.
                    if (view.ChildNodes != null && view.ChildNodes.Count > 0)
                    {
                        CreateView(view);
                    }
                }
            }
        }


        /// <summary>
        /// Creating a new view with the specificed parameters
        /// </summary>
        /// <param name="view"></param>
        private void CreateView(XmlNode view)
        {
            // Each setting starts at the value used when its element is absent or its text is
            // rejected by the checks below.
            var peopleCardFixedWidth = true;
            var showMySiteImage = true;
            var showMySiteLink = true;
            var isDefaultView = false;
            var showPresenceInfo = false;
            var imageWidth = 50;
            var peopleCardWidth = 200;
            var chartDepth = 2;
            string chartTypeValue = null;
            string userProfileItems = null;
            string viewCreator = null;
            string viewName = null;
            var audienceTypeValue = AudienceType.All;
            var dataSourceValue = UserDataSource.LocalDirectory;
            var chartType = OrgChartType.Organization;
            var pictureAllignment = PictureAllignment.Left;
            var peopleCardWidthUnit = WidthUnits.Pixels;

            // Element names are matched exactly and case-sensitively. Unknown names are ignored,
            // and if an element appears twice, the later one wins.
            foreach (XmlNode viewKeyPair in view.ChildNodes)
            {
                switch (viewKeyPair.Name)
                {
                    case "Audience":
                        audienceTypeValue = GetAudience(viewKeyPair.InnerText);
                        break;

                    case "ChartDataSource":
                        dataSourceValue = GetDataSource(viewKeyPair.InnerText);
                        break;

                    case "ChartType":
                        chartType = GetChartType(viewKeyPair.InnerText);
                        break;

                    case "ChartTypeValue":
                        chartTypeValue = viewKeyPair.InnerText;
                        break;

                    case "ImageAlignment":
                        pictureAllignment = GetImageAlignment(viewKeyPair.InnerText);
                        break;

                    case "IsDefaultView":
                        isDefaultView = false;
                        break;

                    case "IsPeopleCardCWidthFixed":
                        peopleCardFixedWidth = ConvertStringToBool(viewKeyPair.InnerText);
                        break;

                    case "PeopleCardImageWidth":
                        // ConvertStringToInt returns -1 for text that is not an integer, so bad
                        // text and values of zero or below both fall back to 50.
                        imageWidth = ConvertStringToInt(viewKeyPair.InnerText);
                        if (imageWidth <= 0)
                        {
                            imageWidth = 50;
                        }
                        break;

                    case "PeopleCardWidth":
                        // Same rule as the image width: for example, text "abc" gives -1, which
                        // resets the width to 200.
                        peopleCardWidth = ConvertStringToInt(viewKeyPair.InnerText);
                        if (peopleCardWidth <= 0)
                        {
                            peopleCardWidth = 200;
                        }
                        break;

                    case "PeopleCardWidthUnit":
                        peopleCardWidthUnit = GetPeopleCardWidthUnit(viewKeyPair.InnerText);
                        break;

                    case "ShowMySiteImage":
                        showMySiteImage = ConvertStringToBool(viewKeyPair.InnerText);
                        break;

                    case "ShowMySiteLink":
                        showMySiteLink = ConvertStringToBool(viewKeyPair.InnerText);
                        break;

                    case "ShowOnlinePresence":
                        showPresenceInfo = ConvertStringToBool(viewKeyPair.InnerText);
                        break;

                    case "TreeDepth":
                        // A depth of "0", "-3" or "deep" all give a depth of 2.
                        chartDepth = ConvertStringToInt(viewKeyPair.InnerText);
                        if (chartDepth <= 0)
                        {
                            chartDepth = 2;
                        }
                        break;

                    case "UserProfileItems":
                        userProfileItems = viewKeyPair.InnerText;
                        break;

                    case "ViewCreator":
                        viewCreator = viewKeyPair.InnerText;
                        break;

                    case "ViewName":
                        viewName = viewKeyPair.InnerText;
                        break;
                }
            }

            // A view without a ViewName element, or with an empty one, is silently not created.
            if (!string.IsNullOrEmpty(viewName))
            {
                if (viewName.Contains(RemoteMethodConstants.InvaildChar))
                {
                    // Every occurrence of the invalid character is replaced, not just the first.
                    viewName = viewName.Replace(RemoteMethodConstants.InvaildChar, RemoteMethodConstants.ReplacingChar);
                }

                var newViewName = viewName;
                var count = 1;
                // Names are checked per creator within _viewListName. For example, if "Sales" and
                // "Sales_1" already exist, the loop tries "Sales", then "Sales_1", then settles on
                // "Sales_2". The suffix always builds on the cleaned base name, so suffixes do not
                // stack.
                while (View.CheckForDuplicateViewName(newViewName, viewCreator, _viewListName))
                {
                    newViewName = viewName + "_" + (count++);
                }

                // The width unit is passed as the enum member's name, such as "Pixels".
                View.CreateView(string.Empty, newViewName, isDefaultView, chartType, chartTypeValue, chartDepth, showPresenceInfo, showMySiteImage, audienceTypeValue, pictureAllignment,
                                userProfileItems, viewCreator, _viewListName, peopleCardFixedWidth, peopleCardWidth, peopleCardWidthUnit.ToString(), imageWidth, dataSourceValue, showMySiteLink);
            }
        }

        /// <summary>
        /// Fetching the people card widthUnit
        /// </summary>
        /// <param name="widthUnitValue"></param>
        /// <returns>
        /// width unit
        /// </returns>
        private static WidthUnits GetPeopleCardWidthUnit(string widthUnitValue)
        {
            // Matching is exact and case-sensitive. Null, an empty string or any other text,
            // including "pixels" in lower case, gives Pixels.
            switch (widthUnitValue)
            {
                case "Centimeters":
                    return WidthUnits.Centimeters;

                case "Inches":
                    return WidthUnits.Inches;

                case "Millimeters":
                    return WidthUnits.Millimeters;

                case "Points":
                    return WidthUnits.Points;

                case "Picas":
                    return WidthUnits.Picas;

                default:
                    return WidthUnits.Pixels;
            }
        }

        /// <summary>
        /// Function to Parse String to PictureAllignment
        /// </summary>
        /// <param name="alignmentValue"></param>
        /// <returns>
        /// Picture Allignment
        /// </returns>
        private static PictureAllignment GetImageAlignment(string alignmentValue)
        {
            // Only the exact text "Right" gives Right. Everything else, including null, gives
            // Left.
            switch (alignmentValue)
            {
                case "Right":
                    return PictureAllignment.Right;

                default:
                    return PictureAllignment.Left;
            }
        }

        /// <summary>
        /// Function to Parse string to OrgChart Type
        /// </summary>
        /// <param name="chartTypeValue"></param>
        /// <returns>
        /// Chart Type
        /// </returns>
        private static OrgChartType GetChartType(string chartTypeValue)
        {
            // Text other than "Department" or "Person", including null, gives the Organization
            // chart.
            switch (chartTypeValue)
            {
                case "Department":
                    return OrgChartType.Department;

                case "Person":
                    return OrgChartType.Person;

                default:
                    return OrgChartType.Organization;
            }
        }

        /// <summary>
        /// Function to parse the string to Audience Type
        /// </summary>
        /// <param name="audienceValue"></param>
        /// <returns>
        /// AudienceType
        /// </returns>
        private static AudienceType GetAudience(string audienceValue)
        {
            // The stored value "Private" maps to MeOnly. Any other text means the view is shown to
            // all users.
            switch (audienceValue)
            {
                case "Private":
                    return AudienceType.MeOnly;

                default:
                    return AudienceType.All;
            }
        }

        /// <summary>
        /// Function to convert the specified string to Chart Data Source type enum value.
        /// </summary>
        /// <param name="dataSourceValue"></param>
        /// <returns>
        /// UserDataSource
        /// </returns>
        private static UserDataSource GetDataSource(string dataSourceValue)
        {
            // Only "UserProfile" selects the user profile source. Any other text falls back to the
            // local directory.
            switch (dataSourceValue)
            {
                case "UserProfile":

                    return UserDataSource.UserProfile;

                default:
                    return UserDataSource.LocalDirectory;
            }
        }

        /// <summary>
        /// function to convert the passed in string to boolean
        /// </summary>
        /// <param name="boolString"></param>
        /// <returns>
        /// Boolean
        /// </returns>
        private static bool ConvertStringToBool(string boolString)
        {
            var result = false;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding white
            // space. Anything else, including null, gives false.
            if (!bool.TryParse(boolString, out result))
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// This function converts a string to Integer
        /// </summary>
        /// <param name="intString"></param>
        /// <returns>Int</returns>
        internal static int ConvertStringToInt(string intString)
        {
            // Returns -1 for null, non-numeric or out-of-range text. Callers treat this, like any
            // value of zero or below, as a signal to use their own default.
            var result = -1;
            if (!int.TryParse(intString, out result))
            {
                return -1;
            }
            return result;
        }
    }
}
