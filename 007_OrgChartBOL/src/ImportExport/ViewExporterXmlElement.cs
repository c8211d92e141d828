/*
 * Holds the names of the XML elements and attributes used when chart views are exported, gathered
 * in one static class so each name is spelled in one place. Every member is a public const string
 * whose value equals the member name, except AttributeProductName and AttributeVersion, whose
 * values drop the 'Attribute' part.
 */
namespace OrgChart_BOL.ImportExport
{
    #region Namespaces

    using System;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.WebPartPages.Communication;

    #endregion

    /// <summary>
    /// This static class contains the constants for Export XML Element Names for consistent referencing.
    /// </summary>
    public static class ViewExporterXmlElement
    {
        /// <summary>
        /// Because these are const, their values are copied into each assembly that uses them when
        /// that assembly is compiled. Changing one means rebuilding those assemblies, and XML
        /// written with the old name will no longer match the new one.
        /// </summary>
        public const string ViewCollection        =  "ViewCollection";
        /// <summary>
        /// Unlike the other members, these two values leave out the 'Attribute' part of the member
        /// name, so the XML carries plain 'ProductName' and 'Version'.
        /// </summary>
        public const string AttributeProductName  =  "ProductName";
        public const string AttributeVersion      =  "Version";
        public const string View                  =  "View";
        public const string Unknown               =  "Unknown";
        public const string Audience              =  "Audience";
        public const string ApplicationLinkType    = "ApplicationLinkType";
        public const string ChartDataSource       =  "ChartDataSource";
        public const string ChartType             =  "ChartType";
        public const string ChartTypeValue        =  "ChartTypeValue";
        public const string ImageAlignment        =  "ImageAlignment";
        public const string IsDefaultView         =  "IsDefaultView";
        public const string IsPeopleCardCWidthFixed =  "IsPeopleCardCWidthFixed";
        public const string PeopleCardImageWidth  =  "PeopleCardImageWidth";
        public const string PeopleCardWidth       =  "PeopleCardWidth";
        public const string PeopleCardWidthUnit    = "PeopleCardWidthUnit";
        public const string ShowDiagramView       =  "ShowDiagramView";
        public const string ShowMySiteImage       =  "ShowMySiteImage";
        public const string ShowMySiteLink        =  "ShowMySiteLink";
        public const string ShowOnlinePresence    =  "ShowOnlinePresence";
        public const string ShowTreeView          =  "ShowTreeView";
        public const string TargetGroup           =  "TargetGroup";
        public const string TreeDepth             =  "TreeDepth";
        public const string TreeViewRootNode      =  "TreeViewRootNode";
        public const string UserProfileItems       = "UserProfileItems";
        public const string ViewCreator           =  "ViewCreator";
        public const string ViewId                =  "ViewId";
        public const string ViewName              =  "ViewName";
        public const string ViewType              =  "ViewType";
    }
}
