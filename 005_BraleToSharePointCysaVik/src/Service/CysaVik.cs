/*
 * Web service methods that return a chart tree as an XML string for a chart view named by id and
 * web part id. Each method makes sure an HttpContext exists and resolves the view's list name from
 * the web part id. It then builds a ChartView, wraps it in a Diagram with a DefaultQualifier and
 * serializes the diagram's TreeCollection. GetInitialData works under elevated privileges against
 * a site taken from configuration, and first waits on a WorkerClass thread-pool item through a
 * shared AutoResetEvent. Every method logs any exception and returns null instead of throwing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Services;
using Microsoft.SharePoint;
using System.IO;
using System.Threading;
using System.Web;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Service
{
    /// <summary>
    /// Allowed rather than Required, so the service may run without ASP.NET compatibility; that is
    /// why EnsureHttpContext and GetInitialData build a context when none exists.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CysaVikUsers : I1OrgChartUsers
    {
        /// <summary>
        /// Created unsignaled; GetInitialData waits on it until WorkerClass sets it, then closes
        /// it.
        /// </summary>
        AutoResetEvent _resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Gets the chart tree of the view as XML
        /// </summary>        
        /// <param name="viewId">Chart view id</param>
        /// <param name="webPartId">Web part id</param>
        /// <returns>
        /// Tree XML string
        /// </returns>
        [WebMethod]
        public string GetInitialData(int viewId, string webPartId)
        {
            string xml = null;
            try
            {
                // The delegate writes into xml, which is returned after the elevated block ends;
                // xml stays null when the view does not exist.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // The site comes from the CysaVikServiceSiteUrl setting.
                    SPSite objSite = new SPSite(System.Configuration.ConfigurationManager.AppSettings["CysaVikServiceSiteUrl"] ?? "http://orgchart-host.example:2020");
                    SPWeb rootweb = objSite.OpenWeb();
                    // Builds a request for the web's URL and a response that discards output, so
                    // later code reading HttpContext.Current finds one.
                    if (System.Web.HttpContext.Current == null)
                    {
                        HttpRequest request = new HttpRequest("", rootweb.Url, "");
                        HttpContext.Current = new HttpContext(request, new HttpResponse(TextWriter.Null));
                    }
                    // The first web stored under this key is kept; an existing entry is not
                    // replaced.
                    if (System.Web.HttpContext.Current.Items["HttpHandlerSPWeb"] == null)
                    {
                        System.Web.HttpContext.Current.Items["HttpHandlerSPWeb"] = rootweb;
                    }

                    WorkerClass workerObject = new WorkerClass(_resetEvent);
                    // The current context goes to the worker as state; the wait below blocks this
                    // thread until the worker's finally block sets the event, about 500 ms later.
                    ThreadPool.QueueUserWorkItem(workerObject.DoWork, HttpContext.Current);
                    try
                    {
                        _resetEvent.WaitOne();
                    }
                    finally
                    {
                        // Close releases the event's handle, so one instance can wait on it only
                        // once.
                        _resetEvent.Close();
                    }

                    string listname = Utilities.Get1OrgChartViewListName(webPartId);

                    ChartView view = new ChartView(viewId, listname);
                    if (view != null && view.IsViewExists)
                    {
                        IQualifier qualifier = new DefaultQualifier(view.DataSource);
                        Diagram dia = new Diagram(view, null, qualifier);

                        ProfileNodeCollection profileNodeCollection = dia.TreeCollection;
                        xml = profileNodeCollection.ToXmlString();
                    }
                    
                });
            }
            catch (Exception ex)
            {
                // Errors from any step, including opening the site, end here and yield null.
                Utilities.LogException(ex, this.GetType());
            }

            return xml;
        }

        /// <summary>
        /// Gets Direct reports data along with the manager's profile data
        /// </summary>
        /// <param name="accountName">
        /// Manager's account name
        /// </param>
        /// <returns>
        /// Tree XML string
        /// </returns>
        [WebMethod]
        public string GetChildData(int viewId, string accountName, string webPartId)
        {
            try
            {
                EnsureHttpContext();
                string listname = Utilities.Get1OrgChartViewListName(webPartId);
                ChartView view = new ChartView(viewId, listname);

                // Unlike the other two methods, the qualifier is fixed to the user profile source
                // instead of the view's data source.
                IQualifier qualifier = new DefaultQualifier(UserDataSource.UserProfile);
                Diagram dia = new Diagram(view, accountName, null, 0, 2, false, null, qualifier);

                ProfileNodeCollection profileNodeCollection = dia.TreeCollection;

                return profileNodeCollection.ToXmlString();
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
                EnsureHttpContext();
                string listname = Utilities.Get1OrgChartViewListName(webPartId);
                ChartView view = new ChartView(viewId, listname);
                // Depth is set to 100 before the existence check, replacing whatever the view
                // loaded.
                view.DiagramDepth = 100;
             
                if (view != null && view.IsViewExists)
                {
                    IQualifier qualifier = new DefaultQualifier(view.DataSource);
                    Diagram dia = new Diagram(view, null, qualifier);

                    ProfileNodeCollection profileNodeCollection = dia.TreeCollection;
                    return profileNodeCollection.ToXmlString();
                }
            }
            catch(Exception ex)
            {
                Utilities.LogException(ex, this.GetType());
            }

            // Reached when the view does not exist or anything throws; exceptions are logged.
            return null;
        }

        /// <summary>
        /// Without ASP.NET compatibility a WCF call has no HttpContext, so SPContext would be null:
        /// the request's address gives it one, as GetInitialData does with its site.
        /// </summary>
        private static void EnsureHttpContext()
        {
            if (HttpContext.Current == null && OperationContext.Current != null)
            {
                // The To header of the incoming message is the address that was called, so the
                // created context points at the service's own URL.
                string url = OperationContext.Current.IncomingMessageHeaders.To.ToString();
                HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(TextWriter.Null));
            }
        }
    }

    class WorkerClass
    {
        private AutoResetEvent _resetEvent;
        public WorkerClass(AutoResetEvent resetEvent)
        {
            _resetEvent = resetEvent;
        }
        /// <summary>
        /// Sleeps 500 ms, then sets the event in finally so the waiting caller is released even if
        /// the sleep is interrupted.
        /// </summary>
        public void DoWork(object state)
        {
            try
            {
                HttpContext context = state as HttpContext;
                Thread.Sleep(500);
            }
            finally
            {
                _resetEvent.Set();
            }
        }
    }
}
