/*
 * Abstract base for searches that keep a chart view, an account to search for, a qualifier and
 * extra select fields, with each subclass returning its results as a DataTable through
 * GetSearchData.
 */
using System.Data;
using Microsoft.SharePoint;
using Microsoft.Office.Server.Search.Query;
using Microsoft.Office.Server;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik
{
    internal abstract class SearchProcessor
    {
        /// <summary>
        /// Field names shared with subclasses: the account field that searches compare against and
        /// the field used for sorting.
        /// </summary>
        protected const string FIELDTOCOMPARE = "AccountName";
        protected const string SORTFIELD = "LastName";
        protected ChartView _view;
        protected string _accountToSearch;
        protected IQualifier _qualifier;
        protected FieldCollection _additionalSelectFields;

        internal abstract DataTable GetSearchData();

        protected internal SearchProcessor(ChartView view, string accountToSearch, IQualifier qualifier, FieldCollection additionalSelectFields)
        {
            _view = view;
            _accountToSearch = accountToSearch;
            _qualifier = qualifier;
            _additionalSelectFields = additionalSelectFields;
        }
    }
}
