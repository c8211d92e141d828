using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using OrgChart_DAL.Enumeration;

namespace OrgChart_BOL.ImportExport
{
    /// <summary>
    /// Base class for ViewExporters
    /// </summary>
    public abstract class ViewExporter
    {
        #region Protected Members
        protected string _webPartId;
        protected string _viewListName;
        protected AudienceType _audienceType;
        protected SPWeb _parentWeb;
        #endregion

        #region Abstract method
        public abstract string Export();
        #endregion

        #region Public Properties
        /// <summary>
        /// This is the property which will set the webpart Id
        /// </summary>
        public string WebPartId
        {
            get
            {
                return this._webPartId;
            }
            set
            {
                this._webPartId = value;
                // Keeps ViewListName in step with the id, so the list name is always derived from
                // the current web part id rather than set on its own.
                this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);
            }
        }

        /// <summary>
        /// This is the property which will return the list name depending upon the webpart Id specified
        /// </summary>
        public string ViewListName
        {
            get
            {
                return this._viewListName;
            }
        }

        /// <summary>
        /// This is the property which will specify the web in which the configuration list exists
        /// </summary>
        public SPWeb ParentWeb
        {
            get
            {
                return this._parentWeb;
            }
            set
            {
                this._parentWeb = value;
            }
        }
        /// <summary>
        /// This is the property which will specify the AudienceType
        /// </summary>
        public AudienceType AudienceType
        {
            get
            {
                return this._audienceType;
            }
            set
            {
                this._audienceType = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="webPartId">webPartId specified to access the confugration list</param>
        public ViewExporter(string webPartId)
        {
            this._webPartId = webPartId;
            this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);

            // Outside a SharePoint request there is no current context, so ParentWeb stays null
            // until the caller sets it.
            if (SPContext.Current != null)
            {
                this._parentWeb = SPContext.Current.Web;
            }
            // Starts with no audience filter, which makes Export return views for every audience
            // unless AudienceType is set.
            _audienceType = AudienceType.INVALID_AUDIENCE_TYPE;
        }
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="webPartId">webPartId specified to access the confugration list</param>
        /// <param name="parentWeb">spweb object for the chart</param>
        public ViewExporter(string webPartId, SPWeb parentWeb)
        {
            this._webPartId = webPartId;
            this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);
            this._parentWeb = parentWeb;
            _audienceType = AudienceType.INVALID_AUDIENCE_TYPE;
        }
        #endregion

        #region Private Methods
        private void FillElementNames()
        {
        }
        #endregion
    }
}
