/*
 * Builds the controls for one cell of a people grid, chosen by the control name passed to the
 * constructor; names it doesn't know add nothing. Each cell's controls are filled later by
 * DataBinding handlers that read the row's DataRowView for AccountName, work email, preferred name
 * and picture URL. Links point back to the page in _url with Source and email query values. Only
 * the three-argument constructor sets _url, and the cases that build links read it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Data;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik.WebParts
{
    #region CustomGridViewTemplate

    internal class CustomGridViewTemplate : ITemplate
    {
        /// <summary>
        /// Read once, when the template is constructed; it is empty when there is no SharePoint
        /// context, so the fallback picture path then starts at the server root.
        /// </summary>
        string webUrl = Microsoft.SharePoint.SPContext.Current == null ? "" : Microsoft.SharePoint.SPContext.Current.Web.Url;
        private string _controlName;
        private Uri _url;
        /// <summary>
        /// Written unchanged as the Source query value of every profile link.
        /// </summary>
        private int _source;

        internal CustomGridViewTemplate(string controlName)
        {
            _controlName = controlName;
        }
        internal CustomGridViewTemplate(string controlName, Uri url, int source)
        {
            _url = url;
            _controlName = controlName;
            _source = source;
        }

        public void InstantiateIn(Control container)
        {
            switch (_controlName)
            {
                case "HyperLink":
                    HyperLink hypLinkContent = new HyperLink();
                    hypLinkContent.CssClass = "cc-oc-PCTitle";
                    hypLinkContent.DataBinding += new EventHandler(hypLinkField_DataBinding);
                    container.Controls.Add(hypLinkContent);
                    break;
                // hypLinkField2_DataBinding reaches the image as link.Controls[0], so the image
                // must stay the link's first and only child.
                case "Image":
                    Image imgPicture = new Image();
                    imgPicture.CssClass = "cc-oc-ProfileImage";
                    imgPicture.ID = "imgProfilePicture";

                    HyperLink hypLinkImg = new HyperLink();
                    hypLinkImg.CssClass = "cc-oc-ProfileImageLink";
                    hypLinkImg.DataBinding += new EventHandler(hypLinkField2_DataBinding);
                    hypLinkImg.Controls.Add(imgPicture);
                    container.Controls.Add(hypLinkImg);
                    break;
                // hypLinkField1_DataBinding takes the div's Controls[2] as the link, so the order
                // label, space, link must be kept.
                case "OPandName":
                    HtmlGenericControl commonDiv = new HtmlGenericControl("div");
                    commonDiv.Attributes.Add("style","white-space:nowrap");
                    commonDiv.DataBinding += new EventHandler(hypLinkField1_DataBinding);

                    Label lblOnline = new Label();
                    lblOnline.ID = "lblOPField";
                    commonDiv.Controls.Add(lblOnline);

                    Label lblSpace = new Label();
                    lblSpace.EnableViewState = false;
                    lblSpace.Text = " ";
                    commonDiv.Controls.Add(lblSpace);

                    HyperLink hypLink = new HyperLink();
                    hypLink.CssClass = "cc-oc-PCTitle";
                    hypLink.DataBinding += new EventHandler(hypLinkField_DataBinding);
                    commonDiv.Controls.Add(hypLink);

                    container.Controls.Add(commonDiv);
                    break;

                case "OPOnly":
                    Label lblOnline1 = new Label();
                    lblOnline1.ID = "lblOPField";
                    container.Controls.Add(lblOnline1);
                    break;

                // Returning false from onclick stops the "#" link from navigating after selectAll1
                // runs.
                case "CheckBoxSelectAll":
                    HyperLink linkTemplate1 = new HyperLink();
                    Image img1 = new Image();
                    img1.ID = "ccimgSelectAll";

                    img1.ImageUrl = "~/_layouts/images/unchecka.gif";
                    linkTemplate1.NavigateUrl = "#";
                    img1.Attributes.Add("onclick", "selectAll1(this);return false;");
                    linkTemplate1.Controls.Add(img1);
                    container.Controls.Add(linkTemplate1);
                    break;

                case "CheckBox":
                    CheckBox chkBoxTemplate = new CheckBox();
                    chkBoxTemplate.ID = "chkColumn";
                    container.Controls.Add(chkBoxTemplate);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Requires the row's naming container to be an SPGridViewRow bound to a DataRow. A
        /// database null comes back as DBNull, which is not null, so such a value passes these
        /// checks and becomes an empty string. If mail or name is null, the link is left without
        /// URL and text.
        /// </summary>
        private void hypLinkField_DataBinding(Object sender, EventArgs e)
        {
            var link = (HyperLink)sender;
            var data = (DataRowView)((GridViewRow)((SPGridViewRow)(link.NamingContainer))).DataItem;

            if (data["AccountName"] != null)
            {
                string mail = null;
                string displayName = null;

                if (data[Constants.PropertyNameWorkEmail] != null)
                {
                    mail = data[Constants.PropertyNameWorkEmail].ToString();
                }
                if (data[Constants.PropertyNamePreferredName] != null)
                {
                    displayName = data[Constants.PropertyNamePreferredName].ToString();
                }

                if (mail != null && displayName != null)
                {
                    // For example, a page URL with source 2 and mail "a b@c" gives
                    // page?Source=2&email=a+b%40c.
                    string url = Utilities.GetUrlWithoutQS(_url.ToString());
                    // The link reopens the same page with only Source and the encoded email as query
                    // values; any earlier query string is dropped first.
                    link.NavigateUrl = string.Concat(url, "?Source=", _source, "&email=", HttpUtility.UrlEncode(mail));
                    // HyperLink.Text is rendered as markup, so the name is encoded here.
                    link.Text = HttpUtility.HtmlEncode(displayName);
                }
            }
        }
        /// <summary>
        /// Bound to the div, not the link. ASP.NET raises a parent's DataBinding before its
        /// children's, so the link's own hypLinkField_DataBinding runs afterwards and sets the link
        /// text. Whenever that handler writes a URL, its URL replaces the one set here.
        /// </summary>
        private void hypLinkField1_DataBinding(Object sender, EventArgs e)
        {
            var commonDiv = (HtmlGenericControl)sender;
            var link = ((HyperLink)commonDiv.Controls[2]);
            var data = (DataRowView)((GridViewRow)((SPGridViewRow)(link.NamingContainer))).DataItem;

            if (data["AccountName"] != null)
            {
                string mail = null;
                string displayName = null;

                if (data[Constants.PropertyNameWorkEmail] != null)
                {
                    mail = data[Constants.PropertyNameWorkEmail].ToString();
                }
                if (data[Constants.PropertyNamePreferredName] != null)
                {
                    displayName = data[Constants.PropertyNamePreferredName].ToString();
                }

                if (mail != null && displayName != null)
                {
                    string url = Utilities.GetUrlWithoutQS(_url.ToString());
                    link.NavigateUrl = string.Concat(url, "?Source=", _source, "&email=", mail);
                }
            }

        }

        private void hypLinkField2_DataBinding(Object sender, EventArgs e)
        {
            var link = (HyperLink)sender;
            var data = (DataRowView)((GridViewRow)((SPGridViewRow)(link.NamingContainer))).DataItem;
            var img = (Image)link.Controls[0];
            // An empty or DBNull picture value falls back to no_pic.gif under webUrl. This runs
            // before the AccountName check, so every row gets an image URL.
            img.ImageUrl = string.IsNullOrEmpty(data[Constants.PropertyNamePictureUrl].ToString()) ? webUrl + "/_layouts/images/CysaVik/no_pic.gif" : data[Constants.PropertyNamePictureUrl].ToString();

            if (data["AccountName"] != null)
            {
                string mail = null;
                string displayName = null;

                if (data[Constants.PropertyNameWorkEmail] != null)
                {
                    mail = data[Constants.PropertyNameWorkEmail].ToString();
                }
                if (data[Constants.PropertyNamePreferredName] != null)
                {
                    displayName = data[Constants.PropertyNamePreferredName].ToString();
                }

                // Only the link target depends on mail and name; the image was already set above
                // either way.
                if (mail != null && displayName != null)
                {
                    string url = Utilities.GetUrlWithoutQS(_url.ToString());
                    link.NavigateUrl = string.Concat(url, "?Source=", _source, "&email=", mail);
                }
            }
        }
    }

    #endregion
}
