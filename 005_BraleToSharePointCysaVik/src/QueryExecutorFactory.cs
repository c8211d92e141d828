/*
 * Picks a concrete query executor for a chart view and attaches a root-node finder to it. Every
 * overload follows the same path. It reads the fields used in filters for the view's data source
 * from PeopleManager. It builds a CamlQueryExecutor<T> when the source is
 * UserDataSource.SharePointList, and a SqlQueryExecutor<T> for any other source, handing those
 * fields over as additional select fields. Finally it sets RootNodeFinder, built from the view in
 * the first region and from an account name in the second. The callback script, search depth and
 * hidden text box id reach the executor only in the overloads that take them.
 */
using BraleTo.SharePoint.CysaVik.Common;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Factory class to create query executors
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal static class QueryExecutorFactory<T> where T : ICollection
    {
        #region By View

        /// <summary>
        /// Creates query executor based on view and the type of data source
        /// </summary>
        /// <param name="view"></param>
        /// <returns>Concrete query executor for the data source</returns>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, IQualifier qualifier)
        {
            // Simplest form: the filter fields go straight into the executor constructor, with no
            // merge and no callback script; T is passed unchanged to the executor and to
            // RootNodeFinderFactory<T>, and the factory keeps no state between calls.
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                // Fields are looked up by the view's data source only; nothing else about the view
                // affects which extra fields are queried.
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                // Only SharePointList maps to the CAML executor; every other UserDataSource value
                // falls through to the SQL executor.
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, qualifier, AdditionalFieldsToQuery);
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, qualifier, AdditionalFieldsToQuery);
                }
            }

            // The finder is attached after the executor is built and is derived from the same
            // view, so the executor's query and its starting nodes come from one view.
            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        /// <summary>
        /// Same as the view-only overload, but lets the caller add its own select fields on top of
        /// those used in filters.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, IQualifier qualifier, FieldCollection additionalSelectFields)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection fieldsUsedInFiltersAndConditionalFormatting = PeopleManager.GetFieldsUsedInFilters(view.DataSource);
                FieldCollection additionalFieldsToQuery = null;

                // Three cases: filter fields present, with or without extra fields, give a merged,
                // de-duplicated collection; no filter fields but extra fields give the extra
                // fields as passed; neither gives null, which the executor receives as is.
                if (fieldsUsedInFiltersAndConditionalFormatting != null)
                {
                    if (additionalSelectFields != null)
                    {
                        // AddRange appends into the collection returned by GetFieldsUsedInFilters
                        // itself, not into a copy made here.
                        fieldsUsedInFiltersAndConditionalFormatting.AddRange(additionalSelectFields);
                    }
                    // Distinct keeps the first of any entries that compare equal under the field
                    // type's own equality; e.g. filter fields A, B plus extra fields B, C become
                    // A, B, B, C and then A, B, C.
                    additionalFieldsToQuery = new FieldCollection(fieldsUsedInFiltersAndConditionalFormatting.Distinct());
                }
                else if (additionalSelectFields != null)
                {
                    // The caller's collection is passed through by reference here and is not
                    // de-duplicated.
                    additionalFieldsToQuery = additionalSelectFields;
                }

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, qualifier, additionalFieldsToQuery);
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, qualifier, additionalFieldsToQuery);
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        /// <summary>
        /// Callback-script variant: the constructor takes the script, and the filter fields are
        /// assigned afterwards through AdditionalSelectFields instead of being a constructor
        /// argument.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, IQualifier qualifier)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    // The object initializer runs right after the constructor, so
                    // AdditionalSelectFields is set before the executor is returned.
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        /// <summary>
        /// Adds levelsToSearch, passed unchanged to the executor constructor; the factory does not
        /// check its range.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, IQualifier qualifier)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        /// <summary>
        /// Adds the hidden text box id, which is stored on the executor after construction for
        /// either data source.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, string selectedNodeHiddenTextBoxId, IQualifier qualifier)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    // No depth is passed here; only the overloads taking levelsToSearch hand one
                    // to the executor.
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }

                // Set once the concrete executor exists, through the QueryExecutor<T> variable, so
                // one line serves both executor types.
                queryExecutor.SelectedNodeHiddenTextBoxId = selectedNodeHiddenTextBoxId;
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        /// <summary>
        /// Combines the depth and hidden text box id variants: depth goes to the constructor, the
        /// id is assigned after it.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, string selectedNodeHiddenTextBoxId, IQualifier qualifier)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }

                queryExecutor.SelectedNodeHiddenTextBoxId = selectedNodeHiddenTextBoxId;
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(view);

            return queryExecutor;
        }

        #endregion

        #region By AccountName

        /// <summary>
        /// Creates query executor based on view and the type of data source
        /// </summary>
        /// <param name="view"></param>
        /// <returns>Concrete query executor for the data source</returns>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, IQualifier qualifier, string accountName)
        {
            // Account-name variant: the executor is built from the view exactly as in the
            // view-only overload, but the starting node comes from accountName.
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, qualifier, AdditionalFieldsToQuery);
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, qualifier, AdditionalFieldsToQuery);
                }
            }

            // The finder comes from the account name, not the view, so the chart is rooted at that
            // account while fields and data source still come from the view.
            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        /// <summary>
        /// Account-name counterpart of the merging overload; filter fields and additional select
        /// fields are combined under the same three cases.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, IQualifier qualifier, string accountName, FieldCollection additionalSelectFields)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection fieldsUsedInFiltersAndConditionalFormatting = PeopleManager.GetFieldsUsedInFilters(view.DataSource);
                FieldCollection additionalFieldsToQuery = null;
                if (fieldsUsedInFiltersAndConditionalFormatting != null)
                {
                    if (additionalSelectFields != null)
                    {
                        // As in the view region, the caller's fields are appended into the
                        // collection GetFieldsUsedInFilters returned.
                        fieldsUsedInFiltersAndConditionalFormatting.AddRange(additionalSelectFields);
                    }
                    additionalFieldsToQuery = new FieldCollection(fieldsUsedInFiltersAndConditionalFormatting.Distinct());
                }
                else if (additionalSelectFields != null)
                {
                    additionalFieldsToQuery = additionalSelectFields;
                }

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, qualifier, additionalFieldsToQuery);
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, qualifier, additionalFieldsToQuery);
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        /// <summary>
        /// Account-name counterpart of the callback-script overload, with the filter fields
        /// assigned through the initializer.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, IQualifier qualifier, string accountName)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        /// <summary>
        /// Account-name counterpart taking a search depth; levelsToSearch goes unchanged to the
        /// executor constructor.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, IQualifier qualifier, string accountName)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        /// <summary>
        /// Account-name counterpart with a hidden text box id, set on the executor after
        /// construction.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, string selectedNodeHiddenTextBoxId, IQualifier qualifier, string accountName)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }

                queryExecutor.SelectedNodeHiddenTextBoxId = selectedNodeHiddenTextBoxId;
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        /// <summary>
        /// Fullest overload: callback script, search depth, hidden text box id and a root taken
        /// from accountName.
        /// </summary>
        public static QueryExecutor<T> CreateQueryExecutor(ChartView view, string nodeCallbackScript, int levelsToSearch, string selectedNodeHiddenTextBoxId, IQualifier qualifier, string accountName)
        {
            QueryExecutor<T> queryExecutor = null;

            if (view != null)
            {
                FieldCollection AdditionalFieldsToQuery = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

                UserDataSource datasource = view.DataSource;
                if (datasource == UserDataSource.SharePointList)
                {
                    queryExecutor = new CamlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }
                else
                {
                    queryExecutor = new SqlQueryExecutor<T>(view, nodeCallbackScript, levelsToSearch, qualifier)
                    {
                        AdditionalSelectFields = AdditionalFieldsToQuery
                    };
                }

                // Assigned after the constructor and initializer, as in the view-based
                // counterpart.
                queryExecutor.SelectedNodeHiddenTextBoxId = selectedNodeHiddenTextBoxId;
            }

            queryExecutor.RootNodeFinder = RootNodeFinderFactory<T>.CreateRootNodeFinder(accountName);

            return queryExecutor;
        }

        #endregion
    }
}
