/*
 * Shows either a small toolbar table or a click script on a Register button, depending on a trial
 * date read through RegistryOperations.ReadRegistry. CreateChildControls makes the button and then
 * calls BuildMenuItems. BuildMenuItems parses the date with GetDateFromText and, unless that date
 * is after today, attaches a popup call that points at the licensing page URL. Separately, the
 * PreRender handler wired in the constructor adds script and stylesheet links as child controls.
 * RenderWebPart renders all children and turns a rendering exception into an encoded message.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Web;
using System.Runtime;
using System.Threading;
using System.Xml.Serialization;
using OrgChart_DAL;

namespace OrgChart_Webpart
{
    [System.Xml.Serialization.XmlRoot(Namespace="OrgChart_Webpart")]
    public class LicensingTest  : WebPart
    {
        ScriptLink sl1;
        ScriptLink sl2;
        ScriptLink sl3;

        CssLink cl;
        CssLink c2;

        Table _tblMain = null;
        HiddenField hidden;
        TextBox txt;

        Button btn;

        public LicensingTest()
        {
            // The handler is attached here so that the links are added again during PreRender on
            // every request.
            PreRender += new EventHandler(LicensingTest_PreRender);
        }

        void LicensingTest_PreRender(object sender, EventArgs e)
        {
            sl1 = new ScriptLink();
            sl1.Language = "javascript";
            // The path uses the UI culture's LCID as a folder name. sl2 and sl3 use the same
            // folder as sl1.
            sl1.AppRelativeTemplateSourceDirectory=("/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/");
            sl1.Name = "owsbrows.js";

                
                sl2 = new ScriptLink();
                sl2.AppRelativeTemplateSourceDirectory=("/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/");
                sl2.Language = "javascript";
                sl2.Name = "ows.js";


                sl3 = new ScriptLink();
                sl3.AppRelativeTemplateSourceDirectory=("/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "/");
                sl3.Language = "javascript";
                sl3.Name = "test.js";


                // The culture folder also prefixes the stylesheet path; for LCID 1033 it gives
                // "/_layouts/1033//styles/ows.css".
                cl = new CssLink();
                cl.DefaultUrl=("/_layouts/" + Thread.CurrentThread.CurrentUICulture.LCID + "//styles/ows.css");

                c2 = new CssLink();
                // The second stylesheet follows the current web's theme, and the same theme URL is
                // also written straight into the response.
                c2.DefaultUrl = (Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(this.Context).ThemeCssUrl);
                Page.Response.Write(Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(this.Context).ThemeCssUrl);

          // ASP.NET ensures child controls exist before PreRender, so these links are added after
          // the button and any toolbar table.
          this.Controls.Add(sl1);
          this.Controls.Add(sl2);
          this.Controls.Add(sl3);
          this.Controls.Add(cl);
          this.Controls.Add(c2);

        }
        protected override void CreateChildControls()
        {
         // btn must exist before BuildMenuItems runs, because ShowRegistrationMessage sets its
         // onclick attribute.
         btn =new Button();
         btn.Text = "Register";
         this.Controls.Add(btn);

         BuildMenuItems();
        }

        protected void LicensingTest_Hidden(object sender, EventArgs e)
        {
            
        }


        protected override void RenderWebPart(System.Web.UI.HtmlTextWriter output)
        {
         // Only the HTML-encoded message of an exception raised while rendering children is
         // written, in place of the rest of the output.
         try
         {
            this.RenderChildren(output);
         }
         catch (Exception ex)
         {
            output.WriteLine(Microsoft.SharePoint.Utilities.SPEncode.HtmlEncode(ex.Message));
         }
        }
      /// <summary>
      /// Three paths lead to the registration script: ReadRegistry returning false, an empty trial
      /// time, or a parsed date on or before today. Only a date strictly after today adds the
      /// toolbar table. Any exception is written to the response as text.
      /// </summary>
      private void BuildMenuItems()
      {
         string strTrial = string.Empty;
         string strTrialTime = string.Empty;
         try
         {
            
               if (RegistryOperations.ReadRegistry(ref strTrialTime, ref strTrial))
               {
                  if (strTrialTime != string.Empty)
                  {
                     DateTime dtTime = GetDateFromText(strTrialTime);
                     // GetDateFromText returns today's date when parsing fails, and today is not
                     // greater than today, so an unparsable value takes the registration branch.
                     if (dtTime > DateTime.Today)
                     {
                        _tblMain = new Table();
                        _tblMain.CssClass = "ms-menutoolbar";
                        _tblMain.Width = Unit.Point(100);

                        TableRow tr = new TableRow();
                        TableCell td = new TableCell();
                        td.Text = "Melderel";
                        tr.Cells.Add(td);
                        _tblMain.Rows.Add(tr);
                        this.Controls.Add(_tblMain);
                     }
                     else
                     {
                        ShowRegistrationMessage(strTrial);
                     }
                  }
                  else
                  {
                     ShowRegistrationMessage(strTrial);
                  }
               }
               else
               {
                  ShowRegistrationMessage(strTrial);
               }
            

         }
         catch (Exception ex)
         {
            Page.Response.Write(ex.ToString());
         }
      }
   void ShowRegistrationMessage(string StrTrial)
      {
         // The URL is encoded as a script string literal so it can sit inside the single quotes of
         // the onclick code; returning OpenPopUp's result lets a false value stop the button's
         // postback.
         string strPath = GetLicencingPageUrl();

         btn.Attributes.Add("onclick", "return OpenPopUp('" + Microsoft.SharePoint.Utilities.SPHttpUtility.EcmaScriptStringLiteralEncode(strPath) + "');");
      }
      /// <summary>
      /// Expects month/day/year separated by slashes, with the day taken between the first and last
      /// slash. Example: "10/20/30" gives strM "10", strD "20" and strY "30", so new DateTime(30,
      /// 10, 20). Empty input, a single slash or no slash, or numbers the DateTime constructor
      /// rejects all end at today's date.
      /// </summary>
      DateTime GetDateFromText(string strTime)
      {
         DateTime dt;
         if (strTime != "")
         {
            try
            {
               string strM;
               string strD;
               string strY;

               string strDate = strTime;

               strM = strDate.Substring(0, strDate.IndexOf("/"));
               strD = strDate.Substring(strDate.IndexOf("/") + 1, strDate.LastIndexOf("/") - (strDate.IndexOf("/") + 1));
               strY = strDate.Substring(strDate.LastIndexOf("/") + 1);

               dt = new DateTime(Convert.ToInt32(strY), Convert.ToInt32(strM), Convert.ToInt32(strD));



               return dt;
            }
            catch
            {

            }
         }
         return System.DateTime.Now.Date;
      }
      string GetLicencingPageUrl()
      {
         // Source carries the URL-encoded address of the current request, so the full address,
         // query string included, travels as one parameter value.
         return Microsoft.SharePoint.SPContext.Current.Web.Url + "/_layouts/OrgChart Web Pages/OrgChart_Licensing.aspx?Source=" + HttpUtility.UrlEncode(Page.Request.Url.ToString());
      }
    }
}
