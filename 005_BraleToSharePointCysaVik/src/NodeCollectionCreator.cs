namespace BraleTo.SharePoint.CysaVik
{
    using System.Collections;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Defines the public static NodeCollectionCreator type.
    /// </summary>
    /// <typeparam name="T">
    /// The type parameter is either of type <c>ProfileNodeCollection</c> or <c>TreeNodeCollection</c>.
    /// </typeparam>
    public static class NodeCollectionCreator<T> where T : ICollection
    {
        /// <summary>
        /// Creates the node collection.
        /// </summary>
        /// <returns><c>ProfileNodeCollection</c> or <c>TreeNodeCollection</c> collection.</returns>
        public static T CreateNodeCollection()
        {
            // Returns an empty collection of the requested kind; any other T yields null (default)
            // rather than an exception.
            if (typeof(T) == typeof(ProfileNodeCollection))
            {
                return (T)(ICollection)new ProfileNodeCollection();
            }
            else if (typeof(T) == typeof(TreeNodeCollection))
            {
                return (T)(ICollection)new TreeNodeCollection();
            }

            return (T)(ICollection)null;
        }
    }
}
