namespace BraleTo.SharePoint.CysaVik.WebParts
{
    using System.Web;
    using System.Web.UI;
    using BraleTo.SharePoint.CysaVik.Common;
    using Microsoft.SharePoint.WebPartPages;

    /// <summary>
    /// The first tool part of the CysaVik web part: the product information.
    /// </summary>
    public class ProductInfoToolPart : ToolPart
    {
        public ProductInfoToolPart()
        {
            Title = Utilities.GetLocalizedString("OrgChart_WebPartProductInfoTitle");
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.Write(HttpUtility.HtmlEncode(Utilities.GetLocalizedString("OrgChart_ProductInformation")));
            output.RenderEndTag();
        }
    }
}
