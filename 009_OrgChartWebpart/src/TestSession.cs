/*
 * Shows User Name, From and To text boxes, each with a label, followed by a Create User Profiles
 * button. All of them are built in CreateChildControls and rendered in the order added. The
 * button's Click handler gets the current site and parses the From and To boxes as integers.
 */
using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
namespace OrgChart_Webpart
{
    [System.Xml.Serialization.XmlRoot(Namespace="OrgChart_Webpart")]
    [ToolboxData("<{0}:TestSession runat=server></{0}:TestSession>")]
    public class TestSession : WebPart
    {
        TextBox txtUserName;
        TextBox txtTo;
        TextBox txtFrom;
        Button btnCreate;
        public TestSession()
        {
        }
        protected override void CreateChildControls()
        {
            btnCreate=new Button();
            btnCreate.Text ="Create User Profiles";
            // The handler is wired while the controls are built, so the postback raised by the
            // button finds it.
            btnCreate.Click += new EventHandler(btnCreate_Click);
            txtUserName=new TextBox();
            txtFrom=new TextBox();
            txtTo=new TextBox();

            // One Literal variable is reused; each new instance is a separate child control,
            // placing the labels and <br> breaks between the boxes.
            Literal ltr=new Literal();
            ltr.Text="User Name: ";
            this.Controls.Add(ltr);
            this.Controls.Add(txtUserName);

            ltr=new Literal();
            ltr.Text="<br>";
            this.Controls.Add(ltr);

            ltr=new Literal();
            ltr.Text="From ";
            this.Controls.Add(ltr);
            this.Controls.Add(txtFrom);


            ltr=new Literal();
            ltr.Text="<br>";
            this.Controls.Add(ltr);

            ltr=new Literal();
            ltr.Text="To ";
            this.Controls.Add(ltr);
            this.Controls.Add(txtTo);


            ltr=new Literal();
            ltr.Text="<br>";
            this.Controls.Add(ltr);

            this.Controls.Add(btnCreate);
        }
        private void btnCreate_Click(object sender, EventArgs e)
        {
         SPSite SPSite = SPControl.GetContextSite(HttpContext.Current);
            // int.Parse throws for empty, non-numeric or out-of-range text, so the click only
            // completes when both boxes hold integers.
            int iStart=int.Parse(txtFrom.Text);
            int iEnd=int.Parse(txtTo.Text);
        }
        protected override void RenderWebPart(System.Web.UI.HtmlTextWriter output)
        {
            this.RenderChildren(output);
        }
    }
}
