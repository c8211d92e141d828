/*
 * Chooses the style set for an org chart node from color codes loaded once from the data mapper.
 * Find compares each code's column value with the node's field values and returns the styles of
 * the matching code with the lowest priority number. GetFieldCollection builds a field collection
 * for the distinct columns the codes refer to, using the data source and the UserInfoListUrl
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web.UI;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.Style
{
    internal class ColorCodeFinder : IStyleFinder
    {
        private Dictionary<string, string> _parameters;
        private UserDataSource _dataSource;
        private List<ColorCode> _colorCodes;
        private IStyleDataMapper _dataMapper;

        public ColorCodeFinder(UserDataSource dataSource, IStyleDataMapper dataMapper)
        {
            _parameters = new Dictionary<string, string>();
            _dataSource = dataSource;
            _dataMapper = dataMapper;
        }

        public UserDataSource DataSource { get { return _dataSource; } set { _dataSource = value; } }

        public Dictionary<string, string> Parameters { get { return _parameters; } set { _parameters = value; } }

        public IStyleDataMapper DataMapper { get { return _dataMapper; } set { _dataMapper = value; } }

        public Dictionary<HtmlTextWriterStyle, string> Find(ProfileNode node)
        {
            int lowestPriority = int.MaxValue;
            ColorCode foundColorCode = null;
            LoadColorCodes();
            // A code matches when the node's value for its column equals the code's Value ignoring
            // case, or when both are empty. A tie keeps the earlier code, because a later one must
            // be strictly lower. For codes (Department=Sales, 2) and (Department=sales, 1) and a
            // node value of SALES, the second code's styles win. Null is returned when nothing
            // matches or the node has no field values.
            if (node != null && node.FieldValues != null && node.FieldValues.Count > 0 && _colorCodes != null && _colorCodes.Count > 0)
            {
                foreach (ColorCode cc in _colorCodes)
                {
                    if (!string.IsNullOrEmpty(node.FieldValues[cc.ColumnName]))
                    {  
                        if (node.FieldValues[cc.ColumnName].Equals(cc.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            if (cc.Priority < lowestPriority)
                            {
                                lowestPriority = cc.Priority;
                                foundColorCode = cc;
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(cc.Value))
                        {
                            if (cc.Priority < lowestPriority)
                            {
                                lowestPriority = cc.Priority;
                                foundColorCode = cc;
                            }
                        }

                    }
                }
            }
            if (foundColorCode != null)
            {
                return foundColorCode.Styles;
            }
            return null;
        }
        public FieldCollection GetFieldCollection()
        {
            FieldCollection fc = null;
            LoadColorCodes();
            if (_colorCodes != null && _colorCodes.Count > 0)
            {
                // Column names are de-duplicated ignoring case, keeping the first spelling, so
                // Department, department, Title becomes Department and Title. UserInfoListUrl
                // stays null when Parameters lacks it.
                IEnumerable<string> distictColExpressions = _colorCodes.Select(p => p.ColumnName).Distinct(StringComparer.OrdinalIgnoreCase);
                string columnExpr = distictColExpressions.Concatenate(",");

                string userInfoListUrl;
                _parameters.TryGetValue("UserInfoListUrl", out userInfoListUrl);
                fc = FieldCollection.CreateFieldCollectionFromPropertyNameList(columnExpr, ",", string.Empty, _dataSource, userInfoListUrl);
            }
            return fc;
        }
        /// <summary>
        /// Loads the codes on first use and keeps them for the life of the finder, so setting
        /// DataMapper later does not reload them. A null result is fetched again on the next call.
        /// </summary>
        private void LoadColorCodes()
        {
            if (_colorCodes == null)
            {
                _colorCodes = _dataMapper.GetData();
            }
        }
    }
}
