/*
 * Code-behind whose load handler does nothing; it only pairs the page class with the form declared
 * in its designer part.
 */
using System;
#region using
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using OrgChart_BOL;
#endregion
namespace OrgChart_WebPages
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
