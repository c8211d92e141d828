using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.ListView
{
	/// <summary>
	/// Looks up people in the user information list of the view (the list twin of
	/// <see cref="UserProfileSearch"/>): the items any of whose columns contains the searched text.
	/// </summary>
	internal class SPListSearch : SearchProcessor
	{
		internal SPListSearch(ChartView view, string accountToSearch, IQualifier qualifier, FieldCollection additionalSelectFields)
			: base(view, accountToSearch, qualifier, additionalSelectFields) { }

		/// <summary>
		/// One row per matching, qualified item, with a column per default, view and extra field,
		/// ordered by last name.
		/// </summary>
		internal override DataTable GetSearchData()
		{
			DataTable dt = new DataTable();
			dt.Locale = CultureInfo.InvariantCulture;
			if (string.IsNullOrEmpty(_accountToSearch))
			{
				return dt;
			}

			FieldCollection columns = Constants.DefaultSelectFieldListViewUP;
			AddColumns(columns, _view.SelectFields);
			AddColumns(columns, _additionalSelectFields);
			foreach (Field field in columns)
			{
				dt.Columns.Add(field.Name);
			}
			dt.Columns.Add(SORTFIELD + "_sort");

			SPList list = Utilities.GetSPListFromUrl(_view.UserInfoListUrl);
			SPListItemCollection items = Utilities.GetCamlQueryResult(SPContext.Current.Site.RootWeb, list, string.Empty, false);
			if (items == null)
			{
				return dt;
			}

			foreach (SPListItem item in items)
			{
				NameValueCollection values = new NameValueCollection();
				DataRow r = dt.NewRow();
				bool matches = false;
				foreach (Field field in columns)
				{
					string value = GetValue(item, field.Name);
					r[field.Name] = value;
					values.Add(field.Name, value);
					matches |= value != null && value.IndexOf(_accountToSearch, StringComparison.OrdinalIgnoreCase) >= 0;
				}
				r[SORTFIELD + "_sort"] = GetValue(item, SORTFIELD);

				ProfileNode node = new ProfileNode();
				node.FieldValues = values;
				node.AccountName = values[FIELDTOCOMPARE];
				node.Manager = GetValue(item, Constants.PropertyNameManager);

				if (matches && (_qualifier == null || _qualifier.IsNodeQualified(node)))
				{
					dt.Rows.Add(r);
				}
			}

			DataView sorted = dt.DefaultView;
			sorted.Sort = SORTFIELD + "_sort ASC";
			dt = sorted.ToTable();
			dt.Columns.Remove(SORTFIELD + "_sort");
			return dt;
		}

		private static void AddColumns(FieldCollection columns, FieldCollection fields)
		{
			if (fields == null)
			{
				return;
			}

			foreach (Field field in fields)
			{
				if (!columns.Contains(field.Name))
				{
					columns.Add(field);
				}
			}
		}

		/// <summary>
		/// The item's value of a column; the list keeps the Path property in its PublicUrl column.
		/// </summary>
		private static string GetValue(SPListItem item, string name)
		{
			if (name.Equals(Constants.PropertyNamePath, StringComparison.OrdinalIgnoreCase) && !item.Fields.ContainsField(name))
			{
				name = "PublicUrl";
			}

			if (!item.Fields.ContainsField(name) || item[name] == null)
			{
				return null;
			}

			return item[name].ToString();
		}
	}
}
