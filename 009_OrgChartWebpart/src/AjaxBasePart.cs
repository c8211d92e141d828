using System;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Drawing;
using Microsoft.SharePoint.Utilities;

namespace OrgChart_Webpart
{
    /// <summary>
    /// Base for web parts that use partial page updates. Subclasses must call base.OnInit and
    /// base.CreateChildControls; otherwise RegisterError has no summary and sends the user to the
    /// error page.
    /// </summary>
    public abstract class AjaxBasePart : WebPart
    {
        #region private properties
        private String _ValidationGroupId;
        private ValidationSummary _ErrorContainer;
        private ScriptManager _AjaxManager;
        #endregion

        #region web part properties
        [WebPartStorage(Storage.None)]
        public ScriptManager AjaxManager
        {
            get { return _AjaxManager; }
            set { _AjaxManager = value; }
        }
        #endregion


        #region Setup Page For Ajax
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            //Very important: this is how we ensure that there is only one script manager on the page.
            _AjaxManager = ScriptManager.GetCurrent(this.Page);
            // Only the first part on a page creates the manager. Later parts find it through
            // GetCurrent and reuse it.
            if (_AjaxManager == null)
            {

                _AjaxManager = new ScriptManager();
                _AjaxManager.EnablePartialRendering = true;

                //Very important: this construct allows the Cancel button to continue to work.
                this.Page.ClientScript.RegisterStartupScript(typeof(AjaxBasePart), this.ID, "_spOriginalFormAction = document.forms[0].action;", true);

                if (this.Page.Form != null)
                {
                    String onsubmitAttribute = this.Page.Form.Attributes["onsubmit"];
                    // Only this exact wrapper string is rewritten, and any other onsubmit handler
                    // stays untouched. Without the leading "return", the wrapper's result can no
                    // longer cancel the browser submit.
                    if (!String.IsNullOrEmpty(onsubmitAttribute) &&
                                 onsubmitAttribute == "return _spFormOnSubmitWrapper();")
                    {
                        this.Page.Form.Attributes["onsubmit"] = "_spFormOnSubmitWrapper();";
                    }
                    // Index 0 puts the manager ahead of every other form control. This matters
                    // because a ScriptManager must come before any control that depends on it.
                    this.Page.Form.Controls.AddAt(0, _AjaxManager);
                }

            }




        }

        /// <summary>
        /// Add the error display control
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // This guard stops a second call from adding another summary with a new group id.
            if (!this.Controls.Contains(_ErrorContainer))
            {
                // Each instance gets a fresh GUID group, so its errors show only in its own
                // summary and not in other parts' summaries.
                _ValidationGroupId = Guid.NewGuid().ToString();
                _ErrorContainer = new ValidationSummary();
                _ErrorContainer.ID = "_ErrorContainer";
                _ErrorContainer.ValidationGroup = _ValidationGroupId;
                _ErrorContainer.BorderStyle = BorderStyle.Solid;
                _ErrorContainer.BorderWidth = Unit.Pixel(3);
                _ErrorContainer.BorderColor = Color.Red;
                this.Controls.Add(_ErrorContainer);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// This allows use to register errors with the validation container
        /// when we are entirly in an ajax call.  If we don't do this, the error would
        /// be forgotten.
        /// </summary>
        /// <param name="message"></param>
        public void RegisterError(String message)
        {
            if (this.Controls.Contains(_ErrorContainer))
            {

                //Increment the number of controls created on the page.
                int ControlCount;
                // The counter lives in HttpContext.Items, so it is per request and shared by every
                // part. This keeps validator ids unique across the page; the first id is
                // "_Error_1".
                if (System.Web.HttpContext.Current.Items["GetUniqueControlId"] != null)
                {
                    ControlCount = (int)System.Web.HttpContext.Current.Items["GetUniqueControlId"];
                }
                else
                {
                    ControlCount = 0;
                }
                ControlCount++;
                System.Web.HttpContext.Current.Items["GetUniqueControlId"] = ControlCount;

                //Add a custom validator to the container.  We use custom validators because they can be added at runtime.
                //Normal valdiaors must be added in the design file.
                CustomValidator _CustomValidator = new CustomValidator();
                _CustomValidator.ID = "_Error_" + ControlCount;
                _CustomValidator.ValidationGroup = _ValidationGroupId;
                // With Display None, the message shows only in the summary and not beside a field.
                _CustomValidator.Display = ValidatorDisplay.None;
                // Setting IsValid to false makes the validator count as failed at once, with no
                // validation run.
                _CustomValidator.IsValid = false;
                _CustomValidator.ErrorMessage = message;
                this.Controls.Add(_CustomValidator);
            }
            else
            {
                Microsoft.SharePoint.Utilities.SPUtility.TransferToErrorPage("The CreateChildControls function of the AjaxBasePart has not been called.  You probably need to add \"base.CreateChildControls()\" to the top of your CreateChildControls override.");
            }
        }

        #endregion













    }
}
