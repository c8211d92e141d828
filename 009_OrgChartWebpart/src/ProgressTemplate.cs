/*
 * Builds the progress indicator shown while an update is running. When a templated control
 * instantiates it, an animated image from the layouts folder and a bold label are added to the
 * supplied container. The label's text comes from the localization lookup.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.Web.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages.Communication;
using System.Resources;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web;
using System.Data;

namespace OrgChart_Webpart
{
    public class ProgressTemplate : ITemplate
    {
        #region ITemplate Members

        public void InstantiateIn(Control container)
        {
            Image imgLoadingInprogress = new Image();
            imgLoadingInprogress.ImageUrl = "/_LAYOUTS/OrgChart Web Pages/Images/indicator.gif";
            Label Loadinglbl = new Label();
            Loadinglbl.Font.Bold = true;
            Loadinglbl.Font.Name = "Verdana";
            Loadinglbl.Font.Size = FontUnit.Medium;
            Loadinglbl.Text =OrgChart_DAL.Localization.GetValue(OrgChart_DAL.LocalizationKeys.OrgChart_Updating);
            // Adding the image before the label places the spinner to the left of the text, since
            // both render inline.
            container.Controls.Add(imgLoadingInprogress);
            container.Controls.Add(Loadinglbl);

        }

        #endregion
    }
}
