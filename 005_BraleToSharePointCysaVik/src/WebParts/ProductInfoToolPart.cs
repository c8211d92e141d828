/*
 * Renders a read-only tool part showing a localized product-information text and, when the stored
 * licence status carries a message, that message in red. Reading the status is guarded, so a
 * failure there is only logged and the pane still renders.
 */
using System;
using System.Web;
using System.Web.UI;
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Licensing;
using Microsoft.SharePoint.WebPartPages;

namespace BraleTo.SharePoint.CysaVik.WebParts
{
    /// <summary>
    /// The first tool part of the CysaVik web part: the product information and the licence status
    /// last stored by the web part's licence check. It edits nothing.
    /// </summary>
    public class ProductInfoToolPart : ToolPart
    {
        public ProductInfoToolPart()
        {
            Title = Utilities.GetLocalizedString("OrgChart_WebPartProductInfoTitle");
        }

        /// <summary>
        /// Left empty because the part has no settings to write back to the web part.
        /// </summary>
        public override void ApplyChanges()
        {
        }

        protected override void RenderToolPart(HtmlTextWriter output)
        {
            output.AddAttribute(HtmlTextWriterAttribute.Class, "UserSectionBody");
            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.Write(HttpUtility.HtmlEncode(Utilities.GetLocalizedString("OrgChart_ProductInformation")));
            string licenceMessage = null;
            try
            {
                // If reading the status throws, the exception is logged and the pane shows the
                // product text alone, as it does for a null status or an empty message.
                ProductStatusInformation status = CysaVik.StatusInformation;
                licenceMessage = status == null ? null : status.ErrorMessage;
            }
            catch (Exception ex)
            {
                Utilities.LogException(ex, GetType());
            }
            if (!string.IsNullOrEmpty(licenceMessage))
            {
                output.AddStyleAttribute(HtmlTextWriterStyle.Color, "red");
                output.RenderBeginTag(HtmlTextWriterTag.P);
                output.Write(licenceMessage);
                output.RenderEndTag();
            }
            output.RenderEndTag();
        }
    }
}
