using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using OrgChart_DAL.Constants;
using OrgChart_DAL.Enumeration;

namespace OrgChart_BOL.ImportExport
{
    /// <summary>
    /// Base class for the ViewImporters
    /// </summary>
    public abstract class ViewImporter
    {
        #region Protected Members
        /// <summary>
        /// Holds the XML that Import reads; it can be replaced through ViewXml after construction.
        /// </summary>
        protected string _viewXml;
        protected string _viewListName;
        protected SPWeb _parentWeb;
        #endregion

        #region Abstract method
        public abstract void Import();
        #endregion

        #region Public Properties

        public string ViewXml
        {
            get
            {
                return this._viewXml;
            }
            set
            {
                this._viewXml = value;
            }
        }

        public string ViewListName
        {
            get
            {
                return this._viewListName;
            }
        }

        /// <summary>
        /// The setter is protected, so only derived importers can retarget the list after
        /// construction.
        /// </summary>
        private string _webPartId;

        /// <summary>
        /// This is the property which will set the webpart Id
        /// </summary>
        protected string WebPartId
        {
            get
            {
                return this._webPartId;
            }
            set
            {
                this._webPartId = value;
                // Recomputes the list name so it stays matched to the web part id.
                this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);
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
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="webPartId">webPartID specified to access the confugration list</param>
        public ViewImporter(string webPartId, string viewXml)
        {
            this._webPartId = webPartId;
            // The list name is derived once from the id given here.
            this._viewListName = this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);
            this._viewXml = viewXml;
            // Without a SharePoint context ParentWeb stays null until set through the property.
            if (SPContext.Current != null)
            {
                this._parentWeb = SPContext.Current.Web;
            }
        }

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="webPartId">webPartID specified to access the confugration list</param>
        /// <param name="parentWeb">spweb object for the chart</param>
        public ViewImporter(string webPartId, string viewXml, SPWeb parentWeb)
        {
            this._webPartId = webPartId;
            this._viewListName = this._viewListName = Utils.Get1OrgChartViewListName(this._webPartId);
            this._viewXml = viewXml;
            // For use where no SharePoint context exists, such as timer jobs or tools.
            this._parentWeb = parentWeb;
        }
        #endregion
    }
}
