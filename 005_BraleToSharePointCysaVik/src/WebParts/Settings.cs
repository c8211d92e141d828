using System;
using BraleTo.SharePoint.CysaVik.Common;
namespace BraleTo.SharePoint.CysaVik.WebParts
{
    /// <summary>
    /// Marked serializable, so every field here is part of the stored state.
    /// </summary>
    [Serializable]
    public class Settings
    {
        private bool _retainImageAspectRatio;
        private string _applicationLinkBase;
        private string _applicationLinkUrl;
        private string _cssLocation;
        private bool _includeTreeForPrinting;
        private ChartDisplayMode _chartDisplayMode;
        private int _searchResultPageSize;
        private bool _EnableSearchResult;
        private bool _EnablePrintOption;
        private bool _SaveAsImage;
        private string _warningMessageProfileUsers;
        private string _warningMessageListUsers;
        private bool _ShowToolBar;
        private bool _EnableFriendlyErrorMessage;
        private int _queryLengthLimit;
        private PeopleCardComponent _stylableComponent;


        /// <summary>
        /// Gets or sets whether To Enable FriendlyError Message or not
        /// </summary>
        public bool EnableFriendlyErrorMessage
        {
            get { return _EnableFriendlyErrorMessage; }
            set { _EnableFriendlyErrorMessage = value; }
        }


        /// <summary>
        /// Gets or sets Come Message for User List BC
        /// </summary>
        public string WarningMessageListUsers
        {
            get { return _warningMessageListUsers; }
            set { _warningMessageListUsers = value; }
        }


        /// <summary>
        /// Gets or sets Come Message for User Profile BC
        /// </summary>
        public string WarningMessageProfileUsers
        {
            get { return _warningMessageProfileUsers; }
            set { _warningMessageProfileUsers = value; }
        }

        /// <summary>
        /// Gets or sets chart member disply mode.
        /// </summary>
        public ChartDisplayMode ChartDisplayMode
        {
            get
            {
                return _chartDisplayMode;
            }
            set
            {
                _chartDisplayMode = value;
            }
        }

        /// <summary>
        /// Gets or sets search result page size.
        /// </summary>
        public int SearchResultPageSize
        {
            get
            {
                return _searchResultPageSize;
            }
            set
            {
                _searchResultPageSize = value;
            }
        }

        /// <summary>
        /// Gets or sets query length limit.
        /// </summary>
        public int QueryLengthLimit
        {
            get
            {
                // The bounds come from localized resource strings, so changing those strings
                // changes the allowed range without a code change.
                int minimumValue = Utilities.ConvertStringToInt(Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMinimumValue"));
                int maximumValue = Utilities.ConvertStringToInt(Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMaximumValue"));
                // Out-of-range values are clamped. If the bounds were 10 and 100, a stored 150
                // would read as 100 and a stored 5 as 10.
                if (_queryLengthLimit >= minimumValue && _queryLengthLimit <= maximumValue)
                {
                    return _queryLengthLimit;
                }
                else if (_queryLengthLimit < minimumValue)
                {
                    // The getter writes the clamped value back, so reading this property changes
                    // the stored field.
                    _queryLengthLimit = minimumValue;
                    return _queryLengthLimit;
                }
                else if (_queryLengthLimit > maximumValue)
                {
                    _queryLengthLimit = maximumValue;
                    return _queryLengthLimit;
                }
                else
                {
                    // Reached only if the bounds are inconsistent, for example a minimum above the
                    // maximum; the stored value is then returned unchanged.
                    return _queryLengthLimit;
                }
            }
            set
            {
                // The setter stores any value; the range is enforced only when the property is
                // read.
                _queryLengthLimit = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to display page layout action buttons or not.
        /// </summary>
        public bool ShowToolBar
        {
            get
            {
                return _ShowToolBar;
            }
            set
            {
                _ShowToolBar = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to print show print organization chart option or not.
        /// </summary>
        public bool EnablePrintOption
        {
            get
            {
                return _EnablePrintOption;
            }
            set
            {
                _EnablePrintOption = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to " save organization chart as image " option or not.
        /// </summary>
        public bool SaveAsImage
        {
            get
            {
                return _SaveAsImage;
            }
            set
            {
                _SaveAsImage = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to enable search in Org Charts or not.
        /// </summary>
        public bool EnableSearchResult
        {
            get
            {
                return _EnableSearchResult;
            }
            set
            {
                _EnableSearchResult = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to retain image aspect ratio or not.
        /// </summary>
        public bool RetainImageAspectRatio
        {
            get
            {
                return _retainImageAspectRatio;
            }
            set
            {
                _retainImageAspectRatio = value;
            }
        }

        /// <summary>
        /// Gets or sets url link base path used in people card.
        /// This would be base path for "view full profile", email, status etc. 
        /// It can be a relative url.
        /// </summary>
        public string ApplicationLinkBase
        {
            get
            {
                return _applicationLinkBase;
            }
            set
            {
                _applicationLinkBase = value;
            }
        }

        /// <summary>
        /// Gets or sets url link parameter part used in people card.
        /// This would be parameter part for "view full profile", email, status etc. 
        /// </summary>
        public string ApplicationLinkParameter
        {
            get
            {
                return _applicationLinkUrl;
            }
            set
            {
                _applicationLinkUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the url of css file.
        /// </summary>
        public string CssLocation
        {
            get
            {
                return _cssLocation;
            }
            set
            {
                _cssLocation = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to display file complete chart while print or to display only displayed view of chart.
        /// </summary>
        public bool IncludeTreeForPrinting
        {
            get
            {
                return _includeTreeForPrinting;
            }
            set
            {
                _includeTreeForPrinting = value;
            }
        }

        /// <summary>
        /// Gets or sets people card component that provide design customization.
        /// </summary>
        public PeopleCardComponent StylableComponent
        {
            get
            {
                return _stylableComponent;
            }
            set
            {
                _stylableComponent = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="Settings"></see> class.
        /// </summary>
        public Settings()
        {
            // Search, toolbar and print option start enabled, and printing covers only the
            // displayed view.
            _EnableSearchResult = true;
            _includeTreeForPrinting = false;
            _ShowToolBar = true;
            _EnablePrintOption = true;
            _chartDisplayMode = BraleTo.SharePoint.CysaVik.ChartDisplayMode.HTML;
            // Search results default to 10 per page.
            _searchResultPageSize = 10;
            // The default query length limit is the localized maximum. Convert.ToInt32 throws if
            // that string is not a number.
            _queryLengthLimit = Convert.ToInt32(Utilities.GetLocalizedString("OrgChart_FriendlyName_QueryLengthMaximumValue"));
            _stylableComponent = PeopleCardComponent.None;
        }
    }
}
