/*
 * Holds one colour-coding rule: a column name, an optional value, a priority, the data source the
 * column comes from, and the CSS styles to apply. A rule is either read from a SharePoint list
 * item by ParseListItem or built directly. Built directly, it starts with no styles and a priority
 * of 1 unless one is given. Styles map HtmlTextWriterStyle keys to colour strings so they can be
 * written to rendered HTML.
 */
namespace BraleTo.SharePoint.CysaVik.Style
{
    using BraleTo.SharePoint.CysaVik.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
	using Microsoft.SharePoint;

    internal class ColorCode
    {
        #region Internal contructor
        /// <summary>
        /// Fills every field from the item's columns; the default values apply only where a column
        /// is empty.
        /// </summary>
        internal ColorCode(SPListItem item)
        {
            this.ParseListItem(item);
        }
        #endregion

        #region Public Constructor

        /// <summary>
        /// Leaves Value null and ID at 0; the other constructors differ only in which of value and
        /// priority they take.
        /// </summary>
        public ColorCode(string columnName, UserDataSource dataSource)
        {
            _columnName = columnName;
            _value = null;
            _styles = new Dictionary<HtmlTextWriterStyle, string>();
            _priority = 1;
            _dataSource = dataSource;
        }

        public ColorCode(string columnName, int priority, UserDataSource dataSource)
        {
            _columnName = columnName;
            _value = null;
            _styles = new Dictionary<HtmlTextWriterStyle, string>();
            _priority = priority;
            _dataSource = dataSource;
        }

        public ColorCode(string columnName, string value, UserDataSource dataSource)
        {
            _columnName = columnName;
            _value = value;
            _styles = new Dictionary<HtmlTextWriterStyle, string>();
            _priority = 1;
            _dataSource = dataSource;
        }

        public ColorCode(string columnName, string value, int priority, UserDataSource dataSource)
        {
            _columnName = columnName;
            _value = value;
            _styles = new Dictionary<HtmlTextWriterStyle, string>();
            _priority = priority;
            _dataSource = dataSource;
        }

        #endregion

        #region Public Properties

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// No setter, so callers add or change styles in place in the dictionary the rule already
        /// owns.
        /// </summary>
        public Dictionary<HtmlTextWriterStyle, string> Styles
        {
            get { return _styles; }
        }
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }
        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Reads ID, Title, Value, DataSource and Priority, then the two colour columns. A null
        /// Title or Value leaves that field null, and a null ID leaves 0.
        /// </summary>
        private void ParseListItem(Microsoft.SharePoint.SPListItem item)
        {
            string value;
            #region Retrive ID
            if (item["ID"] != null)
            {
                value = item["ID"].ToString();
                this._id = Utilities.ConvertStringToInt(value);
            }
            #endregion
            #region Retrive Column Name
            if (item["Title"] != null)
            {
                this._columnName = item["Title"].ToString();
            }
            #endregion
            #region Retrive Value
            if (item["Value"] != null)
            {
                this._value = item["Value"].ToString();
            }
            #endregion
            #region Retrive Data source
            if (item["DataSource"] != null)
            {
                value = item["DataSource"].ToString();
                // Case-sensitive substring test against the SharePoint-list constant; any other
                // text, or a missing value, selects UserProfile.
                if (value.Contains(Constants.DataSourceValue_SharePointList))
                {
                    this._dataSource = UserDataSource.SharePointList;
                }
                else
                {
                    this._dataSource = UserDataSource.UserProfile;
                }
            }
            else
            {
                this._dataSource = UserDataSource.UserProfile;
            }
            #endregion
            #region Retrive Priority
            if (item["Priority"] != null)
            {
                value = item["Priority"].ToString();
                int priority = BraleTo.SharePoint.CysaVik.Common.Utilities.ConvertStringToInt(value);
                // Only negative numbers fall back to 1, so "-3" becomes 1 while "0" stays 0.
                if (priority < 0)
                {
                    priority = 1;
                }
                this._priority = priority;
            }
            else
            {
                this._priority = 1;
            }
            #endregion
            // Always replaced with a new, empty dictionary, so styles hold only the colours read
            // from this item.
            this._styles = new Dictionary<HtmlTextWriterStyle, string>();
            #region Retrive Foreground Colour
            if (item["ForegroundColour"] != null)
            {
                value = item["ForegroundColour"].ToString();
                // An empty colour string adds no style entry.
                if (!string.IsNullOrEmpty(value))
                {
                    this._styles.Add(HtmlTextWriterStyle.Color, value);
                }
            }
            #endregion
            #region Retrive Background colour
            if (item["BackgroundColour"] != null)
            {
                value = item["BackgroundColour"].ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    this._styles.Add(HtmlTextWriterStyle.BackgroundColor, value);
                }
            }
            #endregion
        }
        #endregion

        #region Private Field
        int _id;
        string _columnName;
        UserDataSource _dataSource;
        int _priority;
        Dictionary<HtmlTextWriterStyle, string> _styles;
        string _value;
        #endregion
    }
}
