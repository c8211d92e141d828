namespace BraleTo.SharePoint.CysaVik.Service
{
    using System.ServiceModel;

    /// <summary>
    /// This is the Service Contract.
    /// </summary>
    [ServiceContract]
    public interface I1OrgChartUsers
    {
        /// <summary>
        /// This service method will return the serialized JSON.
        /// </summary>
        /// <param name="viewId">A unique view identifier.</param>
        /// <param name="webPartId">The web part instance identifier.</param>
        /// <returns>The data as a serialized JSON string.</returns>
        [OperationContract]
        string GetInitialData(int viewId, string webPartId);
     
        /// <summary>
        /// This service method is used to expand an org chart node.
        /// </summary>
        /// <param name="viewId">The unique view identifier.</param>
        /// <param name="accountName">The account name of the manager to expand.</param>
        /// <param name="webPartId">The web part instance identifier.</param>
        /// <returns>The children of the node.</returns>
        [OperationContract]
        string GetChildData(int viewId, string accountName, string webPartId);

        /// <summary>
        /// This service method returns the whole chart of the view.
        /// </summary>
        [OperationContract]
        string GetAllData(int viewId, string webPartId);
    }
}
