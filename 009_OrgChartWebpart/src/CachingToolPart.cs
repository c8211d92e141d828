/*
 * Provides the tool-pane section where an OrgChart web part's caching is turned on or off, given
 * an expiry unit, and set to cache its default view or not. RenderToolPart and ApplyChanges both
 * start by deriving every HTML id and form-field name from the web part's ID through
 * UpdateControlIds, so the names written into the markup match the names read back from
 * Page.Request.Form on postback. ApplyChanges saves the posted choices onto the web part. It then
 * reconciles the HttpRuntime.Cache entries already stored for that web part, either removing them
 * or re-inserting them with a new absolute expiry.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using OrgChart_DAL.Enumeration;
using OrgChart_DAL.Constants;
using OrgChart_BOL;
using OrgChart_DAL;

namespace OrgChart_Webpart
{
	/// <summary>
	/// Custom Tool Part
	/// </summary>
    public class CachingToolPart : ToolPart
    {
        #region Fields - Private

        /// <summary>
        /// These hold names derived from the selected web part's ID and stay null until
        /// UpdateControlIds runs, so each entry point calls it before building or reading the form.
        /// </summary>
        private string _strBaseId;
        private string _strCacheRadioYesId;
        private string _strCacheRadioNoId;
        private string _strCacheDdlUnitsId;
        private string _strCacheTableId;
        private string _strCacheRadioGroupName;
        private string _strCacheDefaultView;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Custom Toolpart Constructor
        /// </summary>
        public CachingToolPart()
        {
            this.Title = Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_Cache_Title);
            Init += CachingToolPart_Init;
        }

        #endregion

        #region Methods - Protected

        /// <summary>
        /// Rendering Toolpart
        /// </summary>
        /// <param name="output"></param>
        protected override void RenderToolPart(HtmlTextWriter output)
        {
            // The tool pane's selected web part must be an OrgChart, or this cast throws
            // InvalidCastException.
            OrgChart wp = (OrgChart)ParentToolPane.SelectedWebPart;
            UpdateControlIds(wp.ID);
            Boolean bIscachingRequired;
            CacheTimeUnit enumCacheTimeUnit;
            Boolean bIscacheDefaultView;
            // With no tool-pane error the stored web part properties are shown; after a failed
            // apply, the user's posted values are shown again so their choices are not lost.
            if (String.IsNullOrEmpty(ParentToolPane.ErrorText))
            {
                bIscachingRequired = wp.bIsCahingRequired;
                // When caching is off the form falls back to Hourly with the default-view box
                // unchecked, whatever the web part has stored.
                enumCacheTimeUnit = wp.bIsCahingRequired ? wp.CacheTimeUnit : CacheTimeUnit.Hourly;
                bIscacheDefaultView = wp.bIsCahingRequired ? wp.bCacheDefaultView : false;
            }
            else
            {
                bIscachingRequired = Page.Request.Form[_strCacheRadioGroupName] == "YesOption";
                enumCacheTimeUnit = (CacheTimeUnit)Enum.Parse(typeof(CacheTimeUnit), Page.Request.Form[_strCacheDdlUnitsId]);
                // Browsers post a checkbox only when it is checked, so an unchecked box reads as
                // null here and yields false.
                bIscacheDefaultView = Page.Request.Form[_strCacheDefaultView] == "CacheDefault";
            }
            // Despite its name, GetWidthToolPartText returns the caching form markup.
            string strHtml = GetWidthToolPartText(wp.ID, enumCacheTimeUnit, bIscacheDefaultView, bIscachingRequired);
            output.Write(strHtml);
        }

        /// <summary>
        /// Cancel changes for Toolpart
        /// </summary>
        public override void CancelChanges()
        {
            OrgChart wp = (OrgChart)ParentToolPane.SelectedWebPart;
            // Only the status flag is set here; no property values are reset.
            wp.PropertyUpdateStatus = OrgChart.ePropertyUpdateStatus.PropertyCancelled;
        }

        /// <summary>
        /// To apply changes for Toolpart
        /// </summary>
        public override void ApplyChanges()
        {
            OrgChart wp = (OrgChart)ParentToolPane.SelectedWebPart;
            String strBaseId = wp.ID;
            UpdateControlIds(strBaseId);
            // The radio group posts "YesOption" or "NoOption", so any other or missing value means
            // caching is off.
            wp.bIsCahingRequired = Page.Request.Form[_strCacheRadioGroupName] == "YesOption";
            Hashtable CacheTable=new Hashtable();
            // Cache entries for this web part are copied into a separate table first, so the loops
            // below change HttpRuntime.Cache while enumerating that table and not the cache
            // itself.
            GetCacheTable(wp.ID, ref CacheTable);
            if (wp.bIsCahingRequired)
            {
                wp.bCacheDefaultView = Page.Request.Form[_strCacheDefaultView] == "CacheDefault";
                CacheTimeUnit enumCacheTimeUnit = (CacheTimeUnit)Enum.Parse(typeof(CacheTimeUnit), Page.Request.Form[_strCacheDdlUnitsId]);
                Boolean bIsChngTime;
                // This compares against the stored unit before the next line overwrites it;
                // reversing the two lines would make bIsChngTime always false.
                bIsChngTime=wp.CacheTimeUnit.Equals(enumCacheTimeUnit)?false:true;
                wp.CacheTimeUnit = enumCacheTimeUnit;
                // When the default view is cached, all-views entries for this web part are
                // dropped, and the remaining entries get a new expiry only if the unit changed.
                if (wp.bCacheDefaultView)
                {
                    foreach(String key in CacheTable.Keys)
                    {
                        if (key.StartsWith(ChartCacheVariables.StrCacheAllViews + "_" + wp.ID))
                        {
                            HttpRuntime.Cache.Remove(key);
                        }
                        else if(bIsChngTime)
                        {
                            UpdateCache(key, wp.ID, enumCacheTimeUnit);
                        }
                    }
                }
                else if (bIsChngTime)
                {
                   foreach(String key in CacheTable.Keys)
                   {
                    UpdateCache(key, wp.ID, enumCacheTimeUnit);
                   }                   
                }
            }
            else
            {
                // Turning caching off removes every collected entry for this web part, whichever
                // prefix matched.
                foreach(String key in CacheTable.Keys)
                {
                        HttpRuntime.Cache.Remove(key);
                }
            }
            // This runs on all three branches, so the web part is always marked changed after an
            // apply.
            wp.PropertyUpdateStatus = OrgChart.ePropertyUpdateStatus.PropertyChanged;
        }
        #endregion

        #region Methods - Private

        /// <summary>
        /// Init event handler for Toolpart
        /// </summary>
        private void CachingToolPart_Init(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Get caching ToolPart HTML
        /// </summary>
        /// <param name="strBaseId"></param>
        /// <param name="strCacheDdlUnitsValue"></param>
        /// <param name="bIscacheDefaultView"></param>
        /// <param name="bYesButton"></param>
        /// <returns></returns>
        private string GetWidthToolPartText(string strBaseId, CacheTimeUnit strCacheDdlUnitsValue, Boolean bIscacheDefaultView,Boolean bYesButton)
        {
            // Each flag becomes either a checked attribute or an empty string that is spliced into
            // the matching input tag.
            string strYesChecked = bYesButton ? "checked=\"checked\"" : "";
            string strNOChecked = !bYesButton ? "checked=\"checked\"" : "";
            string strIscacheDefaultChecked = bIscacheDefaultView ? "checked=\"checked\"" : "";
            StringBuilder htmlSb = new StringBuilder("");
            htmlSb.Append("");
            htmlSb.Append("<div class=\"UserControlGroup\">");
            htmlSb.Append("<table id=\"" + _strCacheTableId + "\"");
            htmlSb.Append("    cellspacing=\"0\" cellpadding=\"2\" ");
            htmlSb.Append("    border=\"0\" style=\"border-collapse: collapse; border-collapse: collapse;\">");
            htmlSb.Append("    <tr>");
            htmlSb.Append("        <td colspan=\"2\">");
            htmlSb.Append("            <span>" + Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_Cache_Heading) + "</span></td>");
            htmlSb.Append("    </tr>");
            htmlSb.Append("    <tr>");
            htmlSb.Append("        <td>");
            htmlSb.Append("            <input id=\"" + _strCacheRadioYesId + "\"");
            htmlSb.Append("                type=\"radio\" name=\"" + _strCacheRadioGroupName + "\"");
            htmlSb.Append("                value=\"YesOption\" " + strYesChecked + "/><label for=\"" + _strCacheRadioYesId + "\">" + Localization.GetValue(LocalizationKeys.Constants_String_Yes) + "</label></td>");
            htmlSb.Append("        <td>");
            htmlSb.Append("            <input type=\"text\" maxlength=\"4\" size=\"5\"");
            htmlSb.Append("            <label for=\"" + _strCacheDdlUnitsId + "\"");
            htmlSb.Append("                    style='display: none;'></label>");
            htmlSb.Append("            <select name=\"" + _strCacheDdlUnitsId + "\" ");
            htmlSb.Append("                            id=\"" + _strCacheDdlUnitsId + "\">");
            // Option values are the enum member names, such as "Hourly", so Enum.Parse in
            // ApplyChanges and RenderToolPart can turn the posted value back into a CacheTimeUnit.
            htmlSb.Append("                            <option " + GetOptionSelectedText(strCacheDdlUnitsValue, CacheTimeUnit.Hourly) + " value=\"" + CacheTimeUnit.Hourly + "\">" + Localization.GetValue(LocalizationKeys.Enum_CacheTimeUnit_Hourly) + "</option>");
            htmlSb.Append("                            <option " + GetOptionSelectedText(strCacheDdlUnitsValue, CacheTimeUnit.Daily) + " value=\"" + CacheTimeUnit.Daily + "\">" + Localization.GetValue(LocalizationKeys.Enum_CacheTimeUnit_Daily) + "</option>");
            htmlSb.Append("                            <option " + GetOptionSelectedText(strCacheDdlUnitsValue, CacheTimeUnit.Weekly) + " value=\"" + CacheTimeUnit.Weekly + "\">" + Localization.GetValue(LocalizationKeys.Enum_CacheTimeUnit_Weekly) + "</option>");
            htmlSb.Append("                            <option " + GetOptionSelectedText(strCacheDdlUnitsValue, CacheTimeUnit.Monthly) + " value=\"" + CacheTimeUnit.Monthly + "\">" + Localization.GetValue(LocalizationKeys.Enum_CacheTimeUnit_Monthly) + "</option>");
            htmlSb.Append("                        </select></td>");
            htmlSb.Append("    </tr>");
            htmlSb.Append("    <tr>");
            htmlSb.Append("        <td colspan=\"2\">");
            htmlSb.Append("            <input id=\"" + _strCacheRadioNoId + "\"");
            htmlSb.Append("                type=\"radio\" name=\"" + _strCacheRadioGroupName + "\"");
            htmlSb.Append("                value=\"NoOption\" " + strNOChecked + "/><label for=\"" + _strCacheRadioNoId + "\">" + Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_Cache_NoDescription) + "");
            htmlSb.Append("                    </label></td>");
            htmlSb.Append("    </tr>");
            htmlSb.Append("    <tr>");
            htmlSb.Append("        <td colspan=\"2\">");
            htmlSb.Append("            <input id=\"" + _strCacheDefaultView + "\"");
            htmlSb.Append("                type=\"checkbox\" name=\"" + _strCacheDefaultView + "\"");
            htmlSb.Append("                value=\"CacheDefault\"" + strIscacheDefaultChecked + "/><label for=\"" + _strCacheDefaultView + "\">" + Localization.GetValue(LocalizationKeys.Orgchart_FriendlyName_Cache_Default) + "</label></td>");
            htmlSb.Append("    </tr>");
            htmlSb.Append("</table>");
            htmlSb.Append("</div>");
            return htmlSb.ToString();
        }

        /// <summary>
        /// Update control Ids
        /// </summary>
        /// <param name="strBaseId"></param>
        private void UpdateControlIds(string strBaseId)
        {
            // For example, a base ID of "WebPart1" gives "WebPart1_Cache_RadioYes",
            // "WebPart1_Cache_AllViews" and the group name "WebPart1RadioButton_Group", which has
            // no underscore before RadioButton.
            _strBaseId = strBaseId;
            _strCacheRadioYesId = _strBaseId + "_Cache_RadioYes";
            _strCacheRadioNoId = _strBaseId + "_Cache_RadioNo";
            _strCacheDdlUnitsId = _strBaseId + "_Cache_DdlUnits";
            _strCacheDefaultView=_strBaseId+"_Cache_AllViews";
            _strCacheTableId = _strBaseId + "_Cache_Table";
            _strCacheRadioGroupName = _strBaseId + "RadioButton_Group";
        }

        /// <summary>
        /// Get cached option selected text
        /// </summary>
        /// <param name="strCacheDdlUnitsValue"></param>
        /// <param name="eCatchTimeUnit"></param>
        /// <returns></returns>
        private string GetOptionSelectedText(CacheTimeUnit strCacheDdlUnitsValue, CacheTimeUnit eCatchTimeUnit)
        {
            // Members are matched by name, so Daily against Daily returns the selected attribute
            // and Daily against Weekly returns an empty string.
            if (strCacheDdlUnitsValue.ToString() == eCatchTimeUnit.ToString())
            {
                return "selected=\"selected\"";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Update cache
        /// </summary>
        /// <param name="StrKey">Cache Key</param>
        /// <param name="WpId">Webpart id</param>
        /// <param name="enumCacheTimeUnit"></param>
        private void UpdateCache(String StrKey,String WpId,CacheTimeUnit enumCacheTimeUnit)
        {
           // This checks the key with Contains, while GetCacheTable uses StartsWith; both branches
           // do the same re-insert, and a key that matches neither prefix is left unchanged.
           if(StrKey.Contains(ChartCacheVariables.StrCacheDefaultView+"_"+WpId))
           {
               Chart oCache = (Chart)HttpRuntime.Cache.Get(StrKey);
               HttpRuntime.Cache.Remove(StrKey);
               // Removing the entry and inserting it again restarts its absolute expiry from now,
               // using the hour count for the new unit; TimeSpan.Zero turns off sliding
               // expiration.
               HttpRuntime.Cache.Insert(StrKey, oCache, null, DateTime.Now.AddHours(ChartCacheVariables.ConvertCacheUnitToHours(enumCacheTimeUnit)), TimeSpan.Zero);
           }
           else if(StrKey.Contains(ChartCacheVariables.StrCacheAllViews+"_"+WpId))
           {
               Chart oCache = (Chart)HttpRuntime.Cache.Get(StrKey);
               HttpRuntime.Cache.Remove(StrKey);
               HttpRuntime.Cache.Insert(StrKey, oCache, null, DateTime.Now.AddHours(ChartCacheVariables.ConvertCacheUnitToHours(enumCacheTimeUnit)), TimeSpan.Zero);
           }
        }
        /// <summary>
        /// To get cached data against a Web Part
        /// </summary>
        /// <param name="WpId"></param>
        /// <param name="CacheTable"></param>
      private void GetCacheTable(String WpId,ref Hashtable CacheTable)
      {
          // This walks every item in the application cache, not only this web part's entries, and
          // keeps only keys that start with one of the two prefixes followed by this ID.
          System.Collections.IDictionaryEnumerator  Wp=HttpRuntime.Cache.GetEnumerator();
          string Key=string.Empty;
          while(Wp!=null&&Wp.MoveNext())
          {
              Key=Wp.Key.ToString();
              // The else-if adds each key at most once, and since cache keys are unique,
              // Hashtable.Add meets no duplicates.
              if(Key.StartsWith(ChartCacheVariables.StrCacheDefaultView+"_"+WpId))
              {
                  CacheTable.Add(Key,Wp.Value);
              }
              else if(Key.StartsWith(ChartCacheVariables.StrCacheAllViews+"_"+WpId))
              {
                  CacheTable.Add(Wp.Key.ToString(), Wp.Value);
              }
          }
      }

        #endregion
    }
}
