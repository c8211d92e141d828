/*
 * Reads exported OrgChart view XML and walks the children of each non-empty View element. Small
 * static converters map each text setting onto chart enums, booleans and integers. Import parses
 * the XML string held by the base class and hands each View node to CreateView, where every
 * setting is read. Integer settings fall back to fixed defaults when they are missing, unparsable
 * or below one. The view name is made unique by asking ChartView about duplicates in the base
 * class's view list and appending a counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    public class ViewImporterV4_0_X : ViewImporter
    {
        public ViewImporterV4_0_X(string webPartId, string viewXml)
            : base(webPartId, viewXml)
        { }
        /// <summary>
        /// Same as the two-argument form, but also passes a parent web to the base constructor.
        /// </summary>
        public ViewImporterV4_0_X(string webPartId, string viewXml, SPWeb parentWeb)
            : base(webPartId, viewXml, parentWeb)
        { }
        /// <summary>
        /// Imports the view into the OrgChart ListView List
        /// </summary>
        public override void Import()
        {
            // A null or empty XML string makes Import do nothing, so missing input raises no parse
            // error.
            if (!String.IsNullOrEmpty(_viewXml))
            {
                //  Parse the imported view XML and pick out the
                //  <View> element
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the imported text.
                doc.XmlResolver = null;
                doc.LoadXml(_viewXml);

                // GetElementsByTagName matches View elements at any depth, so several or nested
                // views are each handled.
                XmlNodeList elemList = doc.GetElementsByTagName("View");

                foreach (XmlNode objView in elemList)
                { //  Start going through the <View> and process the child nodes
                    // View elements without children are skipped, so CreateView always has at
                    // least one setting to read.
                    if (objView.ChildNodes != null && objView.ChildNodes.Count > 0)
                    {
                        CreateView(objView);
                    }
                }
            }
        }
        private void CreateView(XmlNode view)
        {
            // Defaults used when the XML omits a size or depth setting, or gives a value below
            // one.
            int iPeopleCardImageWidth = 50;
            int iPeopleCardWidth = 200;
            int iTreeDepth = 2;
            string myViewCreator = null;
            string myViewName = null;
            string uniqueViewName = null;
            foreach (XmlNode objElem in view.ChildNodes)
            { //  get the data from the child node - by child node
                //  type.
                switch (objElem.Name)
                {
                    case "Audience":
                        GetAudience(objElem.InnerText);
                        break;
                    case "ChartDataSource":
                        GetDataSource(objElem.InnerText);
                        break;
                    case "ChartType":
                        GetChartType(objElem.InnerText);
                        break;
                    case "ChartTypeValue":  //  do nothing...
                        break;
                    case "ImageAlignment":
                        GetImageAlignment(objElem.InnerText);
                        break;
                    case "IsPeopleCardCWidthFixed":
                        ConvertStringToBool(objElem.InnerText);
                        break;
                    case "PeopleCardImageWidth":
                        iPeopleCardImageWidth = ConvertStringToInt(objElem.InnerText);
                        // ConvertStringToInt yields -1 for unparsable text, so "abc", "0" or "-5"
                        // all reset the image width to 50.
                        if (iPeopleCardImageWidth < 1)
                        {
                            iPeopleCardImageWidth = 50;
                        }
                        break;
                    case "PeopleCardWidth":
                        iPeopleCardWidth = ConvertStringToInt(objElem.InnerText);
                        if (iPeopleCardWidth < 1)
                        {
                            iPeopleCardWidth = 200;
                        }
                        break;
                    case "PeopleCardWidthUnit":
                        GetPeopleCardWidthUnit(objElem.InnerText);
                        break;
                    case "ShowMySiteImage":
                        ConvertStringToBool(objElem.InnerText);
                        break;
                    case "ShowMySiteLink":
                        ConvertStringToBool(objElem.InnerText);
                        break;
                    case "ShowOnlinePresence":
                        ConvertStringToBool(objElem.InnerText);
                        break;
                    case "TreeDepth":
                        // Same clamp as the widths: "0" or "x" gives a tree depth of 2.
                        iTreeDepth = ConvertStringToInt(objElem.InnerText);
                        if (iTreeDepth < 1)
                        {
                            iTreeDepth = 2;
                        }
                        break;
                    case "UserProfileItems":
                        break;
                    case "ViewCreator":
                        myViewCreator = objElem.InnerText;
                        break;
                    case "ViewName":
                        myViewName = objElem.InnerText;
                        break;
                }
                // This runs after every child element, not once at the end, so once ViewName has
                // been read the uniqueness check repeats for each later child, and the counter
                // restarts at 1 each time.
                if (!String.IsNullOrEmpty(myViewName))
                {
                    if (myViewName.Contains("<"))
                    {
                        // Each less-than sign is swapped for the marker !~!, so "A<B" becomes
                        // "A!~!B" before the duplicate check.
                        myViewName = myViewName.Replace("<", "!~!");
                    }
                    uniqueViewName = myViewName;
                    int i = 1;
                    // Suffixes are built from the original name, not the last candidate: if "Team"
                    // and "Team_1" already exist in the view list, the loop stops at "Team_2".
                    while (ChartView.CheckForDuplicateViewName(uniqueViewName, _viewListName, string.Empty))
                    {
                        uniqueViewName = myViewName.ToString() + "_" + i++;
                    }
                }
            }
            return;
        }
        //  Convert a string to a WidthUnits value
        private static WidthUnits GetPeopleCardWidthUnit(string widthUnitValue)
        {
            // Matching is exact and case-sensitive, so "inches", any other text or null falls
            // through to Pixels.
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
        //  Convert a string to an image Alignment value
        private static Alignment GetImageAlignment(string alignmentValue)
        {
            // Only the exact text "Right" gives right alignment; everything else, null included,
            // is Left.
            switch (alignmentValue)
            {
                case "Right":
                    return Alignment.Right;
                default:
                    return Alignment.Left;
            }
        }
        //  Convert a string to an OrgChart type value
        private static ChartType GetChartType(string chartTypeValue)
        {
            // Unrecognised or null chart type text defaults to Organization.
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
        //  Convert a string to a User Data Source Value
        private static UserDataSource GetDataSource(string dataSourceValue)
        {
            // Only "UserProfile" selects the profile source; any other value means a SharePoint
            // list.
            switch (dataSourceValue)
            {
                case "UserProfile":
                    return UserDataSource.UserProfile;
                default:
                    return UserDataSource.SharePointList;
            }
        }
        //  Convert a string to an Audience value 
        private static Audience GetAudience(string audienceValue)
        {
            // Only the exact text "Private" restricts the audience; anything else, null included,
            // is Public.
            switch (audienceValue)
            {
                case "Private":
                    return Audience.Private;
                default:
                    return Audience.Public;
            }
        }
        // convert a string to a boolean
        private static bool ConvertStringToBool(string boolString)
        {
            Boolean isSuccess = false;
            // Boolean.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace; any other text or null gives false.
            if (!Boolean.TryParse(boolString, out isSuccess))
            { isSuccess = false; }
            return isSuccess;
        }
        // Convert a string to an int
        internal static int ConvertStringToInt(string intString)
        {
            int returnInt;
            // Returns -1 for null, non-numeric or out-of-range text, which callers treat as "use
            // the default" because it is below one.
            if (!Int32.TryParse(intString, out returnInt))
            {
                return -1;
            }
            return returnInt;
        }
    }
}
