// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages web part classes (WebPart, ToolPart,
// ToolPane and the tool parts SharePoint supplies). Mono's System.Web web part framework neither
// renders child controls nor has a WebPartManager, so the stand-in WebPart is a Panel and
// INamingContainer and carries its own small WebPartManager: the page is in browse mode, or in
// edit mode when the request has ToolPaneView=2 (as SharePoint's tool pane links do).
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Holds the nested WebPartManager type, so that in a web part both `WebPartManager.DisplayMode`
    /// (the property) and `WebPartManager.BrowseDisplayMode` (the type's static) bind.
    /// </summary>
    public abstract partial class WebPartControl : Panel, INamingContainer
    {
        public partial class WebPartDisplayMode
        {
            internal WebPartDisplayMode(string name) { Name = name; }

            public string Name { get; private set; }

            public override string ToString() { return Name; }
        }

        /// <summary>The page's web part manager: only the display mode.</summary>
        public partial class WebPartManager
        {
            public static readonly WebPartDisplayMode BrowseDisplayMode = new WebPartDisplayMode("Browse");
            public static readonly WebPartDisplayMode DesignDisplayMode = new WebPartDisplayMode("Design");
            public static readonly WebPartDisplayMode EditDisplayMode = new WebPartDisplayMode("Edit");

            private const string ItemKey = "Microsoft.SharePoint.WebPartPages.WebPartManager";

            public WebPartManager()
            {
                DisplayMode = BrowseDisplayMode;
            }

            public WebPartDisplayMode DisplayMode { get; set; }

            /// <summary>The manager of a page (one per page, made on first use).</summary>
            public static WebPartManager GetCurrentWebPartManager(Page page)
            {
                if (page == null) return new WebPartManager();
                WebPartManager found = page.Items[ItemKey] as WebPartManager;
                if (found == null)
                {
                    found = new WebPartManager();
                    if (page.Request.QueryString["ToolPaneView"] == "2") found.DisplayMode = EditDisplayMode;
                    page.Items[ItemKey] = found;
                }
                return found;
            }
        }
    }

    public partial class WebPart : WebPartControl
    {
        private string title;

        public new WebPartManager WebPartManager
        {
            get { return WebPartManager.GetCurrentWebPartManager(Page); }
        }

        public virtual string Title
        {
            get { return title ?? GetType().Name; }
            set { title = value; }
        }

        public virtual string Description { get; set; }

        /// <summary>True once the part has asked for its properties to be saved.</summary>
        public bool PersonalizationDirty { get; internal set; }

        protected void SetPersonalizationDirty()
        {
            PersonalizationDirty = true;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderWebPart(writer);
        }

        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
            base.RenderContents(output);
        }

        /// <summary>The tool parts shown in the tool pane; SharePoint's default is the two built-in ones.</summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        /// <summary>A resource string of the part's resource file; none exist in the host.</summary>
        public virtual string LoadResource(string id)
        {
            return id;
        }

        protected virtual void OnClosing(EventArgs e) { }

        protected virtual void OnDeleting(EventArgs e) { }
    }

    public abstract partial class ToolPart : Panel, INamingContainer
    {
        public virtual string Title { get; set; }

        public ToolPane ParentToolPane { get; set; }

        public virtual void ApplyChanges() { }

        public virtual void CancelChanges() { }

        public virtual void SyncChanges() { }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-ToolPartSpacing");
            writer.RenderBeginTag(HtmlTextWriterTag.Fieldset);
            writer.RenderBeginTag(HtmlTextWriterTag.Legend);
            writer.WriteEncodedText(Title ?? "");
            writer.RenderEndTag();
            RenderToolPart(writer);
            writer.RenderEndTag();
        }

        protected virtual void RenderToolPart(HtmlTextWriter output)
        {
            RenderChildren(output);
        }
    }

    /// <summary>SharePoint's tool part for the common web part properties (nothing to edit here).</summary>
    public partial class WebPartToolPart : ToolPart
    {
        public WebPartToolPart() { Title = "Appearance"; }
    }

    /// <summary>SharePoint's tool part for a part's custom properties (nothing to edit here).</summary>
    public partial class CustomPropertyToolPart : ToolPart
    {
        public CustomPropertyToolPart() { Title = "Miscellaneous"; }
    }

    /// <summary>
    /// The tool pane: in edit mode (ToolPaneView=2) it shows the tool parts of the web part whose
    /// ID its WebPartID (or the request's WebPartID parameter) names, and on "Apply" calls their ApplyChanges
    /// and has the part's values saved.
    /// </summary>
    public partial class ToolPane : Panel, INamingContainer
    {
        private ToolPart[] toolParts = new ToolPart[0];

        public string WebPartID { get; set; }

        public WebPart SelectedWebPart { get; set; }

        public string ErrorText { get; set; }

        public ToolPart[] ToolParts { get { return toolParts; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            string id = WebPartID ?? (Page == null ? null : Page.Request.QueryString["WebPartID"]);
            if (SelectedWebPart == null && !String.IsNullOrEmpty(id) && Page != null)
            {
                SelectedWebPart = FindIn(Page, id);
            }
            if (SelectedWebPart == null || SelectedWebPart.WebPartManager.DisplayMode != WebPartControl.WebPartManager.EditDisplayMode) return;
            toolParts = SelectedWebPart.GetToolParts() ?? new ToolPart[0];
            foreach (ToolPart part in toolParts)
            {
                part.ParentToolPane = this;
                Controls.Add(part);
            }
            Button apply = new Button { ID = "apply", Text = "Apply" };
            apply.Click += delegate { Apply(); };
            Controls.Add(apply);
        }

        /// <summary>Calls ApplyChanges on every tool part; a WebPartPageUserException becomes ErrorText.</summary>
        public void Apply()
        {
            EnsureChildControls();
            ErrorText = null;
            foreach (ToolPart part in toolParts)
            {
                try
                {
                    part.ApplyChanges();
                }
                catch (WebPartPageUserException ex)
                {
                    ErrorText = ex.Message;
                }
            }
            // the applied values are saved (WebPartStore.cs)
            if (ErrorText == null && SelectedWebPart != null) SelectedWebPart.PersonalizationDirty = true;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!String.IsNullOrEmpty(ErrorText))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-formvalidation");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(ErrorText);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }

        private static WebPart FindIn(Control parent, string id)
        {
            foreach (Control c in parent.Controls)
            {
                WebPart part = c as WebPart;
                if (part != null && part.ID == id) return part;
                WebPart inner = FindIn(c, id);
                if (inner != null) return inner;
            }
            return null;
        }
    }

    public partial class WebPartPageUserException : Exception
    {
        public WebPartPageUserException() { }
        public WebPartPageUserException(string message) : base(message) { }
        public WebPartPageUserException(string message, Exception innerException) : base(message, innerException) { }
    }

    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public partial class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage) { Storage = storage; }

        public Storage Storage { get; private set; }
    }
}
