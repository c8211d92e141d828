namespace BraleTo.SharePoint.CysaVik
{
    using System.Collections.Generic;

    /// <summary>
    /// Any class implementing this interface is used to control the link from the 
    /// PeopleCard component to an external source.
    /// </summary>
    public interface IApplicationLinkProvider
    {
        /// <summary>
        /// Gets or sets the base link.
        /// </summary>
        /// <value>The base link.</value>
        string BaseLink { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        string[] Parameters { get; set; }

        /// <summary>
        /// Gets the composed link.
        /// </summary>
        /// <returns>The composed link.</returns>
        string GetLink();
    }

    /// <summary>
    /// Any class implementing this interface is used to determine if a node
    /// is qualified and whether the information in the node should be restricted.
    /// </summary>
    public interface IQualifier
    {
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        UserDataSource DataSource { get; set; }

        /// <summary>
        /// Determines whether the node is qualified.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        /// true if the node is qualified; otherwise, false.
        /// </returns>
        bool IsNodeQualified(ProfileNode node);

        /// <summary>
        /// Determines whether [is field restricted] [the specified group name].
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="field">The field.</param>
        /// <returns>
        ///   <c>true</c> if [is field restricted] [the specified group name]; otherwise, <c>false</c>.
        /// </returns>
        bool IsFieldRestricted(string groupName, Field field);
    }

    /// <summary>
    /// Any class implementing this interface is used to determine the top
    /// level node in an org chart.  For example, the CEO of a company is 
    /// generally viewed as the root, top node of the org chart.
    /// </summary>
    public interface IRootNodeFinder
    {
        /// <summary>
        /// Initiates the find process.
        /// </summary>
        /// <returns>Account names of matching employees in the organization.</returns>
        IEnumerable<string> Find();
    }
}
