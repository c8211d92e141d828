/*
 * Holds string constants in groups named by prefix: two data sources, six width units, two picture
 * alignments, two audiences and three chart types.
 */
namespace OrgChart_BOL.ImportExport
{
    public class XmlElementPredefinedValue
    {
        public const string DataSource_UserProfile = "UserProfile";
        public const string DataSource_SharePointList = "SharePointList";

        /// <summary>
        /// Each width-unit value is a plain English unit name, and no conversion between the units
        /// is defined here.
        /// </summary>
        public const string WidthUnits_Centimeters = "Centimeters";
        public const string WidthUnits_Inches = "Inches";
        public const string WidthUnits_Millimeters = "Millimeters";
        public const string WidthUnits_Points = "Points";
        public const string WidthUnits_Picas = "Picas";
        public const string WidthUnits_Pixels = "Pixels";

        public const string PictureAlignment_Left = "Left";
        public const string PictureAlignment_Right = "Right";

        public const string Audience_Private = "Private";
        public const string Audience_Public = "Public";

        public const string ChartType_Organization = "Organization";
        public const string ChartType_Person = "Person";
        public const string ChartType_Department = "Department";
    }
}
