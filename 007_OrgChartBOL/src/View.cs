/*
 * Turns a SharePoint list item that describes an org chart view into a serializable object, and
 * supplies the static operations used to create, find, list and delete such views. Both
 * constructors that take data read the item field by field, with a fallback value for each missing
 * field; when there is no item they call AssignDefaultOrgChartValues, which the parameterless
 * constructor also uses. Most static methods pass their arguments to OrgChart_DAL.View, and those
 * that get list items back wrap them in View objects through the internal constructor. Several of
 * them log any exception through Logger and then rethrow it. GetSelectProperties and IgnoreFields
 * build field lists from the state set at construction, so they depend on which constructor path
 * filled the object.
 */
namespace OrgChart_BOL
{
    using Microsoft.SharePoint;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Stores the view information including views created by user and default view.
    /// </summary>
    [Serializable]
    public class View
    {
        /// <summary>
        /// Holds the list item ID. It is -1 when the item's ID is not positive or when no item was
        /// loaded, so callers can treat -1 as meaning the view is not stored.
        /// </summary>
        private int _iViewId;
        private string _strViewName;
        private bool _bDefaultView;
        /// <summary>
        /// Set to NONE when the item has no chart type field. In that case _strOrgChartTypeValue is
        /// also left empty, even if the item stores a value for it.
        /// </summary>
        private OrgChart_DAL.Enumeration.OrgChartType _eOrgChartType;
        private string _strOrgChartTypeValue;
        /// <summary>
        /// Set to -1 when a loaded item lacks the field, but to 1 when AssignDefaultOrgChartValues
        /// supplies the values, so the two paths give different depths.
        /// </summary>
        private int _iTreeDepth;
        private bool _bOnlinePresence;
        private bool _bShowMySiteImage;
        /// <summary>
        /// Stays 0 whenever the item has no my site image flag, because the width is only read
        /// inside that branch.
        /// </summary>
        private int _iPCImageWidth;
        private OrgChart_DAL.Enumeration.AudienceType _eAudience;
        private OrgChart_DAL.Enumeration.PictureAllignment _eImageAllignment;
        /// <summary>
        /// Null when the item has no profile items field, or when its text is empty, since
        /// ParseUserProfileItems returns null for empty input. GetSelectProperties checks for that
        /// null.
        /// </summary>
        private FieldCollection _userProfileFields;
        private string _strViewCreator;
        /// <summary>
        /// Only while this is true can _iPeopleCardWidth and _peopleCardWidthUnit come from the
        /// item. Otherwise they are forced to 200 and px.
        /// </summary>
        private bool _isPCWidthFixed;
        private int _iPeopleCardWidth;
        private OrgChart_DAL.Enumeration.WidthUnits _peopleCardWidthUnit;
        private OrgChart_DAL.Enumeration.UserDataSource _DataSource;
        /// <summary>
        /// Starts as null and is filled the first time IgnoreFields is read, so the localization
        /// lookup is only paid for by callers that ask for it.
        /// </summary>
        private FieldCollection _ignoreFields;
        /// <summary>
        /// Defaults to true when the field is missing, unlike the other flags, which default to
        /// false.
        /// </summary>
        private bool _bShowMySiteLink;

        /// <summary>
        /// Gets Id of a view.
        /// </summary>
        public int ViewId
        {
            get
            {
                return _iViewId;
            }
        }

        /// <summary>
        /// Gets Name of a view.
        /// </summary>
        public string ViewName
        {
            get
            {
                return _strViewName;
            }
        }

        /// <summary>
        /// Gets value indicating if this is default view.
        /// </summary>
        public bool DefaultView
        {
            get
            {
                return _bDefaultView;
            }
        }

        /// <summary>
        /// Gets type of OrGChart (User based/Chained/Group based).
        /// </summary>
        public OrgChart_DAL.Enumeration.OrgChartType OrgChartType
        {
            get
            {
                // NONE when the stored item had no chart type field or no item was available.
                return _eOrgChartType;
            }
        }

        /// <summary>
        /// Gets value of OrgChart type.This value will be used if OrgChart is group based or chained type.
        /// </summary>
        public string OrgChartTypeValue
        {
            get
            {
                return _strOrgChartTypeValue;
            }
        }

        /// <summary>
        /// Gets depth of tree in OrgChart.
        /// </summary>
        public int TreeDepth
        {
            get
            {
                return _iTreeDepth;
            }
        }

        /// <summary>
        /// Gets value indicating if online presence should be shown under people card.
        /// </summary>
        public bool OnlinePresence
        {
            get
            {
                return _bOnlinePresence;
            }
        }

        /// <summary>
        /// Gets value indicating if mysite image will be shown under people card.
        /// </summary>
        public bool ShowMySiteImage
        {
            get
            {
                return _bShowMySiteImage;
            }
        }

        /// <summary>
        /// Gets value indicating people card audience.
        /// </summary>
        public OrgChart_DAL.Enumeration.AudienceType AudienceType
        {
            get
            {
                return _eAudience;
            }
        }

        /// <summary>
        /// Gets value indicating position of image in people card i.e left or right aligned.
        /// </summary>
        public OrgChart_DAL.Enumeration.PictureAllignment ImageAllignment
        {
            get
            {
                return _eImageAllignment;
            }
        }

        /// <summary>
        /// Gets or sets user profile fields required to be shown under people card.
        /// </summary>
        public FieldCollection UserProfileItems
        {
            get
            {
                // May be null. See _userProfileFields for when that happens.
                return _userProfileFields;
            }

            set
            {
                // Replacing the collection changes the names that GetSelectProperties returns
                // afterwards. Nothing in this class writes the change back to the list.
                _userProfileFields = value;
            }
        }

        /// <summary>
        /// Gets login name of user.
        /// </summary>
        public string ViewCreator
        {
            get
            {
                return _strViewCreator;
            }
        }

        /// <summary>
        /// gets if people card width fixed
        /// </summary>
        public bool IsPCWidthFixed
        {
            get
            {
                return _isPCWidthFixed;
            }
        }

        /// <summary>
        /// gets people card width
        /// </summary>
        public int PeopleCardWidth
        {
            get
            {
                // Reads 200 whenever IsPCWidthFixed is false, whatever width the item stored.
                return _iPeopleCardWidth;
            }
        }

        /// <summary>
        /// gets image width
        /// </summary>
        public int PCImageWidth
        {
            get
            {
                // Reads 0 when the item had no my site image flag.
                return _iPCImageWidth;
            }
        }

        /// <summary>
        /// gets people card width unit
        /// </summary>
        public OrgChart_DAL.Enumeration.WidthUnits PeopleCardWidthUnit
        {
            get
            {
                // Reads px whenever the width is not fixed, or when a fixed view stored no unit.
                return _peopleCardWidthUnit;
            }
        }

        /// <summary>
        /// Gets datasource type
        /// </summary>
        public OrgChart_DAL.Enumeration.UserDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
        }

        /// <summary>
        /// Gets the Ignore fields for custom datasource
        /// </summary>
        public FieldCollection IgnoreFields
        {
            get
            {
                // Built once per view from the localized resources for the view's data source; an
                // empty collection when there are none.
                if (_ignoreFields == null)
                {
                    _ignoreFields = GetIgnoreFields(_DataSource) ?? new FieldCollection();
                }
                return _ignoreFields;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to [show my site link].
        /// </summary>
        /// <value><c>true</c> if [show my site link]; otherwise, <c>false</c>.</value>
        public bool ShowMySiteLink
        {
            get
            {
                return _bShowMySiteLink;
            }

            set
            {
                // The setter only changes this object. No method in this class saves the new value
                // to the view list.
                _bShowMySiteLink = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        /// <param name="iViewId">Id of list item for this view.</param>
        public View(int iViewId, string StrViewListName)
        {
            // Any exception from the lookup or from parsing a field goes to the catch below, which
            // logs it and rethrows it. The caller therefore never gets a partly filled View from
            // this constructor.
            try
            {
                // The data layer looks up the item with this id in the named list. A null result
                // sends construction to the defaults branch at the end.
                SPListItem spItem = OrgChart_DAL.View.GetViewInfo(iViewId, StrViewListName);
                if (spItem != null)
                {
                    // A non-positive ID is normalized to -1, the same marker that
                    // AssignDefaultOrgChartValues uses for a view that is not stored.
                    if (spItem.ID > 0)
                    {
                        _iViewId = spItem.ID;
                    }
                    else
                    {
                        _iViewId = -1;
                    }

                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ViewName] != null)
                    {
                        string strViewTempName = spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ViewName].ToString();
                        // Each occurrence of the ReplacingChar constant in the stored name is
                        // replaced with the InvaildChar constant before the name is exposed. The
                        // check only skips the Replace call when there is nothing to substitute.
                        if (strViewTempName.IndexOf(OrgChart_DAL.Constants.RemoteMethodConstants.ReplacingChar) != -1)
                        {
                            strViewTempName = strViewTempName.Replace(OrgChart_DAL.Constants.RemoteMethodConstants.ReplacingChar, OrgChart_DAL.Constants.RemoteMethodConstants.InvaildChar);
                        }

                        _strViewName = strViewTempName;
                    }
                    else
                    {
                        _strViewName = string.Empty;
                    }

                    // Convert.ToBoolean needs a value it can convert. Text other than True or
                    // False, in any letter case, throws and is logged by the catch.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.DefaultView] != null)
                    {
                        _bDefaultView = Convert.ToBoolean(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.DefaultView]);
                    }
                    else
                    {
                        _bDefaultView = false;
                    }

                    // Enum.Parse throws when the stored text matches no member name or number. The
                    // type value is only read when a type is present, so a value stored without a
                    // type is ignored.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartType] != null)
                    {
                        _eOrgChartType = (OrgChart_DAL.Enumeration.OrgChartType)Enum.Parse(typeof(OrgChart_DAL.Enumeration.OrgChartType), spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartType].ToString());
                        if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartTypeValue] != null)
                        {
                            _strOrgChartTypeValue = spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartTypeValue].ToString();
                        }
                        else
                        {
                            _strOrgChartTypeValue = string.Empty;
                        }
                    }
                    else
                    {
                        _eOrgChartType = OrgChart_DAL.Enumeration.OrgChartType.NONE;
                        _strOrgChartTypeValue = string.Empty;
                    }

                    // A missing depth gives -1 here, while the defaults path uses 1.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.TreeDepth] != null)
                    {
                        _iTreeDepth = Convert.ToInt32(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.TreeDepth]);
                    }
                    else
                    {
                        _iTreeDepth = -1;
                    }
                    // When the flag field is missing, the width is treated as not fixed, which
                    // leads to the 200 px branch below.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.IsPCWidthFixed] != null)
                    {
                        _isPCWidthFixed = Convert.ToBoolean(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.IsPCWidthFixed]);
                    }
                    else
                    {
                        _isPCWidthFixed = false;
                    }
                    // When the width is fixed, each missing piece falls back on its own. For
                    // example, a fixed card with width 350 and no unit ends up as 350 px, and a
                    // fixed card with no width and unit em ends up as 200 em. When the width is
                    // not fixed, the stored width and unit are ignored.
                    if (_isPCWidthFixed)
                    {
                        if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidth] != null)
                        {
                            _iPeopleCardWidth = Convert.ToInt32(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidth]);
                        }
                        else
                        {
                            _iPeopleCardWidth = 200;
                        }
                        if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidthUnit] != null)
                        {
                            _peopleCardWidthUnit = (OrgChart_DAL.Enumeration.WidthUnits)Enum.Parse(typeof(OrgChart_DAL.Enumeration.WidthUnits), spItem[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidthUnit].ToString());
                        }
                        else
                        {
                            _peopleCardWidthUnit = OrgChart_DAL.Enumeration.WidthUnits.px;
                        }
                    }
                    else
                    {
                        _isPCWidthFixed = false;
                        _iPeopleCardWidth = 200;
                        _peopleCardWidthUnit = OrgChart_DAL.Enumeration.WidthUnits.px;
                    }

                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OnlinePresence] != null)
                    {
                        _bOnlinePresence = Convert.ToBoolean(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OnlinePresence]);
                    }
                    else
                    {
                        _bOnlinePresence = false;
                    }

                    // The image width is read only when the image flag field exists, even if the
                    // flag is false. A stored flag of False with width 80 gives width 80 and no
                    // image. Convert.ToInt16 returns 0 for a null width field and throws
                    // OverflowException for values above 32767.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteImage] != null)
                    {
                        _bShowMySiteImage = Convert.ToBoolean(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteImage]);
                        _iPCImageWidth = Convert.ToInt16(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardImageWidth]);
                    }
                    else
                    {
                        _bShowMySiteImage = false;
                        _iPCImageWidth = 0;
                    }

                    // Audience falls back to All when no value is stored.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.Audience] != null)
                    {
                        _eAudience = (OrgChart_DAL.Enumeration.AudienceType)Enum.Parse(typeof(OrgChart_DAL.Enumeration.AudienceType), spItem[OrgChart_DAL.Constants.ViewIndexerConstants.Audience].ToString());
                    }
                    else
                    {
                        _eAudience = OrgChart_DAL.Enumeration.AudienceType.All;
                    }

                    // Alignment falls back to Left, matching AssignDefaultOrgChartValues.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ImageAllgnment] != null)
                    {
                        _eImageAllignment = (OrgChart_DAL.Enumeration.PictureAllignment)Enum.Parse(typeof(OrgChart_DAL.Enumeration.PictureAllignment), spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ImageAllgnment].ToString());
                    }
                    else
                    {
                        _eImageAllignment = OrgChart_DAL.Enumeration.PictureAllignment.Left;
                    }

                    // The data source has to be resolved before the profile items are parsed,
                    // because ParseUserProfileItems receives _DataSource to build the field
                    // collection.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartDataSource] != null)
                    {
                        _DataSource = (OrgChart_DAL.Enumeration.UserDataSource)Enum.Parse(typeof(OrgChart_DAL.Enumeration.UserDataSource), spItem[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartDataSource].ToString());
                    }
                    else
                    {
                        _DataSource = OrgChart_DAL.Constants.GeneralConstants.DefaultDataSource;
                    }

                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.UserProfileItems] != null)
                    {
                        // The stored text is split into fields for the data source resolved just
                        // above. Empty text gives null.
                        _userProfileFields = ParseUserProfileItems(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.UserProfileItems].ToString(), _DataSource);
                    }
                    else
                    {
                        _userProfileFields = null;
                    }

                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ViewCreator] != null)
                    {
                        // Stored as text. Nothing is checked here beyond converting it to a
                        // string.
                        _strViewCreator = spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ViewCreator].ToString();
                    }
                    else
                    {
                        _strViewCreator = string.Empty;
                    }

                    // The value is turned into text before conversion, so only True or False, in
                    // any letter case, converts. Other text throws FormatException. A missing
                    // field gives true.
                    if (spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteLink] != null)
                    {
                        this._bShowMySiteLink = Convert.ToBoolean(spItem[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteLink].ToString());
                    }
                    else
                    {
                        this._bShowMySiteLink = true;
                    }
                }
                else
                {
                    // No stored item exists for this id, so every setting takes the
                    // AssignDefaultOrgChartValues value. That includes ViewId -1 and the four
                    // default profile fields.
                    AssignDefaultOrgChartValues();
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged before it is rethrown. The bare throw keeps
                // the original stack trace for callers.
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        /// <param name="lstView">SharePoint list item for a view.</param>
        internal View(SPListItem lstView)
        {
            // Maps the fields the same way as the id-based constructor but has no try/catch, so
            // parse errors reach the caller without being logged here. GetDefaultView,
            // GetAllViewsForMenu and CreateView log them in their own catch blocks.
            if (lstView != null)
            {
                if (lstView.ID > 0)
                {
                    _iViewId = lstView.ID;
                }
                else
                {
                    _iViewId = -1;
                }

                // The name gets the same character substitution as in the id-based constructor, so
                // views from either path display the same way.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ViewName] != null)
                {
                    string strViewTempName = lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ViewName].ToString();
                    if (strViewTempName.IndexOf(OrgChart_DAL.Constants.RemoteMethodConstants.ReplacingChar) != -1)
                    {
                        strViewTempName = strViewTempName.Replace(OrgChart_DAL.Constants.RemoteMethodConstants.ReplacingChar, OrgChart_DAL.Constants.RemoteMethodConstants.InvaildChar);
                    }

                    _strViewName = strViewTempName;
                }
                else
                {
                    _strViewName = string.Empty;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.DefaultView] != null)
                {
                    _bDefaultView = Convert.ToBoolean(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.DefaultView]);
                }
                else
                {
                    _bDefaultView = false;
                }

                // Enum.Parse throws for text that names no member. That exception propagates
                // straight out of this constructor.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartType] != null)
                {
                    _eOrgChartType = (OrgChart_DAL.Enumeration.OrgChartType)Enum.Parse(typeof(OrgChart_DAL.Enumeration.OrgChartType), lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartType].ToString());
                    if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartTypeValue] != null)
                    {
                        _strOrgChartTypeValue = lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartTypeValue].ToString();
                    }
                    else
                    {
                        _strOrgChartTypeValue = string.Empty;
                    }
                }
                else
                {
                    _eOrgChartType = OrgChart_DAL.Enumeration.OrgChartType.NONE;
                    _strOrgChartTypeValue = string.Empty;
                }

                // A missing depth gives -1, matching the id-based constructor.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.TreeDepth] != null)
                {
                    _iTreeDepth = Convert.ToInt32(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.TreeDepth]);
                }
                else
                {
                    _iTreeDepth = -1;
                }

                // Convert.ToBoolean returns false for a null object, so a missing flag reads as
                // not fixed without an explicit null check, and the width falls back to 200 px.
                _isPCWidthFixed = Convert.ToBoolean(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.IsPCWidthFixed]);
                if (_isPCWidthFixed)
                {
                    // Inside a fixed view, a missing width gives 200 and a missing unit gives px.
                    // Each is handled on its own.
                    if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidth] != null)
                    {
                        _iPeopleCardWidth = Convert.ToInt32(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidth]);
                    }
                    else
                    {
                        _iPeopleCardWidth = 200;
                    }


                    if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidthUnit] != null)
                    {
                        _peopleCardWidthUnit = (OrgChart_DAL.Enumeration.WidthUnits)Enum.Parse(typeof(OrgChart_DAL.Enumeration.WidthUnits), lstView[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardWidthUnit].ToString());
                    }
                    else
                    {
                        _peopleCardWidthUnit = OrgChart_DAL.Enumeration.WidthUnits.px;
                    }
                }
                else
                {
                    _isPCWidthFixed = false;
                    _iPeopleCardWidth = 200;
                    _peopleCardWidthUnit = OrgChart_DAL.Enumeration.WidthUnits.px;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OnlinePresence] != null)
                {
                    _bOnlinePresence = Convert.ToBoolean(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OnlinePresence]);
                }
                else
                {
                    _bOnlinePresence = false;
                }

                // As in the id-based constructor, the image width is read only when the flag field
                // exists. Convert.ToInt32 returns 0 for a null width field.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteImage] != null)
                {
                    _bShowMySiteImage = Convert.ToBoolean(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteImage]);
                    _iPCImageWidth = Convert.ToInt32(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.PeopleCardImageWidth]);
                }
                else
                {
                    _bShowMySiteImage = false;
                    _iPCImageWidth = 0;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.Audience] != null)
                {
                    _eAudience = (OrgChart_DAL.Enumeration.AudienceType)Enum.Parse(typeof(OrgChart_DAL.Enumeration.AudienceType), lstView[OrgChart_DAL.Constants.ViewIndexerConstants.Audience].ToString());
                }
                else
                {
                    _eAudience = OrgChart_DAL.Enumeration.AudienceType.All;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ImageAllgnment] != null)
                {
                    _eImageAllignment = (OrgChart_DAL.Enumeration.PictureAllignment)Enum.Parse(typeof(OrgChart_DAL.Enumeration.PictureAllignment), lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ImageAllgnment].ToString());
                }
                else
                {
                    _eImageAllignment = OrgChart_DAL.Enumeration.PictureAllignment.Left;
                }

                // Resolved before the profile items so that ParseUserProfileItems gets the right
                // data source.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartDataSource] != null)
                {
                    _DataSource = (OrgChart_DAL.Enumeration.UserDataSource)Enum.Parse(typeof(OrgChart_DAL.Enumeration.UserDataSource), lstView[OrgChart_DAL.Constants.ViewIndexerConstants.OrgChartDataSource].ToString());
                }
                else
                {
                    _DataSource = OrgChart_DAL.Constants.GeneralConstants.DefaultDataSource;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.UserProfileItems] != null)
                {
                    _userProfileFields = ParseUserProfileItems(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.UserProfileItems].ToString(), _DataSource);
                }
                else
                {
                    _userProfileFields = null;
                }

                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ViewCreator] != null)
                {
                    _strViewCreator = lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ViewCreator].ToString();
                }
                else
                {
                    _strViewCreator = string.Empty;
                }

                // Converted from its string form. A missing field gives true.
                if (lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteLink] != null)
                {
                    this._bShowMySiteLink = Convert.ToBoolean(lstView[OrgChart_DAL.Constants.ViewIndexerConstants.ShowMySiteLink].ToString());
                }
                else
                {
                    this._bShowMySiteLink = true;
                }
            }
            else
            {
                // A null item gives a View filled entirely with default values instead of
                // throwing.
                AssignDefaultOrgChartValues();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        public View()
        {
            // Gives a standalone View with default settings and no list item behind it.
            // GetDefaultView falls back on this when no default view is stored.
            AssignDefaultOrgChartValues();
        }

        /// <summary>
        /// Builds Select Properties array to be passed to search query.
        /// </summary>
        /// <returns>Select Properties of search query.</returns>
        public List<string> GetSelectProperties()
        {
            // Profile field names are added in collection order, then the picture URL property if
            // the image is shown. The list is not deduplicated, so a profile field that is already
            // the picture URL property appears twice.
            List<string> listOfProperties = new List<string>();
            if (_userProfileFields != null)
            {
                foreach (Field field in _userProfileFields)
                {
                    listOfProperties.Add(field.Name);
                }
            }

            // The picture property is added only when the image is shown. For example, fields Name
            // and Title with the image on give three entries, Name, Title and the PictureUrl
            // constant.
            if (_bShowMySiteImage)
            {
                listOfProperties.Add(OrgChart_DAL.Constants.ProfilePropertiesConstants.PictureUrl);
            }

            // Returns null rather than an empty list when there are no fields and no image, so
            // callers must check for null before using the result.
            if (listOfProperties.Count > 0)
            {
                return listOfProperties;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// wrapper function to get the custom userlist url
        /// </summary>
        /// <returns></returns>
        public static string CustomUserListUrl()
        {
            // Forwards to the data layer. Any failure is logged and then rethrown unchanged.
            try
            {
                return OrgChart_DAL.View.CustomUserListUrl();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Creates a new view.
        /// </summary>
        /// <param name="strViewId">Id of view.</param>
        /// <param name="strViewName">Name of view.</param>
        /// <param name="bDefault">Set to true if this is default view.</param>
        /// <param name="eOrgChartType">Type of OrgChart.</param>
        /// <param name="strOrgChartTypeValue">OrgChart type value. This value will be used if OrgChart is group based or chained type.</param>
        /// <param name="iTreeDepth">Tree depth of OrgChart.</param>
        /// <param name="bShowOnlinePresence">Set to true to show online presence.</param>
        /// <param name="bShowMySiteImage">Set to true to show MySite image.</param>
        /// <param name="eAudienceType">Type of OrgChart audience.</param>
        /// <param name="eImageAllignment">Position of image in people card i.e left or right.</param>
        /// <param name="strUserProfileItems">User profile fields required to be shown under people card.</param>
        /// <param name="strViewCreator">login name of the view creator.</param>
        /// <param name="StrViewListName">list Name</param>
        /// <param name="bPeopleCardOption">Set to true if people card width is fixed.</param>
        /// <param name="IPeopleCardWidth">People card width.</param>
        /// <param name="strPeopleCardWidthUnit">People card width unit.</param>
        /// <param name="PeopleCardImageWidth">People card image width.</param>
        /// <param name="StrDataSource">Data source of user information.</param>
        /// <param name="bShowMySiteLink">Set to true to show MySite link.</param>
        /// <returns></returns>
        public static View CreateView(
            string strViewId,
            string strViewName,
            bool bDefault,
            OrgChart_DAL.Enumeration.OrgChartType eOrgChartType,
            string strOrgChartTypeValue,
            int iTreeDepth,
            bool bShowOnlinePresence,
            bool bShowMySiteImage,
            OrgChart_DAL.Enumeration.AudienceType eAudienceType,
            OrgChart_DAL.Enumeration.PictureAllignment eImageAllignment,
            string strUserProfileItems,
            string strViewCreator,
            string StrViewListName,
            bool bPeopleCardOption,
            int IPeopleCardWidth,
            string strPeopleCardWidthUnit,
            int PeopleCardImageWidth,
            OrgChart_DAL.Enumeration.UserDataSource StrDataSource,
            bool bShowMySiteLink)
        {
            try
            {
                // The data layer creates the list item from these arguments and returns it. The
                // new View is built from that returned item, so it shows the stored values with
                // the internal constructor's fallbacks, and a null result gives a View with
                // default values.
                return new View(OrgChart_DAL.View.CreateView(strViewId, strViewName, bDefault, eOrgChartType, strOrgChartTypeValue, iTreeDepth, bShowOnlinePresence, bShowMySiteImage, eAudienceType, eImageAllignment, strUserProfileItems, strViewCreator, StrViewListName, bPeopleCardOption, IPeopleCardWidth, strPeopleCardWidthUnit, PeopleCardImageWidth, StrDataSource, bShowMySiteLink));
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Deletes a view.
        /// </summary>
        /// <param name="strViewId">Id of view to delete.</param>
        public static void DeleteView(
            string strViewId, string StrViewListName)
        {
            try
            {
                // Deletion is done entirely by the data layer. Failures are logged and rethrown,
                // so the caller still sees them.
                OrgChart_DAL.View.DeleteView(strViewId, StrViewListName);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Update a view.
        /// </summary>
        /// <param name="strViewId">Id of view to update.</param>
        /// <param name="strViewName">Name of view.</param>
        /// <param name="bDefault">Set to true if this is default view.</param>
        /// <param name="eOrgChartType">Type of OrgChart.</param>
        /// <param name="strOrgChartTypeValue">OrgChart type value. This value will be used if OrgChart is group based or chained type.</param>
        /// <param name="iTreeDepth">Tree depth of OrgChart.</param>
        /// <param name="bShowOnlinePresence">Set to true to show online presence.</param>
        /// <param name="bShowMySiteImage">Set to true to show MySite image.</param>
        /// <param name="eAudienceType">Type of OrgChart audience.</param>
        /// <param name="eImageAllignment">Position of image in people card i.e left or right.</param>
        /// <param name="strUserProfileItems">User profile fields required to be shown under people card.</param>
        /// <param name="strViewCreatorId">Login name of view creator.</param>
        public static void UpdateView(
            string strViewId,
            string strViewName,
            bool bDefault,
            OrgChart_DAL.Enumeration.OrgChartType eOrgChartType,
            string strOrgChartTypeValue,
            int iTreeDepth,
            bool bShowOnlinePresence,
            bool bShowMySiteImage,
            OrgChart_DAL.Enumeration.AudienceType eAudienceType,
            OrgChart_DAL.Enumeration.PictureAllignment eImageAllignment,
            string strUserProfileItems,
            string strViewCreatorId)
        {
        }

        /// <summary>
        /// Searches if default view is already created in database.
        /// </summary>
        /// <returns>Default view if created else a view with default values.</returns>
        public static View GetDefaultView(string StrViewListName)
        {
            View viewItem;
            try
            {
                // Returns the stored default view's list item for the named list, or null when
                // none exists.
                SPListItem lstView = OrgChart_DAL.View.GetDefaultView(StrViewListName);

                // With no stored default, the caller gets a View built from
                // AssignDefaultOrgChartValues. A View is therefore always returned unless an
                // exception occurs.
                if (lstView != null)
                {
                    viewItem = new View(lstView);
                }
                else
                {
                    viewItem = new View();
                }

                return viewItem;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }

        }

        /// <summary>
        /// Getting the View List Count
        /// </summary>
        public static int GetViewListItemCount(string StrListName)
        {
            // Has no try/catch, so a data layer exception reaches the caller without being logged
            // here.
            return OrgChart_DAL.View.GetViewListItemCount(StrListName);
        }

        /// <summary>
        /// To get all users view for View Menu.
        /// </summary>
        /// <param name="strUserId">User login name.</param>
        /// <param name="StrViewListName">List Name</param>
        /// <returns>View Menu.</returns>
        public static View[] GetAllViewsForMenu(string strUserId, string StrViewListName)
        {
            try
            {
                // Gets the view items for this user from the named list. The data layer decides
                // which items the user's menu contains.
                SPListItemCollection lstViews = OrgChart_DAL.View.GetAllViewsForMenu(strUserId, StrViewListName);
                View[] views;
                if (lstViews != null)
                {
                    // The array is sized from the collection's Count and filled in enumeration
                    // order. An empty collection gives a zero-length array, while a null
                    // collection gives a null array.
                    views = new View[lstViews.Count];

                    int i = 0;
                    foreach (SPListItem lstView in lstViews)
                    {
                        // Each item is mapped through the internal constructor, so a bad enum
                        // value in any one item stops the whole call and is logged below.
                        views[i] = new View(lstView);
                        i++;
                    }
                }
                else
                {
                    views = null;
                }

                return views;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the data layer's answer about whether the name is already used for this user in
        /// the named list. Any failure is logged and rethrown.
        /// </summary>
        public static bool CheckForDuplicateViewName(string StrViewName, string StrUserLoginName, string StrViewListName)
        {
            try
            {
                return OrgChart_DAL.View.CheckForDuplicateViewName(StrViewName, StrUserLoginName, StrViewListName);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Parses user profile field string list.
        /// </summary>
        /// <param name="StrProfileItems">List of user profile fields.</param>
        /// <returns>Array of user profile fields.</returns>
        public static FieldCollection ParseUserProfileItems(string StrProfileItems, OrgChart_DAL.Enumeration.UserDataSource datasource)
        {
            // Null or empty input gives null, not an empty collection. This is why
            // UserProfileItems can be null even when the field exists but is blank.
            if (!string.IsNullOrEmpty(StrProfileItems))
            {
                // The profile list is split on the tilde. The second string goes in the same
                // argument position as the escape value that GetIgnoreFields reads from
                // localization. The default list in AssignDefaultOrgChartValues uses this same
                // tilde format.
                return FieldCollection.CreateFieldCollectionFromPropertyNameList(StrProfileItems, "~", "!@#EscapeQM#@!", datasource);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Create dummy view object.
        /// </summary>
        /// <returns>Dummy view object.</returns>
        public static View GetViewDummy()
        {
            // Wraps the item from GetListDummy through the internal constructor. If that item is
            // null, the dummy View simply has default values.
            View viewItem = new View(OrgChart_DAL.View.GetListDummy());
            return viewItem;
        }

        /// <summary>
        /// Returns Collection of ignore fields
        /// </summary>
        /// <returns>FieldCollection</returns>
        public static FieldCollection GetIgnoreFields(OrgChart_DAL.Enumeration.UserDataSource datasource)
        {
            // The ignore list, its separator and its escape value all come from localized
            // resources. A change to those resources changes which fields are ignored.
            string StrIgnoreFields = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.CreateViewPage_IgnoreFieldList);
            string StrFieldSeparator = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.CreateViewPage_IgnoreFieldSeparator);
            string StrFieldEscape = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.CreateViewPage_IgnoreFieldEscape);

            FieldCollection ignoreFieldCollection = null;

            // With no localized list, null is returned. The IgnoreFields property turns that null
            // into an empty collection. The separator and escape values are passed on without any
            // check.
            if (!string.IsNullOrEmpty(StrIgnoreFields))
            {
                ignoreFieldCollection = FieldCollection.CreateFieldCollectionFromPropertyNameList(StrIgnoreFields, StrFieldSeparator, StrFieldEscape, datasource);
            }

            return ignoreFieldCollection;
        }

        /// <summary>
        /// returns the collection of all the views
        /// </summary>
        /// <returns></returns>
        public static SPListItemCollection GetAllViews(string ViewListName)
        {
            // Returns the raw list items without wrapping them in View objects, so callers read
            // the fields themselves.
            SPListItemCollection lstView = OrgChart_DAL.View.GetAllViews(ViewListName);
            return lstView;
        }

        /// <summary>
        /// Passes the audience through to the data layer along with the list name. The result is
        /// returned unwrapped, like the overload above.
        /// </summary>
        public static SPListItemCollection GetAllViews(string ViewListName, OrgChart_DAL.Enumeration.AudienceType audience)
        {
            SPListItemCollection lstView = OrgChart_DAL.View.GetAllViews(ViewListName, audience);
            return lstView;
        }

        /// <summary>
        /// Sets every field to its fallback value. It is used by the parameterless constructor and
        /// by both data constructors when no list item is available, so the View always has the
        /// same default settings.
        /// </summary>
        private void AssignDefaultOrgChartValues()
        {
            // -1 marks a view that has no list item.
            this._iViewId = -1;
            this._strViewName = "";
            this._bDefaultView = false;
            this._eOrgChartType = OrgChart_DAL.Enumeration.OrgChartType.NONE;
            this._strOrgChartTypeValue = string.Empty;
            // A depth of 1 here, while a loaded item missing the depth field gives -1.
            this._iTreeDepth = 1;
            this._bOnlinePresence = false;
            this._bShowMySiteImage = false;
            this._iPCImageWidth = 0;
            this._eAudience = OrgChart_DAL.Enumeration.AudienceType.All;
            this._isPCWidthFixed = false;
            // The width is not fixed, so the card uses the same 200 px that a non-fixed stored
            // view gets.
            this._iPeopleCardWidth = 200;
            this._peopleCardWidthUnit = OrgChart_DAL.Enumeration.WidthUnits.px;
            this._eImageAllignment = OrgChart_DAL.Enumeration.PictureAllignment.Left;
            // Four default field names joined by the same tilde that ParseUserProfileItems splits
            // on. The default data source constant is passed directly because _DataSource is only
            // set a few lines further down.
            this._userProfileFields = ParseUserProfileItems(
                "Name~Title~Department~MobilePhone",
                OrgChart_DAL.Constants.GeneralConstants.DefaultDataSource);
            this._strViewCreator = string.Empty;
            this._DataSource = OrgChart_DAL.Constants.GeneralConstants.DefaultDataSource;
            // Matches the true fallback that both data constructors use when the field is missing.
            this._bShowMySiteLink = true;
        }
    }
}
