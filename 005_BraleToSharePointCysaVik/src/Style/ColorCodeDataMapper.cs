using System.Collections.Generic;
using Microsoft.SharePoint;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;
namespace BraleTo.SharePoint.CysaVik.Style
{
    /// <summary>
    /// Provides methods to get data for style component from Color Code list.
    /// </summary>
    internal class ColorCodeDataMapper : IStyleDataMapper
    {
        private string _siteUrl;
        private string _listName;
        private UserDataSource _dataSource;

        /// <summary>
        /// Gets or sets Site URL from where to fetch color code list.
        /// </summary>
        public string SiteUrl
        {
            get { return _siteUrl; }
            set { _siteUrl = value; }
        }

        /// <summary>
        /// Gets or sets name of color code list.
        /// </summary>
        public string ListName
        {
            get { return _listName; }
            set { _listName = value; }
        }

        /// <summary>
        /// Gets or sets color code list data source.
        /// </summary>
        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Instantiates and initializes an instance of <see cref="ColorCodeDataMapper"/>.
        /// </summary>
        /// <param name="siteUrl">Site URL from where to fetch color code list.</param>
        /// <param name="listName">Color code list name</param>
        /// <param name="dataSource">Color code list data source.</param>
        public ColorCodeDataMapper(string siteUrl, string listName, UserDataSource dataSource)
        {
            _siteUrl = siteUrl;
            _listName = listName;
            _dataSource = dataSource;
        }

        /// <inheritdoc />
        public List<ColorCode> GetData()
        {
            // Stays null when the list yields no items, so callers must handle null as well as a
            // populated list.
            List<ColorCode> ccMappings = null;
            // Site and web are disposed when this method returns, so only the built ColorCode
            // objects outlive the call.
            using (SPSite site = new SPSite(_siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPListItemCollection collection = ColorCodeListOperation.GetColorCodeItems(_dataSource, web, _listName);
                    if (collection != null && collection.Count > 0)
                    {
                        ccMappings = new List<ColorCode>();
                        foreach (SPListItem item in collection)
                        {
                            // An item that cannot become a ColorCode is logged and skipped, so one
                            // bad row does not drop the other mappings.
                            try
                            {
                                ColorCode colorCode = new ColorCode(item);
                                ccMappings.Add(colorCode);
                            }
                            catch (System.Exception ex)
                            {
                                Utilities.LogException(ex, GetType());
                            }
                        }
                    }
                }
            }
            return ccMappings;
        }


    }
}
