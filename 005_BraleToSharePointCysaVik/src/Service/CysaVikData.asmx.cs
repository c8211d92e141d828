/*
 * Web service that returns chart data as XML strings for a view identified by id and web part.
 * Each method derives the view list name from the web part id, loads the ChartView, builds a
 * Diagram and serializes its TreeCollection. Any exception is logged and the method returns null.
 * GetInitialData and GetAllData also return null when the view does not exist.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Service
{
    /// <summary>
    /// Summary description for CysaVikData
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class CysaVikData : System.Web.Services.WebService
    {
        [WebMethod]
        public string GetInitialData(int viewId, string webPartId)
        {
            try
            {
                string listName = Utilities.Get1OrgChartViewListName(webPartId);
                ChartView view = new ChartView(viewId, listName);

                if (view != null)
                {
                    // Only a view that exists produces XML. Otherwise control falls through to the
                    // final return of null.
                    if (view.IsViewExists)
                    {
                        IQualifier qualifier = new DefaultQualifier(view.DataSource);
                        //Notes: Get the whole tree in one time 
                        Diagram diagram = new Diagram(view, null, qualifier);
                        ProfileNodeCollection pnc = diagram.TreeCollection;
                        return pnc.ToXmlString();
                    }
                }
                //webPartId may be empty string
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, this.GetType());
            }
            return null;
        }

        [WebMethod]
        public string GetChildData(int viewId, string accountName, string webPartId)
        {
            try
            {
                string listName = Utilities.Get1OrgChartViewListName(webPartId);
                ChartView view = new ChartView(viewId, listName);

                //Directly Report, can't be influence by the view settings
                IQualifier qualifier = new DefaultQualifier(UserDataSource.UserProfile);
                // Builds the tree from the given account with a fixed user-profile qualifier
                // rather than the view's data source. Unlike the other two methods, it makes no
                // existence check.
                Diagram diagram = new Diagram(view, accountName, null, 0, 2, false, null, qualifier);
                ProfileNodeCollection pnc = diagram.TreeCollection;

                return pnc.ToXmlString();
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, this.GetType());
            }
            return null;
        }

        [WebMethod]
        public string GetAllData(int viewId, string webPartId)
        {
            try
            {
                string listName = Utilities.Get1OrgChartViewListName(webPartId);
                ChartView view = new ChartView(viewId, listName);
                // Sets DiagramDepth to 100 on the loaded view before the diagram is built. Apart
                // from this, the method matches GetInitialData.
                view.DiagramDepth = 100;

                if (view != null)
                {
                    if (view.IsViewExists)
                    {
                        IQualifier qualifier = new DefaultQualifier(view.DataSource);
                        Diagram diagram = new Diagram(view, null, qualifier);
                        ProfileNodeCollection pnc = diagram.TreeCollection;
                        return pnc.ToXmlString();
                    }
                }
                //webPartId may be empty string
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, this.GetType());
            }
            // Errors in this method are logged, and null is returned.
            return null;
        }
    }
}
