/*
 * Renders a tool pane section that lets an editor turn a user limit on or off and type a count for
 * the selected OrgChart web part, then saves those choices back to it. RenderToolPart and
 * ApplyChanges both call UpdateControlIds with the web part's ID first, so the field names written
 * into the markup match the keys later read from the posted form. RenderToolPart builds its HTML
 * with GetWidthToolPartText. When the tool pane reports an error, it refills the fields from the
 * posted form instead of from the web part. ApplyChanges and CancelChanges set the web part's
 * PropertyUpdateStatus so the web part can tell a save from a cancel.
 */
using System;
using System.Text;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace OrgChart_Webpart
{
    /// <summary>
    /// The control ID fields are only meaningful after UpdateControlIds has run for the web part
    /// currently selected in the tool pane.
    /// </summary>
    public class LimitUsersToolPart: Microsoft.SharePoint.WebPartPages.ToolPart
    {
        #region Constructor
        public LimitUsersToolPart()
        {
            this.Title = OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_LimitUser_Title);
            this.Init += new EventHandler(LimitUsersToolPart_Init);
        }
        #endregion

        #region ControlIds
        /// <summary>
        /// Each name is the web part ID plus a fixed suffix, so two org chart web parts on one page
        /// get distinct form fields; for example, ID "g_1" gives "g_1_LimitUsers_txtWidth".
        /// </summary>
        string _strBaseId;
        string _strUserTxtWidthId;
        string _strUserRadioYesId;
        string _strUserRadioNoId;
        string _strUserTableId;
        string _strUserRadioGroupName;
        #endregion

        #region Functions
        private void LimitUsersToolPart_Init(object sender, EventArgs e)
        {
        }
        protected override void RenderToolPart(System.Web.UI.HtmlTextWriter output)
        {
            
            OrgChart orgWebPart = (OrgChart)this.ParentToolPane.SelectedWebPart;

            UpdateControlIds(orgWebPart.ID);
            string strWidthValue;
            bool bLimitUser;
            
            // With no error text, the stored properties are shown; after a failed apply, the
            // values the user just posted are shown again so their input is not lost.
            if (string.IsNullOrEmpty(ParentToolPane.ErrorText))
            {
                // While limiting is off, the text box is shown empty rather than with the stored
                // count.
                strWidthValue = orgWebPart.IsLimitUserEnabled?orgWebPart.LimitUserCount:"";
                bLimitUser = orgWebPart.IsLimitUserEnabled;
            }
            else
            {
                strWidthValue = this.Page.Request.Form[_strUserTxtWidthId];
                // Any posted value other than "YesOption", including a missing field, is read as
                // No.
                bLimitUser = this.Page.Request.Form[_strUserRadioGroupName] == "YesOption" ? true : false;
            }

            string strText = GetWidthToolPartText(orgWebPart.ID, strWidthValue, bLimitUser);
            output.Write(strText);
        }

        public override void CancelChanges()
        {
            OrgChart orgWebPart = (OrgChart)this.ParentToolPane.SelectedWebPart;
            orgWebPart.PropertyUpdateStatus = OrgChart.ePropertyUpdateStatus.PropertyCancelled;
        }

        public override void ApplyChanges()
        {
            OrgChart orgWebPart = (OrgChart)this.ParentToolPane.SelectedWebPart;
            UpdateControlIds(orgWebPart.ID);
            
            // The radio group posts only the checked button's value, and anything but "YesOption"
            // disables the limit.
            orgWebPart.IsLimitUserEnabled= this.Page.Request.Form[_strUserRadioGroupName] == "YesOption" ? true : false;

            // When No is chosen, LimitUserCount keeps its earlier value and only the flag changes;
            // the posted count is stored as the raw string.
            if (orgWebPart.IsLimitUserEnabled)
            {
                orgWebPart.LimitUserCount = this.Page.Request.Form[_strUserTxtWidthId];
            }
            
            orgWebPart.PropertyUpdateStatus = OrgChart.ePropertyUpdateStatus.PropertyChanged;
        }

        private string GetWidthToolPartText(string strBaseId, string strTxtWidthValue, 
            bool bYesButton)        
        {
            // Exactly one of the two radio buttons receives the checked attribute, matching
            // bYesButton.
            string strYesButtonValue = bYesButton ? "checked=\"checked\"" : "";
            string strNoButtonValue = !bYesButton ? "checked=\"checked\"" : "";

            StringBuilder strBuilder = new StringBuilder("");
            strBuilder.Append("");
            strBuilder.Append("<div class=\"UserControlGroup\">");
            strBuilder.Append("<table id=\"" + _strUserTableId + "\"");
            strBuilder.Append("    cellspacing=\"0\" cellpadding=\"2\" ");
            strBuilder.Append("    border=\"0\" style=\"border-collapse: collapse; border-collapse: collapse;\">");
            strBuilder.Append("    <tr>");
            strBuilder.Append("        <td colspan=\"2\">");
            strBuilder.Append("            <span>" + OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_LimitUse_Heading) + "</span></td>");
            strBuilder.Append("    </tr>");
            strBuilder.Append("    <tr>");
            strBuilder.Append("        <td>");

            strBuilder.Append("            <input id=\"" + _strUserRadioYesId + "\"");
            // Both radio buttons share this group name, which is the form key that RenderToolPart
            // and ApplyChanges read.
            strBuilder.Append("                type=\"radio\" name=\"" + _strUserRadioGroupName + "\"");
            strBuilder.Append("                value=\"YesOption\" " + strYesButtonValue + " /><label for=\"" + _strUserRadioYesId + "\">"
                + OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Constants_String_Yes) + "</label></td>");
            strBuilder.Append("        <td>");

            // The count is HTML-encoded because on an error re-render it comes straight from the
            // posted form; maxlength limits browser entry to four characters.
            strBuilder.Append("            <input type=\"text\" maxlength=\"4\" size=\"5\" id=\"" + _strUserTxtWidthId + "\" value=\"" +
            Microsoft.SharePoint.Utilities.SPEncode.HtmlEncode(strTxtWidthValue) + "\"");
            strBuilder.Append("                title=\"" + OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Orgchart_FriendlyName_LimitUse_ToolTip) + "\" class=\"UserInput\" style=\"text-align: right;\"");
            // The name equals the id, so the value posts under _strUserTxtWidthId, the key the
            // Request.Form reads use.
            strBuilder.Append("                name=\"" + _strUserTxtWidthId + "\" />&nbsp;");
            strBuilder.Append("                        </td><td><label><1000</label></td>");
            strBuilder.Append("    </tr>");
            strBuilder.Append("    <tr>");
            strBuilder.Append("        <td colspan=\"2\">");
            strBuilder.Append("            <input id=\"" + _strUserRadioNoId + "\"");
            strBuilder.Append("                type=\"radio\" name=\"" + _strUserRadioGroupName + "\"");
            strBuilder.Append("                value=\"NoOption\" " + strNoButtonValue + " /><label for=\"" + _strUserRadioNoId + "\">"
                + OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.Constants_String_No) + "");
            strBuilder.Append("                    </label></td>");
            strBuilder.Append("    </tr>");
            strBuilder.Append("</table>");
            strBuilder.Append("</div>");

            return strBuilder.ToString();

        }

        /// <summary>
        /// Must be called before GetWidthToolPartText or any Request.Form lookup, since both depend
        /// on these fields.
        /// </summary>
        private void UpdateControlIds(string strBaseId)
        {
            _strBaseId = strBaseId;
            _strUserTxtWidthId = _strBaseId + "_LimitUsers_txtWidth";

            _strUserRadioYesId = _strBaseId + "_LimitUsers_RadioYes";
            _strUserRadioNoId = _strBaseId + "_LimitUsers_RadioNo";
            _strUserTableId = _strBaseId + "_LimitUsers_Table";
            _strUserRadioGroupName = _strBaseId + "_LimitUsers_RadioButton_Group";
        }
        #endregion
    }
}
