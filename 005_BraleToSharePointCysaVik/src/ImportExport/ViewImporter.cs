/*
 * Abstract base for view importers. It holds the view XML to import, the target web and the web
 * part id, and derives the view list name from that id. Subclasses implement Import using these
 * fields.
 */
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;


namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    public abstract class ViewImporter
    {
        protected string _viewXml;
        protected string _viewListName;
        protected SPWeb _parentWeb;
        private string _webPartId;

        public abstract void Import();

        #region Public Properties

        public string ViewXml
        {
            get { return _viewXml; }
            set { _viewXml = value; }
        }


        public string ViewListName
        {
            get
            {
                return _viewListName;
            }
        }

        /// <summary>
        /// Setting the id also recomputes the list name, which keeps the two in step. Assigning
        /// _webPartId directly would leave the name stale.
        /// </summary>
        protected string WebPartId
        {
            get { return _webPartId; }
            set 
            { 
                _webPartId = value;
                _viewListName = Utilities.Get1OrgChartViewListName(_webPartId);
            }
        }

        public SPWeb ParentWeb
        {
            get
            {
                return _parentWeb;
            }
            set
            {
                _parentWeb = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Falls back to the current request's web when a SharePoint context exists. Outside a
        /// context, ParentWeb stays null until a caller sets it.
        /// </summary>
        public ViewImporter(string webPartId, string viewXml)
        {
            _webPartId = webPartId;
            _viewListName = Utilities.Get1OrgChartViewListName(_webPartId);
            _viewXml = viewXml;

            if (SPContext.Current != null)
            {
                _parentWeb = SPContext.Current.Web;
            }
        }

        public ViewImporter(string webPartId, string viewXml, SPWeb parentWeb)
        {
            _webPartId = webPartId;
            _viewListName = Utilities.Get1OrgChartViewListName(_webPartId);
            _viewXml = viewXml;
            _parentWeb = parentWeb;
        }

        #endregion
    }
}
