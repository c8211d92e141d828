/*
 * Looks up people in the search service by one account and returns the matches as a DataTable of
 * string values. GetSearchData joins the three helpers into a single full-text SQL statement
 * (select list, people-scope WHERE, ORDER BY) and runs it on the current site. It copies each
 * relevant result row into the table and keeps the row only when the qualifier accepts a
 * ProfileNode built from that row.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using System.Linq;

namespace BraleTo.SharePoint.CysaVik.ListView
{
	internal class UserProfileSearch : SearchProcessor
	{
		internal UserProfileSearch(ChartView view, string accountToSearch, IQualifier qualifier, FieldCollection additionalSelectFields)
			: base(view, accountToSearch, qualifier, additionalSelectFields) { }

		/// <summary>
		/// Overload of GetSearchData that simply returns a data key 
		/// of all employees that the manager, targeted by the SharePoint 
		/// Search Query Object Model, manages.
		/// </summary>
		/// <returns>Search data results in an DataTable.</returns>
		internal override DataTable GetSearchData()
		{
			// A null or empty account skips the query and returns an empty table.
			if	(!string.IsNullOrEmpty(_accountToSearch))
			{
                FieldCollection selectFields = _view.SelectFields;

                List<string> tempSearch = new List<string>();
                // The where helper takes a list; with one entry only its CONTAINS branch is used,
                // so FIELDTOCOMPARE does not appear in this WHERE clause.
                tempSearch.Add(_accountToSearch);

				// Prepare SQL Query
				StringBuilder	searchQuery	=	new StringBuilder();
				// For select fields A and B and account x, the text is roughly SELECT A,B FROM
				// scope()  WHERE ("SCOPE" = 'People') AND ( CONTAINS(DEFAULTPROPERTIES,'"*x*"'))
				// ORDER BY "SORTFIELD" ASC.
				searchQuery.Append(ComposeSelectPredicate(_view.SelectFields, Common.Constants.DefaultSelectFieldListViewUP))
				           .Append(ComposeContainsWherePredicate(tempSearch, FIELDTOCOMPARE))
						   .Append(ComposeOrderByPredicate(SORTFIELD));

				// Execute query.
				ResultTableCollection	resultCollection	=	null;
				ResultTable				result				=	null;

				DataTable				dt					=	new DataTable();
				// This table is returned when a result collection comes back without a
				// relevant-results table; other paths create fresh tables without this locale.
				dt.Locale										=	CultureInfo.InvariantCulture;

				using	(SPSite site	=	new SPSite(SPContext.Current.Site.Url))
				{
					using (FullTextSqlQuery alphaQuery	=	new FullTextSqlQuery(site))
					{
						alphaQuery.QueryText								=	searchQuery.ToString();
						alphaQuery.KeywordInclusion							=	KeywordInclusion.AllKeywords;
						alphaQuery.EnableStemming							=	true;
						alphaQuery.TrimDuplicates							=	true;
						alphaQuery.RowLimit									=	Common.Constants.FullTextQueryRowLimit;
						alphaQuery.ResultTypes								=	ResultType.RelevantResults;

						// Only relevant results were requested, so that table is the one taken
						// from the collection.
						resultCollection	=	alphaQuery.Execute();

						if	(resultCollection != null)
						{
							result	=	resultCollection[ResultType.RelevantResults];
						}
					}
				}

						if	(result != null)
						{
							// Add columns.
							dt = new DataTable();
							// The columns are named after the result fields; every cell holds a
							// string.
							for	(int	i = 0; i < result.FieldCount;	i++)
							{
								DataColumn	c	=	new DataColumn(result.GetName(i));
								dt.Columns.Add(c);
							}

							// Add row values.
							while (result.Read())
							{
								// Store values in temporary variables.
								// This is needed to execute qualifier check.
								NameValueCollection	values	=	new NameValueCollection();

								DataRow	r = dt.NewRow();
								for (int i = 0; i < result.FieldCount; i++)
								{
									string name		=	result.GetName(i);
									// Multi-valued cells are flattened to a single string joined
									// with ", ".
									string value	=	Common.Utilities.ParseValueFromStringArrayObjectToString(result.GetValue(i), result.GetDataTypeName(i), ", ");
									r[name]	=	value;
									values.Add(name, value);
								}

								// Action qualifier check.
								ProfileNode	node	=	new ProfileNode();
								node.FieldValues		=	values;
								// The node's account is read from the FIELDTOCOMPARE column, and
								// its manager from the Manager column, for the qualifier's use.
								node.AccountName		=	values[FIELDTOCOMPARE];
								node.Manager				=	values[Common.Constants.PropertyNameManager];

								// Determine whether the row matches the conditions.
								if	(_qualifier != null && _qualifier.IsNodeQualified(node))
									dt.Rows.Add(r);
							}
						}
						else if	(resultCollection == null)
						{
							dt = new DataTable();
						}
						return dt;
				}
			return new DataTable();
		}

		#region Helper Methods

		#region Build query statement

		/// <summary>
		/// Gets a query with valid select clause.
		/// </summary>
		/// <returns>Select query</returns>
		internal string ComposeSelectPredicate(FieldCollection selectFields, FieldCollection defaultFields)
		{
			StringBuilder tempSelectPredicate = new StringBuilder();
			// Despite its name, first becomes true once a field has been written, and every later
			// field is then prefixed with a comma.
			bool first = false;
			tempSelectPredicate.Append("SELECT ");

			if (defaultFields != null)
			{
				foreach (Field selectFieldStr in defaultFields)
				{
					if (!first)
					{
						first = true;
						tempSelectPredicate.Append(selectFieldStr.Name);
					}
					else
					{
						tempSelectPredicate.Append(",").Append(selectFieldStr.Name);
					}
				}
			}

			if (selectFields != null)
			{
				foreach (Field selectFieldStr in selectFields)
				{
					// Names that are already in the default list are skipped, so each field is
					// selected once.
					if (defaultFields == null || !defaultFields.Contains(selectFieldStr.Name))
					{
						if (!first)
						{
							first = true;
							tempSelectPredicate.Append(selectFieldStr.Name);
						}
						else
						{
							tempSelectPredicate.Append(",").Append(selectFieldStr.Name);
						}
					}
				}
			}

			if (_additionalSelectFields != null)
			{
				foreach (Field selectFieldStr in _additionalSelectFields)
				{
					// Additional fields are added only when the view has select fields and neither
					// that list nor the defaults already contain the name.
					if (!defaultFields.Contains(selectFieldStr.Name) && _view.SelectFields != null && !_view.SelectFields.Contains(selectFieldStr.Name))
					{
						if (!first)
						{
							first = true;
							tempSelectPredicate.Append(selectFieldStr.Name);
						}
						else
						{
							tempSelectPredicate.Append(",").Append(selectFieldStr.Name);
						}
					}
				}
			}
			tempSelectPredicate.Append(" FROM scope() ");
			return tempSelectPredicate.ToString();

		}

		/// <summary>
		/// Composes where predicate with values of multiple names 
		/// against a single field.
		/// </summary>
		/// <param name="valuesToCompare">List of values to compare against CAML field.</param>
		/// <param name="fieldToCompare">Field against which values are to be compared.</param>
		/// <returns>SQL Query with WHERE predicate for use in a FullTextSqlQuery.</returns>
		internal string ComposeContainsWherePredicate(List<string> valuesToCompare, string fieldToCompare)
		{
			StringBuilder tempQuery = new StringBuilder();
			bool first = false;
			// Every query is limited to the People scope; the value conditions follow inside the
			// parentheses.
			string commonCondition = " WHERE (\"SCOPE\" = 'People') AND (";
			tempQuery.Append(commonCondition);

			if (valuesToCompare != null && valuesToCompare.Count > 0)
			{
				for (int i = 0; i < valuesToCompare.Count; i++)
				{
					StringBuilder orPredicate = new StringBuilder();
					string value = valuesToCompare[i];
					// Single quotes are doubled so that a value cannot end the SQL string literal.
					if (value != null)
						value = value.Replace("'", "''");
					if (!first)
					{
						// For ["a","b"] this yields CONTAINS(DEFAULTPROPERTIES,'"*a*"') OR field =
						// 'b%'. The first value is a wildcard match over default properties, and
						// the rest compare against fieldToCompare.
						orPredicate.Append(" CONTAINS(DEFAULTPROPERTIES,'\"*").Append(value).Append("*\"')");
						first = true;
					}
					else
					{
						orPredicate.Append(" OR ").Append(fieldToCompare).Append(" = '").Append(value).Append("%").Append("' ");
					}
					tempQuery.Append(orPredicate);
				}
			}
			else
			{
				// With no values, the clause matches people whose org-chart manager property is
				// empty.
				tempQuery.Append(Common.Constants.PropertyNameOrgChartManager).Append(" = ''");
			}
			tempQuery.Append(")");

			return tempQuery.ToString();
		}

		internal string ComposeOrderByPredicate(string field)
		{
			StringBuilder tempOrderByPredicate = new StringBuilder();
			// The field name is double-quoted and the sort is always ascending.
			tempOrderByPredicate.Append(" ORDER BY \"").Append(field).Append("\" ASC");
			return tempOrderByPredicate.ToString();
		}

		#endregion // Build query statement

		#endregion
	}
}
