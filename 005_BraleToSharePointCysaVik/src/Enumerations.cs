namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Type of data source for the diagram. 
    /// </summary>
    public enum UserDataSource
    {
        /// <summary>
        /// Table within SharePoint customized to hold hierarchical data.
        /// </summary>
        SharePointList = 1,

        /// <summary>
        /// Content within the SharePoint User Profile Store.
        /// </summary>
        UserProfile = 0
    }

    /// <summary>
    /// Defines view type.
    /// </summary>
    public enum ViewType
    {
        /// <summary>
        /// Normal view (shows diagram and treeview).
        /// </summary>
        Normal,

        /// <summary>
        /// Person centric view.
        /// </summary>
        Person,

        /// <summary>
        /// Department centric view.
        /// </summary>
        Department
    }
   
    /// <summary>
    /// Widths for the PeopleCard component.
    /// </summary>
    public enum WidthUnits
    {
        /// <summary>
        /// The width was not specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// The width is in pixels.
        /// </summary>
        Pixels = 1,
        
        /// <summary>
        /// The width is in centimeters.
        /// </summary>
        Centimeters = 2,
        
        /// <summary>
        /// The width is in inches.
        /// </summary>
        Inches = 3,
        
        /// <summary>
        /// The width is in millimeters.
        /// </summary>
        Millimeters = 4,
        
        /// <summary>
        /// The width is in points. 72 point = 1 inch.
        /// </summary>
        Points = 5,

        /// <summary>
        /// The width is in picas.  6 picas = 1 inch.
        /// </summary>
        Picas = 6
    }

    /// <summary>
    /// Controls the PeopleCard component.
    /// </summary>
    public enum PeopleCardComponent
    {
        /// <summary>
        /// The component is not rendered.
        /// </summary>
        None = 0,

        /// <summary>
        /// Only the Name string is rendered.
        /// </summary>
        Name,

        /// <summary>
        /// A picture and the SharePoint PeopleCard component is rendered.  When the person is hovered over, the PeopleCard component is rendered.
        /// </summary>
        PeopleCard,
    }

    /// <summary>
    /// Specifies where the link from the PeopleCard component is taken from.
    /// </summary>
    public enum ApplicationLinkType
    {
        /// <summary>
        /// The link is taken from the data source.
        /// </summary>
        DataSource,

        /// <summary>
        /// The link is provided by a custom provider.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Specifies the audience, whether users or administrators can edit or see a setting in the administrative dialogs.
    /// </summary>
    public enum Audience
    {
        /// <summary>
        /// No value was set.
        /// </summary>
        None,

        /// <summary>
        /// Only person who created the setting can edit and view a view.
        /// </summary>
        Private,

        /// <summary>
        /// Only administrators can edit and control settings.
        /// </summary>
        Public,
    }

    /// <summary>
    /// Specifies the unit of time when setting a caching item expiration.
    /// </summary>
    public enum CacheTimeUnit
    {
        /// <summary>
        /// No time interval specified.
        /// </summary>
        None,

        /// <summary>
        /// The cache expires after every hour.  
        /// </summary>
        Hourly,

        /// <summary>
        /// The cache expires after every day.  
        /// </summary>
        Daily,

        /// <summary>
        /// The cache expires after every week.
        /// </summary>
        Weekly,

        /// <summary>
        /// The cache expires after every month.
        /// </summary>
        Monthly,
    }

    /// <summary>
    /// Controls the direct views for the OrgChart.
    /// </summary>
    public enum DirectView
    {
        /// <summary>
        /// No direct view is specified.
        /// </summary>
        None,

        /// <summary>
        /// The type of direct view is person.
        /// </summary>
        Person,

        /// <summary>
        /// The type of direct view is department.
        /// </summary>
        Department
    }

    /// <summary>
    /// The identifier for a view operation.
    /// </summary>
    public enum CallbackOperation
    {
        /// <summary>
        /// Create User OrgChart.
        /// </summary>
        CreateDiagram, 

        /// <summary>
        /// Expand a node on the OrgChart.
        /// </summary>
        ExpandNodeFromServer
    }

    /// <summary>
    /// Controls how the OrgChart diagram displayed.
    /// </summary>
    public enum ChartDisplayMode
    {
        /// <summary>
        /// Render the OrgChart using HTML.
        /// </summary>
        HTML,

        /// <summary>
        /// Render the OrgChart using a Silverlight clinet page component.
        /// </summary>
        Silverlight
    }

    /// <summary>
    /// Controls how the OrgChart is rendered.
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// Type not specified. 
        /// </summary>
        None,

        /// <summary>
        /// Create a Department chart.
        /// </summary>
        Department,

        /// <summary>
        /// Create an Organization chart.
        /// </summary>
        Organization,

        /// <summary>
        /// Create an Person chart.
        /// </summary>
        Person
    }
    
    /// <summary>
    /// Specifies the alignment of the image when viewing the OrgChart using a PeopleCard component.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// No alignment was specified.
        /// </summary>
        None, 

        /// <summary>
        /// The image is aligned to the left. 
        /// </summary>
        Left, 

        /// <summary>
        /// The image is aligned to the right.
        /// </summary>
        Right
    }
    
    /// <summary>
    /// This enum is used to cancel setting properties within the IPropertyUpdater interface.
    /// </summary>
    public enum ePropertyUpdateStatus
    {
        /// <summary>
        /// Property has not yet been changed.
        /// </summary>
        PropertyNotChanged,

        /// <summary>
        /// Property was changed.
        /// </summary>
        PropertyChanged,

        /// <summary>
        /// Property was cancelled.
        /// </summary>
        PropertyCancelled,

        /// <summary>
        /// An error has ocurred when setting a property.
        /// </summary>
        ErrorOccurred
    }
}
