// Stand-in for SharePoint's entity editors (Microsoft.SharePoint.WebControls.EntityEditor,
// EntityEditorWithPicker, PeopleEditor, PickerEntity): a text box of comma- or semicolon-separated
// keys; every key becomes an entity that ValidateEntity resolves (PeopleEditor resolves any non-empty
// account name as itself). The browse dialog (SharePoint's picker popup) is not served.
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class PickerEntity
    {
        private Hashtable entityData;
        private ArrayList multipleMatches;

        public string Key { get; set; }
        public string DisplayText { get; set; }
        public string Description { get; set; }
        public bool IsResolved { get; set; }
        public Hashtable EntityData { get { return entityData ?? (entityData = new Hashtable()); } }
        public ArrayList MultipleMatches { get { return multipleMatches ?? (multipleMatches = new ArrayList()); } }
    }

    public partial class EntityEditor : WebControl, IPostBackDataHandler
    {
        private readonly ArrayList entities = new ArrayList();

        public EntityEditor()
        {
            AllowEmpty = true;
            AllowTypeIn = true;
            ValidatorEnabled = true;
            Rows = 1;
        }

        public bool AllowEmpty { get; set; }
        public bool AllowTypeIn { get; set; }
        public bool MultiSelect { get; set; }
        public int Rows { get; set; }
        public bool ValidatorEnabled { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>The entities typed or set, resolved or not.</summary>
        public ArrayList Entities { get { return entities; } }

        /// <summary>A new list on every read, as in SharePoint.</summary>
        public ArrayList ResolvedEntities
        {
            get
            {
                ArrayList resolved = new ArrayList();
                foreach (PickerEntity e in entities) if (e.IsResolved) resolved.Add(e);
                return resolved;
            }
        }

        /// <summary>The keys of the resolved entities; a new list on every read.</summary>
        public ArrayList Accounts
        {
            get
            {
                ArrayList keys = new ArrayList();
                foreach (PickerEntity e in ResolvedEntities) keys.Add(e.Key);
                return keys;
            }
        }

        public string CommaSeparatedAccounts
        {
            get
            {
                ArrayList keys = new ArrayList();
                foreach (PickerEntity e in entities) keys.Add(e.Key);
                return String.Join(",", (string[])keys.ToArray(typeof(string)));
            }
            set
            {
                entities.Clear();
                foreach (string key in (value ?? "").Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (key.Trim().Length == 0) continue;
                    entities.Add(new PickerEntity { Key = key.Trim(), DisplayText = key.Trim() });
                }
                ResolveAll();
            }
        }

        public bool IsValid
        {
            get
            {
                if (!ValidatorEnabled) return true;
                if (!AllowEmpty && entities.Count == 0) return false;
                foreach (PickerEntity e in entities) if (!e.IsResolved) return false;
                return true;
            }
        }

        /// <summary>
        /// Any non-empty key is resolved as itself with no lookup, and PeopleEditor doesn't
        /// override this; SharePoint's PeopleEditor resolves keys against user and group accounts.
        /// </summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            needsValidation.IsResolved = !String.IsNullOrEmpty(needsValidation.Key);
            return needsValidation;
        }

        public void Validate()
        {
            ResolveAll();
            ErrorMessage = IsValid ? null : (entities.Count == 0 ? "You must specify a value for this required field." : "No exact match was found.");
        }

        private void ResolveAll()
        {
            for (int i = 0; i < entities.Count; i++)
            {
                PickerEntity e = (PickerEntity)entities[i];
                if (e.IsResolved) continue;
                PickerEntity r = ValidateEntity(e);
                if (r != null) entities[i] = r;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == CommaSeparatedAccounts) return false;
            CommaSeparatedAccounts = posted;
            return true;
        }

        public void RaisePostDataChangedEvent() { }

        /// <summary>
        /// Renders only a plain textarea and an error span, unlike SharePoint's entity editor,
        /// which renders its own editable box with check-names and browse buttons.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (!String.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            if (!Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, Rows.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
            writer.WriteEncodedText(CommaSeparatedAccounts);
            writer.RenderEndTag();
            if (!String.IsNullOrEmpty(ErrorMessage))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-error");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(ErrorMessage);
                writer.RenderEndTag();
            }
        }
    }

    public partial class EntityEditorWithPicker : EntityEditor
    {
        /// <summary>The dialog the browse button would open.</summary>
        public Type PickerDialogType { get; set; }

        protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            return new PickerEntity[0];
        }
    }

    public partial class PeopleEditor : EntityEditorWithPicker
    {
        public enum AccountType { User, DL, SecGroup, SPGroup }

        /// <summary>Which kinds of accounts may be picked ("User", "User,SPGroup"...).</summary>
        public string SelectionSet { get; set; }
    }
}
