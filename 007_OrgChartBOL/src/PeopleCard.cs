/*
 * Builds the HTML for one person's card in an org chart from an EmployeeNode's property values and
 * a View's display settings. GetPeopleCardHtml is the entry point. It converts the configured
 * width to pixels, picks a layout from whether profile items are configured and whether the
 * picture and presence icon are shown, and asks GetItemHtml for each piece of content. GetItemHtml
 * formats one property, with special cases for presence, picture, preferred name and work email;
 * GetPictureToolTipText and EncodeJsString supply encoded text for it. The card style passes
 * through RemoveWidthStyle and RemoveWhiteSpaces, so a width in it is dropped and, on fixed-width
 * cards, replaced by the card's own width. Each render also records an approximate height and,
 * when a connector line is requested, that line's id for the caller to read back.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using OrgChart_DAL.Enumeration;
using OrgChart_DAL.Constants;
using System.IO;

namespace OrgChart_BOL
{
    /// <summary>
    /// Marked serializable so a card can go through .NET serialization, which also needs the
    /// EmployeeNode and View field types to be serializable.
    /// </summary>
    [Serializable]
    public class PeopleCard
    {
        #region Private Members
        /// <summary>
        /// Card width as a number in the unit held by _ePeopleCardWidthUnit; GetPeopleCardHtml
        /// overwrites it with the pixel value, e.g. 200 with PX stays 200.
        /// </summary>
        private int _iPeopleCardWidth = 200;
        /// <summary>
        /// Unit for _iPeopleCardWidth. PeopleCardWidthInPixels sets it to PX for the converted
        /// units, so a second render does not multiply the width again.
        /// </summary>
        private WidthUnits _ePeopleCardWidthUnit = WidthUnits.PX;
        /// <summary>
        /// Used as both the width and the height of the picture, as the width of the picture cell,
        /// as the amount taken from the text width on fixed-width cards, and as a floor for the
        /// approximate height.
        /// </summary>
        private int _iPictureWidth = 50;
        /// <summary>
        /// Width of the presence span; on fixed-width cards with presence shown it is also taken
        /// off the user name width.
        /// </summary>
        private int _iOnlinePresenceWidth = 16;
        private EmployeeNode _Node;
        private View _ChartView;
        private bool _bIsPeopleCardWidthFixed;
        /// <summary>
        /// Set only by GetPeopleCardHtml, so it reads 0 until the first render that gets past that
        /// method's early returns.
        /// </summary>
        private int _iApproximatePCHeight;
        /// <summary>
        /// Default border style. Style replaces it, and any width declaration inside it is removed
        /// at render time.
        /// </summary>
        private String _strPeopleCardStyle = "border-right: #ADC8DD 1px solid; border-top: #ADC8DD 1px solid; border-left: #ADC8DD 1px solid; border-bottom: #ADC8DD 1px solid;";
        private String _strNameTextStyle = "font-weight:bold; background-color: #EEEEEE; color: #2D75BC;";
        private string _strPictureStyle = "width:50px; height:50px; border:0";
        /// <summary>
        /// Shown when the node's picture URL is empty.
        /// </summary>
        private String _strDefaultPictureUrl = "/_layouts/images/person.gif";
        private String _strOnlinePresenceImage = "/_layouts/images/imnhdr.gif";
        private String strLinePath = "/_layouts/images/1OrgChart/Line.gif";
        private String _strOtherTextStyle = "font-style:normal;";
        private String _strParentWebPartGuid = "";
        /// <summary>
        /// Backing field of ChildHlineId. GetPeopleCardHtml clears it on each render that reaches
        /// the end and sets it only when a horizontal line is drawn; the line image takes this
        /// value as its id.
        /// </summary>
        private string _strDivChildHlineId;
        /// <summary>
        /// Card number appended to PeopleCardId and to the line id, so two cards for the same
        /// person under one web part get different ids when their numbers differ.
        /// </summary>
        private int _iPCNumber;
        /// <summary>
        /// The Leave* flags and the margin sizes are kept in step by their setters: a false flag
        /// means a size of 0, and a true flag resets the size to 5.
        /// </summary>
        private bool _bLeaveTopMargin = true;
        private bool _bLeaveRightMargin = true;
        private int _iTopMargine = 5;
        private int _iRightMargine = 5;
        private String strLineColor = "#5183A9";
        #endregion
        #region Properties
        /// <summary>
        /// Employee whose PropertyValues supply every piece of text. The id properties read its
        /// UserGuid, so a null node makes them throw.
        /// </summary>
        public EmployeeNode Node
        {
            get { return _Node; }
        }
        /// <summary>
        /// Display settings: which profile items appear, which are ignored, the picture alignment,
        /// and whether the picture, presence and My Site link are shown.
        /// </summary>
        public View ChartView
        {
            get { return _ChartView; }
        }
        /// <summary>
        /// Raw width in WidthUnit; after GetPeopleCardHtml runs it holds pixels.
        /// </summary>
        public int Width
        {
            get { return _iPeopleCardWidth; }
            set { _iPeopleCardWidth = value; }
        }
        public int PictureWidth
        {
            get { return _iPictureWidth; }
            set { _iPictureWidth = value; }
        }
        /// <summary>
        /// When true, the card style gets an explicit width and item spans get a fixed width with
        /// an ellipsis. When false, the browser sizes the card and any width in Style is removed.
        /// </summary>
        public bool IsWidthFixed
        {
            get { return _bIsPeopleCardWidthFixed; }
            set { _bIsPeopleCardWidthFixed = value; }
        }
        public OrgChart_DAL.Enumeration.WidthUnits WidthUnit
        {
            get
            {
                return _ePeopleCardWidthUnit;
            }
            set { _ePeopleCardWidthUnit = value; }
        }
        /// <summary>
        /// Inline CSS for the card's bordered table; GetPCStyleString lowercases it and strips a
        /// width declaration before using it.
        /// </summary>
        public string Style
        {
            get { return _strPeopleCardStyle; }
            set { _strPeopleCardStyle = value; }
        }
        public string NameTextStyle
        {
            get { return _strNameTextStyle; }
            set { _strNameTextStyle = value; }
        }
        public string PictureStyle
        {
            get { return _strPictureStyle; }
            set { _strPictureStyle = value; }
        }
        public string DefaultPictureUrl
        {
            get { return _strDefaultPictureUrl; }
            set { _strDefaultPictureUrl = value; }
        }
        public string OnlinePresenceImage
        {
            get { return _strOnlinePresenceImage; }
            set { _strOnlinePresenceImage = value; }
        }

        /// <summary>
        /// Id of the card's outer table, e.g. webpartguid_PeopleCard_userguid_3.
        /// </summary>
        public string PeopleCardId
        {
            get { return _strParentWebPartGuid + "_PeopleCard_" + _Node.UserGuid + "_" + _iPCNumber; }
        }
        /// <summary>
        /// Prefix for item span ids. GetPeopleCardHtml appends a running index to it, and the
        /// presence span appends _imSpan and _im,type=smtp.
        /// </summary>
        private string PeopleCardItemBaseId
        {
            get
            {
                return _strParentWebPartGuid + "_PCSpan_" + _Node.UserGuid + "_";
            }
        }
        public string ParentWebPartGuid
        {
            get { return _strParentWebPartGuid; }
            set { _strParentWebPartGuid = value; }
        }
        public bool LeaveTopMargin
        {
            get { return _bLeaveTopMargin; }
            set
            {
                _bLeaveTopMargin = value;
                // Turning the margin off zeroes the size; turning it on restores 5 and discards
                // any custom size set through TopMargine.
                if (value == false)
                    _iTopMargine = 0;
                else
                    _iTopMargine = 5;
            }
        }
        public int TopMargine
        {
            get { return _iTopMargine; }
            set
            {
                _iTopMargine = value;
                // Zero or negative clamps to 0 and clears the flag, e.g. -3 gives 0 and
                // LeaveTopMargin false. A positive value does not set the flag back to true.
                if (value <= 0)
                {
                    _bLeaveTopMargin = false;
                    _iTopMargine = 0;
                }
            }
        }
        public bool LeaveRightMargin
        {
            get { return _bLeaveRightMargin; }
            set
            {
                _bLeaveRightMargin = value;
                // Same rule as LeaveTopMargin, applied to the spacer cell on the card's right.
                if (value == false)
                    _iRightMargine = 0;
                else
                    _iRightMargine = 5;
            }
        }
        public int RightMargine
        {
            get { return _iRightMargine; }
            set
            {
                _iRightMargine = value;
                // Same clamping as TopMargine: values at or below 0 become 0 and clear
                // LeaveRightMargin.
                if (value <= 0)
                {
                    _bLeaveRightMargin = false;
                    _iRightMargine = 0;
                }
            }
        }
        /// <summary>
        /// Estimate in pixels computed during GetPeopleCardHtml: 15 plus 13 for each text row,
        /// raised to the picture size when the picture is shown.
        /// </summary>
        public int ApproximatePeopleCardHeight
        {
            get { return _iApproximatePCHeight; }
        }
        /// <summary>
        /// Id of the horizontal line image drawn by the last render; empty when that render drew no
        /// line.
        /// </summary>
        public string ChildHlineId
        {
            get { return _strDivChildHlineId; }
            set { _strDivChildHlineId = value; }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Stores its arguments without checks. A null ChartView makes GetPeopleCardHtml return an
        /// empty string.
        /// </summary>
        public PeopleCard(EmployeeNode Node, int IPCNumber, View ChartView, string strParentWebPartGuid)
        {
            _iPCNumber = IPCNumber;
            _Node = Node;
            _ChartView = ChartView;
            _strParentWebPartGuid = strParentWebPartGuid;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Builds the card markup and, as side effects, converts Width to pixels, updates
        /// ApproximatePeopleCardHeight and sets ChildHlineId. It returns an empty string when
        /// ChartView is null, and also when no profile items are configured and the picture is
        /// hidden. Both of those returns happen before the height and the line id are updated.
        /// </summary>
        public string GetPeopleCardHtml(bool bShowHorizontalLine)
        {
            if (_ChartView == null)
            {
                return "";
            }
            // Converts only once: e.g. Width 2 with unit IN becomes 192 and the unit becomes PX,
            // so later calls keep 192.
            _iPeopleCardWidth = PeopleCardWidthInPixels(_iPeopleCardWidth, _ePeopleCardWidthUnit);
            System.Text.StringBuilder sbInnerHtml = new System.Text.StringBuilder("");
            System.Text.StringBuilder sbHtml = new System.Text.StringBuilder("");
            string imAlignment = (_ChartView.ImageAllignment == PictureAllignment.Left ? "left" : "right");
            // Height estimate in pixels: a base of 15, plus lineHeight for each text row actually
            // emitted.
            int minPCHeight = 15;
            int lineHeight = 13;
            int innerWidth;
            // With a fixed 200px card and a 50px picture the text width is 150; it is clamped to
            // at least 1 when the picture is as wide as the card. On non-fixed cards the 10 is
            // passed along, but GetItemHtml applies widths only on fixed cards.
            if (_bIsPeopleCardWidthFixed)
            {
                if (_ChartView.ShowMySiteImage)
                {
                    innerWidth = _iPeopleCardWidth - _iPictureWidth;
                    if (innerWidth <= 0) innerWidth = 1;
                }
                else
                {
                    innerWidth = _iPeopleCardWidth;
                }
            }
            else
            {
                innerWidth = 10;
            }
            // With no text items configured, the card shows only the picture, plus the presence
            // icon beside it when presence is on. Without the picture there is nothing to show.
            if (_ChartView.UserProfileItems == null || _ChartView.UserProfileItems.Count == 0)
            {
                if (_ChartView.ShowMySiteImage && _ChartView.OnlinePresence)
                {
                    // Outer table: a spacer row sized by the top margin, then the bordered card
                    // cell and a spacer cell sized by the right margin.
                    sbHtml.Append(@"<table id=""" + PeopleCardId + @""" border=""0"" CellPadding=""0"" CellSpacing=""0"" >");
                    sbHtml.Append(@"<tr><td columnspan=""2""><img src=""/_layouts/OrgChart Web Pages/images/BLANK.GIF"" height=""" + _iTopMargine + @"px""></img></td></tr>");
                    sbHtml.Append(@"<tr><td>");
                    sbHtml.Append(@"<table CellPadding=""1"" CellSpacing=""0"" style=""" + GetPCStyleString() + @""" >");
                    sbHtml.Append(@"<tr valign=""top"">");
                    // With left alignment the picture takes the first cell and the presence icon
                    // the second. With right alignment they swap, and the picture-width attribute
                    // moves with the picture.
                    sbHtml.Append(@"<td align=""left"" " + (_ChartView.ImageAllignment == PictureAllignment.Left ? "width=\"" + _iPictureWidth + "\"" : "") + ">" + (_ChartView.ImageAllignment == PictureAllignment.Left ? GetItemHtml(ProfilePropertiesConstants.PictureUrl, _iPictureWidth) : GetItemHtml(ProfilePropertiesConstants.OnlinePresence, _iOnlinePresenceWidth)) + @"</td>");
                    sbHtml.Append(@"<td align=""" + imAlignment + @""" " + (_ChartView.ImageAllignment == PictureAllignment.Left ? "" : "width=\"" + _iPictureWidth + "\"") + ">" + (_ChartView.ImageAllignment == PictureAllignment.Left ? GetItemHtml(ProfilePropertiesConstants.OnlinePresence, _iOnlinePresenceWidth) : GetItemHtml(ProfilePropertiesConstants.PictureUrl, _iPictureWidth)) + @"</td>");
                    sbHtml.Append(@"</tr></table>");
                    sbHtml.Append(@"</td><td><img src=""/_layouts/OrgChart Web Pages/images/BLANK.GIF"" width=""" + _iRightMargine + @"px""></img></td></tr>");
                    sbHtml.Append(@"</table>");
                }
                else if (_ChartView.ShowMySiteImage && !(_ChartView.OnlinePresence))
                {
                    // Same outer frame as above, but with the picture alone and no presence cell.
                    sbHtml.Append(@"<table id=""" + PeopleCardId + @""" border=""0"" CellPadding=""0"" CellSpacing=""0"" >");
                    sbHtml.Append(@"<tr><td columnspan=""2""><img src=""/_layouts/OrgChart Web Pages/images/BLANK.GIF"" height=""" + _iTopMargine + @"px""></img></td></tr>");
                    sbHtml.Append(@"<tr><td>");
                    sbHtml.Append(@"<table CellPadding=""1"" CellSpacing=""0"" style=""" + GetPCStyleString() + @""" >");
                    sbHtml.Append(@"<tr valign=""top"">");
                    sbHtml.Append(@"<td align=""left"">" + GetItemHtml(ProfilePropertiesConstants.PictureUrl, _iPictureWidth) + "</td>");
                    sbHtml.Append(@"</tr></table>");
                    sbHtml.Append(@"</td><td width=""4px""><img src=""/_layouts/OrgChart Web Pages/images/BLANK.GIF"" width=""" + _iRightMargine + @"px""></img></td></tr>");
                    sbHtml.Append(@"</table>");
                }
                else
                {
                    return "";
                }
            }
            else
            {
                // indexCounter numbers item span ids in render order; when the preferred name is
                // configured, it takes 0.
                int indexCounter = 0;
                int preferredNameIndex = -1;
                // The preferred name goes on the first row whenever it is selected, falling back to
                // other names when this person has none. It is not added in the loop below.
                if (_ChartView.UserProfileItems.Contains(ProfilePropertiesConstants.PreferredName))
                {
                    if (_ChartView.OnlinePresence)
                    {
                        // The icon and the name share a nested table so the icon keeps a fixed
                        // 16px cell to the left of the name.
                        string onlinePresenceTd = @"<table border='0' CellPadding='0' CellSpacing='0' width='100%'><tr><td valign='middle' style='padding-left:2px; width:" + _iOnlinePresenceWidth + @"px; " + _strNameTextStyle + @"' align='left'>" + GetItemHtml(ProfilePropertiesConstants.OnlinePresence, _iOnlinePresenceWidth) + "</td><td style='" + _strNameTextStyle + "'>" + GetItemHtml(ProfilePropertiesConstants.PreferredName, innerWidth, PeopleCardItemBaseId + indexCounter++) + "</td></tr></table>";
                        sbInnerHtml.Append(@"<tr><td>" + onlinePresenceTd + "</td></tr>");
                    }
                    else
                    {
                        sbInnerHtml.Append(@"<tr><td style='" + _strNameTextStyle + "'>" + GetItemHtml(ProfilePropertiesConstants.PreferredName, innerWidth, PeopleCardItemBaseId + indexCounter++) + "</td></tr>");
                    }

                    // The name row always counts as one line, because GetItemHtml returns markup
                    // for the preferred name even when every name value is empty.
                    minPCHeight += lineHeight;
                }
                // Items render in the View's order, skipping IgnoreFields and the preferred name.
                // An item whose value is empty still uses up an index but adds no row and no
                // height, so ids can skip numbers.
                foreach (Field UPItemProperty in _ChartView.UserProfileItems)
                {
                    // This records that the preferred name was configured and rendered above,
                    // which stops the stand-alone presence row from being inserted.
                    if (UPItemProperty.Name.Equals(ProfilePropertiesConstants.PreferredName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        preferredNameIndex = indexCounter;
                    }
                    if (!_ChartView.IgnoreFields.Contains(UPItemProperty.Name) && !UPItemProperty.Name.Equals(ProfilePropertiesConstants.PreferredName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string strItemId = PeopleCardItemBaseId + indexCounter++;

                        string strItemHtml = GetItemHtml(UPItemProperty.Name, innerWidth, strItemId);
                        if (!string.IsNullOrEmpty(strItemHtml))
                        {
                            sbInnerHtml.Append(@"<tr><td>" + strItemHtml + "</td></tr>");
                            minPCHeight += lineHeight;
                        }
                    }
                }
                // Otherwise presence is shown beside the preferred name; without that row, a
                // presence-only row goes at the top.
                if (preferredNameIndex == -1 && _ChartView.OnlinePresence)
                {
                    sbInnerHtml.Insert(0, @"<tr><td valign='left' style='padding-left:2px; width:12px; " + _strNameTextStyle + @"' align='left'>" + GetItemHtml(ProfilePropertiesConstants.OnlinePresence, _iOnlinePresenceWidth) + "</td></tr>");
                }
                // Inserted after the presence row, so the table opener ends up in front of it:
                // opener, presence row, item rows, closer.
                sbInnerHtml.Insert(0, @"<table border='0' CellPadding='0' CellSpacing='0' width='100%' >");
                sbInnerHtml.Append(@"</table>");
                sbHtml.Append(@"<table id='" + PeopleCardId + @"' border='0' CellPadding='0' CellSpacing='0' >");
                sbHtml.Append(@"<tr><td columnspan='2' valign='top' ><img src='/_layouts/OrgChart Web Pages/images/BLANK.GIF' height='" + _iTopMargine + @"px'></img></td></tr>");
                sbHtml.Append(@"<tr><td valign='top'>");
                sbHtml.Append(@"<table CellPadding='1' CellSpacing='0' style='" + GetPCStyleString() + @"' >");
                sbHtml.Append(@"<tr valign='top'>");
                // The picture and the text table share one row. Left alignment puts the picture
                // first; right alignment puts the text first and gives the picture cell the
                // picture width.
                if (_ChartView.ShowMySiteImage)
                {
                    sbHtml.Append(@"<td align=""left"" valign=""top"" " + (_ChartView.ImageAllignment == PictureAllignment.Left ? "width=\"" + _iPictureWidth + "\"" : "") + ">" + (_ChartView.ImageAllignment == PictureAllignment.Left ? GetItemHtml(ProfilePropertiesConstants.PictureUrl, _iPictureWidth) : sbInnerHtml.ToString()) + @"</td>");
                    sbHtml.Append(@"<td align=""" + imAlignment + @""" valign=""top"" " + (_ChartView.ImageAllignment == PictureAllignment.Left ? "" : "width=\"" + _iPictureWidth + "\"") + ">" + (_ChartView.ImageAllignment == PictureAllignment.Left ? sbInnerHtml.ToString() : GetItemHtml(ProfilePropertiesConstants.PictureUrl, _iPictureWidth)) + @"</td>");
                }
                else
                {
                    sbHtml.Append(@"<td align = ""left"" valign='top'>" + sbInnerHtml.ToString() + @"</td>");
                }
                sbHtml.Append(@"</tr></table>");
                sbHtml.Append(@"</td><td width='4px'><img src='/_layouts/OrgChart Web Pages/images/BLANK.GIF' width='" + _iRightMargine + @"px'></img></td></tr>");
                sbHtml.Append(@"</table>");
            }
            // The height If picture's height > People card height
            if (_ChartView.ShowMySiteImage)
            {
                // Example: a preferred name plus two non-empty items gives 15 + 3 × 13 = 54, which
                // beats a 50px picture, so the estimate is 54.
                _iApproximatePCHeight = (_iPictureWidth > minPCHeight ? _iPictureWidth : minPCHeight);
            }
            else
            {
                _iApproximatePCHeight = minPCHeight;
            }

            // Cleared first so a render without a line does not leave the previous line id behind.
            ChildHlineId = "";
            if (bShowHorizontalLine)
            {
                ChildHlineId = _strParentWebPartGuid + "_divChildHline_" + Node.UserGuid + "_" + _iPCNumber;
                // Wraps the card in a two-cell table whose first cell holds a 16px-wide, 2px-high
                // line image, placing the connector to the left of the card. The image id is e.g.
                // webpartguid_divChildHline_userguid_3.
                sbHtml = new StringBuilder(@"<TABLE style=""WIDTH: 16px; HEIGHT: 100%"" cellSpacing=""0"" cellPadding=""0""" +
                    @"width=""16px"" border=""0""><TR>" +
                    "\t<TD><IMG id=\"" + _strDivChildHlineId + @""" src=""" + strLinePath + @"""" +
                    @" style="" DISPLAY: inline; FONT-SIZE: 0pt; WIDTH: 16px; HEIGHT: 2px;" +
                    @""" ms_positioning=""FlowLayout""></IMG>" +
                    "\t</TD> " +
                    @"<TD>" + sbHtml.ToString() + @" </TD></TR></TABLE>");
            }
            return sbHtml.ToString();
        }

        /// <summary>
        /// Creates html string retrieving content from the passed profile property
        /// </summary>
        /// <param name="eItem">Name of the profile property</param>
        /// <param name="iWidth">Width of the confined region</param>
        private string GetItemHtml(string eItem, int iWidth)
        {
            // Passes an empty id, so an item that renders a span gets no id attribute.
            return GetItemHtml(eItem, iWidth, "");
        }
        /// <summary>
        /// Formats one property of the node by name. Presence, picture and preferred name always
        /// return markup. Work email and other properties return an empty string when the value is
        /// empty, and the caller takes that as a signal to skip the row.
        /// </summary>
        private string GetItemHtml(string eItem, int iWidth, string strItemId)
        {
            string outputHtml = "";
            string pcContent = ""; // content displayed on the PC
            string strItemIdCode = "";
            string strWidthStyle = "";
            // Lowercased on both sides of each comparison below, so the special names match
            // whatever case the caller passes.
            string itemIdentifier = eItem.ToLowerInvariant();

            if (!String.IsNullOrEmpty(strItemId))
            {
                strItemIdCode = @"id=""" + strItemId + @"""";
            }
            // Widths constrain spans only on fixed-width cards. With presence shown, the user name
            // loses 16px, e.g. 150 becomes 134.
            if (_bIsPeopleCardWidthFixed && iWidth > 0)
            {
                if (_ChartView.OnlinePresence && eItem == ProfilePropertiesConstants.UserName && iWidth > _iOnlinePresenceWidth)
                    iWidth = iWidth - _iOnlinePresenceWidth;
                strWidthStyle = "width: " + iWidth + "px; text-overflow: ellipsis; overflow: hidden; display: block;";

            }
            if (itemIdentifier == ProfilePropertiesConstants.OnlinePresence.ToLowerInvariant())
            {
                // The same email lands in two contexts, so it is HTML-encoded for the sip
                // attribute and escaped with EncodeJsString for the onload call. This branch
                // ignores strItemId.
                outputHtml = "<SPAN id=\"" + PeopleCardItemBaseId + "_imSpan\" style=\"width:" + _iOnlinePresenceWidth + "px; align:left; \"><img border=\"0\" height=12 width=12 src=\"" + _strOnlinePresenceImage + "\" sip=\"" + HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.WorkEmail]) + "\" onload=\"IMNRC_Custom('" + EncodeJsString(_Node.PropertyValues[ProfilePropertiesConstants.WorkEmail]) + "')\" name=\"imnmark\" ShowOfflinePawn=1 id=\"" + PeopleCardItemBaseId + "_im,type=smtp\"></SPAN>";
                return outputHtml;
            }
            // Renders a square image of _iPictureWidth pixels from the node's picture URL, or from
            // DefaultPictureUrl when that is empty, with GetPictureToolTipText as the title.
            if (itemIdentifier == ProfilePropertiesConstants.PictureUrl.ToLowerInvariant())
            {
                string nameForChecks;
                if (String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]) && String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.LastName]))
                {

                    if (String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.UserName]))
                    {
                        nameForChecks = _Node.PropertyValues[ProfilePropertiesConstants.AccountName];
                    }
                    else
                    {
                        nameForChecks = _Node.PropertyValues[ProfilePropertiesConstants.UserName];
                    }
                }
                else if (String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]))
                {
                    nameForChecks = _Node.PropertyValues[ProfilePropertiesConstants.LastName];
                }
                else if (String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]))
                {
                    nameForChecks = _Node.PropertyValues[ProfilePropertiesConstants.FirstName];
                }
                else
                {
                    nameForChecks = _Node.PropertyValues[ProfilePropertiesConstants.FirstName] + " " + _Node.PropertyValues[ProfilePropertiesConstants.LastName];
                }
                if (!(String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.PictureUrl])))
                {
                    pcContent = "<img style=\"height:" + _iPictureWidth + "px;width:" + _iPictureWidth + "px; border:0\" title=\"" + GetPictureToolTipText() + "\" src=\"" + HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.PictureUrl]) + "\" />";
                }
                else
                {
                    pcContent = "<img style=\"height:" + _iPictureWidth + "px;width:" + _iPictureWidth + "px; border:0\" title=\"" + GetPictureToolTipText() + "\"  src=\"" + _strDefaultPictureUrl + "\" />";
                }
                return pcContent;
            }
            // Fallback order for the shown name: preferred name, then first name plus the last
            // name if present, then user name, then account name. E.g. only FirstName Ann and
            // LastName Lee gives Ann Lee.
            if (itemIdentifier == ProfilePropertiesConstants.PreferredName.ToLowerInvariant())
            {
                if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.PreferredName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.PreferredName]))
                {
                    pcContent = _Node.PropertyValues[ProfilePropertiesConstants.PreferredName];
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.FirstName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]))
                {
                    pcContent = _Node.PropertyValues[ProfilePropertiesConstants.FirstName];
                    if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.LastName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.LastName]))
                    {
                        pcContent = pcContent + " " + _Node.PropertyValues[ProfilePropertiesConstants.LastName];
                    }
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.UserName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.UserName]))
                {
                    pcContent = _Node.PropertyValues[ProfilePropertiesConstants.UserName];
                }
                else
                {
                    pcContent = _Node.PropertyValues[ProfilePropertiesConstants.AccountName];
                }
                // The name is wrapped in an anchor either way. It gets an href only when My Site
                // links are on and the node has a Path.
                if (_ChartView.ShowMySiteLink)
                {
                    if (!String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.Path]))
                    {
                        outputHtml = "<a href=\"" + HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.Path]) + "\">" + HttpUtility.HtmlEncode(pcContent) + "</a>";
                    }
                    else
                    {
                        outputHtml = "<a>" + HttpUtility.HtmlEncode(pcContent) + "</a>";
                    }
                }
                else
                {
                    outputHtml = "<a>" + HttpUtility.HtmlEncode(pcContent) + "</a>";
                }
                return outputHtml;
            }
            // Shows the address both as a mailto link and as the span's title.
            if (itemIdentifier == ProfilePropertiesConstants.WorkEmail.ToLowerInvariant())
            {
                if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.WorkEmail) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.WorkEmail]))
                {
                    outputHtml = @"<span " + strItemIdCode + @" title=""" + HttpUtility.HtmlEncode(_Node.PropertyValues[eItem]) + @""" style=""white-space:nowrap; " + strWidthStyle + @""">" + @"<a href=""mailto:" + HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.WorkEmail]) + @""">" + HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.WorkEmail]) + "</a></span>";
                }
                else
                {
                    return string.Empty;
                }
                return outputHtml;
            }
            else
            {
                // Generic properties: the title shows the field's DisplayName and the value, e.g.
                // Department: Sales, when the View has profile items, and just the value
                // otherwise.
                if (!String.IsNullOrEmpty(_Node.PropertyValues[eItem]))
                {
                    if (_ChartView.UserProfileItems != null)
                    {
                        Field fItem = _ChartView.UserProfileItems.GetFieldByName(eItem);
                        outputHtml = @"<span " + strItemIdCode + @" title=""" + HttpUtility.HtmlEncode(fItem.DisplayName + ": " + _Node.PropertyValues[eItem]) + @""" style=""white-space:nowrap; " + strWidthStyle + @""">" + HttpUtility.HtmlEncode(_Node.PropertyValues[eItem]) + "</span>";
                    }
                    else
                    {
                        outputHtml = @"<span " + strItemIdCode + @" title=""" + HttpUtility.HtmlEncode(_Node.PropertyValues[eItem]) + @""" style=""white-space:nowrap; " + strWidthStyle + @""">" + HttpUtility.HtmlEncode(_Node.PropertyValues[eItem]) + "</span>";
                    }
                }
                else
                {
                    return string.Empty;
                }
                return outputHtml;
            }
        }

        /// <summary>
        /// Gets a string to use as the tool tip on a picture.
        /// </summary>
        /// <returns></returns>
        private string GetPictureToolTipText()
        {
            // Returns an empty string when the node has no property values.
            if (_Node == null || _Node.PropertyValues == null || _Node.PropertyValues.Count == 0)
            {
                return string.Empty;
            }

            System.Text.StringBuilder sbToolTip = new System.Text.StringBuilder(string.Empty);
            bool isFirstProperty = true;
            // With configured items, each non-empty value is encoded and joined with &#13;, the
            // character reference for a carriage return, so each value gets its own tooltip line.
            // E.g. Ann and Sales give Ann&#13;Sales. Without configured items, only the first
            // non-empty name from the list below is used.
            if (_ChartView != null && _ChartView.UserProfileItems != null && _ChartView.UserProfileItems.Count > 0)
            {
                // Loop through the selected items and display them in the order the farm administrators put them in.
                foreach (Field profileItem in _ChartView.UserProfileItems)
                {
                    if (!String.IsNullOrEmpty(_Node.PropertyValues[profileItem.Name]))
                    {
                        if (isFirstProperty)
                        {
                            sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[profileItem.Name]));
                        }
                        else
                        {
                            sbToolTip.Append("&#13;").Append(HttpUtility.HtmlEncode(_Node.PropertyValues[profileItem.Name]));
                        }
                        isFirstProperty = false;
                    }
                }
            }
            else
            {
                // If no items are specified then show the name values in order from the most specific to the least specific.
                if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.PreferredName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.PreferredName]))
                {
                    sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.PreferredName]));
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.UserName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.UserName]))
                {
                    sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.UserName]));
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.FirstName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]))
                {
                    sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.FirstName]));
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.LastName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.LastName]))
                {
                    sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.LastName]));
                }
                else if (_Node.PropertyValues.ContainsKey(ProfilePropertiesConstants.AccountName) && !String.IsNullOrEmpty(_Node.PropertyValues[ProfilePropertiesConstants.AccountName]))
                {
                    sbToolTip.Append(HttpUtility.HtmlEncode(_Node.PropertyValues[ProfilePropertiesConstants.AccountName]));
                }
            }

            return sbToolTip.ToString();
        }

        /// <summary>
        /// Escapes a value for use inside a quoted JavaScript string literal.
        /// </summary>
        private static string EncodeJsString(string value)
        {
            // Null or empty input gives an empty string.
            if (String.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == '@' || c == '.' || c == '-' || c == '_')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a stle string for the people card table that includes the width unit
        /// chosen for that people card if a fixed width is being used, or just returns the styles if 
        /// a fixed width is not being used.
        /// </summary>
        /// <returns>the style string</returns>
        private string GetPCStyleString()
        {
            // Example: on a fixed 190px card, a style of color:red; becomes color:red; width:
            // 190px;. The result is always lowercased, because RemoveWidthStyle lowercases the
            // whole string.
            if (_bIsPeopleCardWidthFixed)
            {
                // Remove any width style attribute from the style string, then append the card width.
                if (_strPeopleCardStyle.EndsWith(";"))
                {
                    return RemoveWidthStyle(_strPeopleCardStyle) + " " + GetPCWidthString();
                }
                else // no semicolon at end. Need to append one.
                {
                    return RemoveWidthStyle(_strPeopleCardStyle) + "; " + GetPCWidthString();
                }
            }
            else
            {
                return RemoveWidthStyle(_strPeopleCardStyle);
            }
        }

        /// <summary>
        /// Gets the .Net width string with unit type for this people card.
        /// </summary>
        /// <returns></returns>
        private string GetPCWidthString()
        {

            // Uses the current unit, which is PX once GetPeopleCardHtml has converted the width,
            // giving e.g. width: 190px;.
            return "width: " + _iPeopleCardWidth + GetShortWidthUnit(_ePeopleCardWidthUnit) + ";";
        }

        /// <summary>
        /// Removes the width style from a style string.
        /// </summary>
        /// <param name="strStyle"></param>
        /// <returns></returns>
        private string RemoveWidthStyle(string strStyle)
        {
            // Clean up the styles presentation so it can be parsed properly.
            strStyle = RemoveWhiteSpaces(strStyle.ToLower());

            // strSLC and strStyle are the same lowercased string, so indexes found in one apply to
            // the other. Only the first width declaration is removed. A match needs width: at the
            // start or after a space or semicolon, so names such as max-width are not matched.
            string strSLC = strStyle; // lower case style attribute string.
            string strNewStyles = "";

            // Two cases: It can be the first style attribute, or a nonfirst one.

            // If this is the first style attribute
            if (strSLC.StartsWith("width:"))
            {
                // If multiple style attributes
                if (strSLC.Contains(";"))
                {
                    int iSemiColonIndex = strSLC.IndexOf(";");

                    // Get rid of the width attribute
                    strNewStyles = strStyle.Substring(iSemiColonIndex + 1);
                }
                // Else delete the width attribute, but the whole string is it.
                else
                {
                    strNewStyles = "";
                }
            }
            else //Else is not the first attribute
            {
                // if it is preceded by a space
                if (strSLC.Contains(" width:"))
                {
                    int iSpaceWidthIndex = strSLC.IndexOf(" width:");
                    // Check if there is anything after the width attribute.
                    // If not, it is the last attribute, else it is in the middle ot the string
                    if (strSLC.IndexOf(";", iSpaceWidthIndex) >= 0)
                    {
                        int iSemiColonIndex = strSLC.IndexOf(";", iSpaceWidthIndex);
                        // Is something after, i.e in the middle
                        strNewStyles = strStyle.Substring(0, iSpaceWidthIndex) + strStyle.Substring(iSemiColonIndex + 1);
                    }
                    else
                    {
                        // Is nothing after just the style before
                        strNewStyles = strStyle.Substring(0, iSpaceWidthIndex);
                    }
                }
                // there is no space so it must be ';' preceded
                else if (strSLC.Contains(";width:"))
                {
                    int iWitdhIndex = strSLC.IndexOf(";width:") + 1;

                    if (strSLC.IndexOf(";", iWitdhIndex) >= 0)
                    {
                        int iSemiColonIndex = strSLC.IndexOf(";", iWitdhIndex);
                        // Is something after, i.e in the middle
                        strNewStyles = strStyle.Substring(0, iWitdhIndex) + strStyle.Substring(iSemiColonIndex + 1);
                    }
                    else
                    {
                        // Is nothing after - last attribute
                        strNewStyles = strStyle.Substring(0, iWitdhIndex);
                    }
                }
                // There is no width attribute 
                else
                {
                    strNewStyles = strStyle;
                }

            }
            return strNewStyles;
        }

        /// <summary>
        /// Removes extra whilespaces from a style string to make it easy to parse.
        /// </summary>
        /// <param name="strStyle"></param>
        /// <returns></returns>
        private string RemoveWhiteSpaces(string strStyle)
        {
            // Remove beginning and ending spaces.
            strStyle = strStyle.Trim();

            // Remove double spaces.
            while (strStyle.IndexOf("  ") >= 0)
                strStyle = strStyle.Replace("  ", " ");

            // Remove space space before attribute assignments. 
            while (strStyle.IndexOf(" :") >= 0)
                strStyle = strStyle.Replace(" :", ":");

            // The loops repeat because Replace works on non-overlapping pairs: a followed by three
            // spaces and :b becomes a, two spaces, :b, then a :b, and the second loop turns that
            // into a:b.
            return strStyle;
        }
        /// <summary>
        /// Converts to whole pixels with approximate CSS ratios of 96 per inch, 38 per cm, 4 per mm
        /// and 16 per pc, e.g. 5 CM gives 190, and sets the stored unit to PX for those units. PT
        /// returns the number unchanged while the unit becomes PX. PX and unknown values return the
        /// number with the unit left as it is.
        /// </summary>
        private int PeopleCardWidthInPixels(int peopleCardWidth, WidthUnits widthUnit)
        {
            switch (widthUnit)
            {
                case WidthUnits.CM:
                    _ePeopleCardWidthUnit = WidthUnits.PX;
                    return peopleCardWidth = peopleCardWidth * 38;
                case WidthUnits.IN:
                    _ePeopleCardWidthUnit = WidthUnits.PX;
                    return peopleCardWidth = peopleCardWidth * 96;
                case WidthUnits.MM:
                    _ePeopleCardWidthUnit = WidthUnits.PX;
                    return peopleCardWidth = peopleCardWidth * 4;
                case WidthUnits.PC:
                    _ePeopleCardWidthUnit = WidthUnits.PX;
                    return peopleCardWidth = peopleCardWidth * 16;
                case WidthUnits.PX:
                    return peopleCardWidth;
                case WidthUnits.PT:
                    _ePeopleCardWidthUnit = WidthUnits.PX;
                    return peopleCardWidth;
                default:
                    return peopleCardWidth;
            }
        }
        /// <summary>
        /// Maps the enum to its CSS unit suffix, using px for any other value; GetPCWidthString
        /// appends the suffix to the number.
        /// </summary>
        public static string GetShortWidthUnit(OrgChart_DAL.Enumeration.WidthUnits eWidthUnit)
        {
            switch (eWidthUnit)
            {
                case OrgChart_DAL.Enumeration.WidthUnits.CM:
                    return "cm";
                case OrgChart_DAL.Enumeration.WidthUnits.IN:
                    return "in";
                case OrgChart_DAL.Enumeration.WidthUnits.MM:
                    return "mm";
                case OrgChart_DAL.Enumeration.WidthUnits.PC:
                    return "pc";
                case OrgChart_DAL.Enumeration.WidthUnits.PX:
                    return "px";
                case OrgChart_DAL.Enumeration.WidthUnits.PT:
                    return "pt";
                default:
                    return "px";
            }
        }
        /// <summary>
        /// Builds a System.Web Unit from a number and a suffix, e.g. 200 and px give a 200-pixel
        /// Unit; Unit.Parse throws on a suffix it does not recognize.
        /// </summary>
        public static Unit MakeWidthUnit(int iWidth, string strShortWidthUnit)
        {
            return Unit.Parse(iWidth.ToString() + strShortWidthUnit);
        }
        #endregion
    }
}
