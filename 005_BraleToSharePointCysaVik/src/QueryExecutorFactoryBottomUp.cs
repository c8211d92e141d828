/*
 * Picks how bottom-up chart data is queried, based on the view's data source. A SharePoint list
 * gets a CAML-based executor, and any other source gets an SQL-based one. Both receive the same
 * view, callback script and qualifier. A null view returns null instead of throwing.
 */
namespace BraleTo.SharePoint.CysaVik {
    internal class QueryExecutorFactoryBottomUp {
        public static QueryExecutorBottomUp CreateQueryExecutor(ChartView view, string nodeCallbackScript, IQualifier qualifier) {
            // Create the appropriate QueryExecutorBottomUp that depend on the DataSource being used to generate the profiles
            QueryExecutorBottomUp scopedQueryExecutor = null;

            if (view != null) {
                UserDataSource dataSource = view.DataSource;

                if (dataSource == UserDataSource.SharePointList) {
                    scopedQueryExecutor = new CamQueryExecutorBottomUp(view, nodeCallbackScript, qualifier);
                }
                else {
                    scopedQueryExecutor = new SqlQueryExecutorBottomUp(view, nodeCallbackScript, qualifier);
                }
            }

            return scopedQueryExecutor;
        }
    }
}
