/*
 * Defines string constants grouped into the allowed values for data sources, width units, picture
 * alignment, view audience, chart type, application link type and view type; because they are
 * const, each value is compiled into any code that reads it.
 */
namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    public class XmlElementPredefinedValue
    {
        #region Constants

        //user data source.
        public const string DataSource_UserProfile = "UserProfile";
        public const string DataSource_SharePointList = "SharePointList";

        //width units
        public const string WidthUnits_Centimeters = "Centimeters";
        /// <summary>
        /// The six width unit names are plain text labels, and no conversion factor between the
        /// units is defined here.
        /// </summary>
        public const string WidthUnits_Inches = "Inches";
        public const string WidthUnits_Millimeters = "Millimeters";
        public const string WidthUnits_Points = "Points";
        public const string WidthUnits_Picas = "Picas";
        public const string WidthUnits_Pixels = "Pixels";

        //picture alignement
        public const string PictureAlignment_Left = "Left";
        public const string PictureAlignment_Right = "Right";


        //View Audience
        public const string Audience_Private = "Private";
        public const string Audience_Public = "Public";


        //Chart type
        public const string ChartType_Organization = "Organization";
        /// <summary>
        /// Person and Department here are the same strings as ViewType_Person and
        /// ViewType_Department, so a matched string alone does not show which group it came from.
        /// </summary>
        public const string ChartType_Person = "Person";
        public const string ChartType_Department = "Department";

    

        //Application Link Type
        public const string ApplicationLinkType_Custom = "Custom";
        public const string ApplicationLinkType_DataSource = "DataSource";


        //View Type
        public const string ViewType_Normal = "Normal";
        public const string ViewType_Department = "Department";
        public const string ViewType_Person = "Person";


        #endregion
    }
}
