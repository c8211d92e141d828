namespace BraleTo.SharePoint.CysaVik.Style
{
    using System.Collections.Generic;
    using System.Web.UI;

    /// <summary>
    /// This supplies the colour-code entries that an IStyleFinder uses through its DataMapper
    /// property.
    /// </summary>
    internal interface IStyleDataMapper
    {
        /// <summary>
        /// Each call returns a List, which the caller is free to enumerate or change.
        /// </summary>
        List<ColorCode> GetData();
    }
    
    /// <summary>
    /// The interface that is used for color coding.
    /// </summary>
    internal interface IStyleFinder
    {
        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        UserDataSource DataSource { get; set; }  

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Gets or sets the data mapper.
        /// </summary>
        /// <value>The data mapper.</value>
        IStyleDataMapper DataMapper { get; set; }

        /// <summary>
        /// Finds the style for the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>A dictionary of attributes to be applied to an orgchart node.</returns>
        Dictionary<HtmlTextWriterStyle, string> Find(ProfileNode node);

        /// <summary>
        /// Gets the field collection.
        /// </summary>
        /// <returns>The field collection.</returns>
        FieldCollection GetFieldCollection();
    }
}
