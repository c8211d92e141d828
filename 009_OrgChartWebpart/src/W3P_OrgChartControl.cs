/*
 * Holds a test web part that round-trips a value through a hidden input, configuration classes for
 * a section of named elements, and AncestorTree, which builds linked ancestor chains from
 * comma-separated text. In TestWP, btn_Click copies the text box into the hidden field,
 * btnGet_Click copies the hidden field into the label and WPCreatedTicks, and RenderWebPart prints
 * both values after the children. MySection exposes a FishElementCollection of FishElement entries
 * keyed by their name attribute. AncestorTree's first constructor recurses to create one parent
 * node per extra comma-separated value, linking each parent back to the node below it.
 */
namespace OrgChart_Webpart
{
  using System;
  using System.Web;
  using System.ComponentModel;
  using System.Xml.Serialization;
  using Microsoft.SharePoint;
  using Microsoft.SharePoint.Administration;
  using Microsoft.SharePoint.Utilities;
  using Microsoft.SharePoint.WebPartPages;
  using Microsoft.SharePoint.WebControls;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using OrgChart_BOL;
  using OrgChart_DAL;
  using System.Security.Permissions;
  using System.Configuration;
  using System.Xml;

    [ToolboxData("<{0}:OrgChart runat=server></{0}:OrgChart>"), XmlRoot(Namespace = "OrgChart_Webpart")]
    public class TestWP : WebPart
    {
        #region Fields
        /// <summary>
        /// hdn is created with the web part rather than in CreateChildControls, so the constructor
        /// can set its initial value and Load handler first.
        /// </summary>
        private HtmlInputHidden hdn = new HtmlInputHidden();
        private TextBox txt;
        private Button btn;
        private Label lbl;
        private Button btnGet;
        private Table tbl;
        private TextBox txtHide;
        private TextBox txtUnhide;
        private Button btnUpdateList;
        private Label lblListItems;
        private string _strWebPartId;
        [Bindable(true),
        Category("People Cards"),
        DefaultValue("Default"),
        DisplayName("WPCreatedTicks"),
        Localizable(true),
        Browsable(false)]
        public string WPCreatedTicks {
            get { return _strWebPartId; }
            set { _strWebPartId = value; }
        }
        #endregion Fields
        public TestWP()
        {
            hdn.EnableViewState = true;
            hdn.Load += new EventHandler(hdn_Load);

            // Initial value for a first request; on postback the input's loaded post data replaces
            // it.
            hdn.Value = "New Value";
        }
        protected override void CreateChildControls()
        {
            txt = new TextBox();
            btn = new Button();
            btnGet = new Button();
            lbl = new Label();
            tbl = new Table();

            // lbl is created above this Add, so it already exists whenever hdn's Load handler
            // appends to it.
            this.Controls.Add(hdn);

            btn.Text = "Test Hidden field";
            btn.Click += new EventHandler(btn_Click);

            btnGet.Text = "Get Hidden Value";
            btnGet.Click += new EventHandler(btnGet_Click);

            TableRow tr = new TableRow();
            TableCell td = new TableCell();
            td.Controls.Add(txt);
            tr.Cells.Add(td);

            td = new TableCell();
            td.Controls.Add(btn);
            tr.Cells.Add(td);

            td = new TableCell();
            td.Controls.Add(btnGet);
            tr.Cells.Add(td);

            td = new TableCell();
            td.Controls.Add(lbl);
            tr.Cells.Add(td);

            tbl.Rows.Add(tr);

            tbl.BorderStyle= BorderStyle.Solid;
            tbl.BorderWidth = Unit.Pixel(1);
            tbl.CellPadding = 0;
            tbl.CellSpacing = 0;
            tbl.Width = Unit.Pixel(1000);

            this.Controls.Add(tbl);
        }

    
   private void btnUpdateList_Click(object sender, EventArgs e)
   {
   }

        #region Methods

        /// <summary>
        /// Reads the value posted back in the hidden input, so a value set by btn_Click appears
        /// here only on a later Get click, after it has been rendered into the page.
        /// </summary>
        void btnGet_Click(object sender, EventArgs e)
        {
            // Encoded here because a Label writes its Text without encoding.
            lbl.Text = HttpUtility.HtmlEncode(hdn.Value);
            WPCreatedTicks = hdn.Value;
        }

        void btn_Click(object sender, EventArgs e)
        {
            hdn.Value = txt.Text;
        }

        void hdn_Load(object sender, EventArgs e)
        {
            // Runs on each Load of the hidden input; since Label text is not encoded, the <br> tag
            // renders as a line break.
            lbl.Text += "<br> hdn.ServerChange Called";
        }
    protected override void RenderWebPart(System.Web.UI.HtmlTextWriter output)
        {
         try
         {
             this.RenderChildren(output);
             // Both values are HTML-encoded; WPCreatedTicks stays null until btnGet_Click sets it,
             // which writes an empty line.
             output.WriteLine(HttpUtility.HtmlEncode(hdn.Value));
             output.WriteLine(HttpUtility.HtmlEncode(WPCreatedTicks));
         }
         catch (Exception ex)
         {
            output.WriteLine(ex.ToString());
         }
        }

        #endregion Methods
    }
    public class OrgChartConfSec : System.Configuration.ConfigurationSection
    {
        public OrgChartConfSec()
        {
            // Sets the type name stored for this section's declaration to the given handler string
            // instead of this class.
            SectionInformation.Type = "System.Configuration.NameValueFileSectionHandler, System, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        }       
    }

    public class FishElement : ConfigurationElement
    {
        public FishElement() { }

        /// <summary>
        /// The name attribute is required and serves as the key, so the collection tells entries
        /// apart by it.
        /// </summary>
        [ConfigurationProperty("name",
            IsKey = true,
            IsRequired = true,
            DefaultValue = "")]
        public string Name
        {
            get { return (string)this["name"];  }
            set { this["name"] = value; }
        }

    }



    [ConfigurationCollection(typeof(FishElement))]
    public class FishElementCollection : ConfigurationElementCollection
    {

        /// <summary>
        /// The configuration system calls this for each child element it reads, getting an empty
        /// FishElement to fill.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new FishElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Keys by Name, which Remove(string) then matches against.
            return ((FishElement)element).Name;
        }

        public void Add(FishElement element)
        {
            BaseAdd(element);
        }

        public void Remove(string key)
        {
            BaseRemove(key);
        }

        public void Clear()
        {
            BaseClear();
        }

        public FishElement this[int index]
        {
            get { return (FishElement)BaseGet(index); }
        }

        protected override bool OnDeserializeUnrecognizedElement(
                     string elementName, System.Xml.XmlReader reader)
        {
            return base.OnDeserializeUnrecognizedElement(elementName, reader);
        }
    }

    public class MySection : ConfigurationSection
    {

        /// <summary>
        /// As the default collection, its entries sit directly inside the section element with no
        /// separate fishes element around them.
        /// </summary>
        [ConfigurationProperty("fishes", IsDefaultCollection = true)]
        public FishElementCollection Fishes
        {
            get { return (FishElementCollection)base["fishes"]; }
        }

        protected override bool OnDeserializeUnrecognizedElement(
                     string elementName, System.Xml.XmlReader reader)
        {
            return base.OnDeserializeUnrecognizedElement(elementName, reader);
        }
    }

    public class AncestorTree
    {
        #region Fields (4)

        /// <summary>
        /// These defaults describe an empty node: no user and level 0.
        /// </summary>
        private string _strUserGuid = "";
        private int _iLevelId = 0;
        private AncestorTree _Parent;
        private AncestorTree _Child;


        #endregion Fields

        #region Properties (4)
        public string UserGuid
        {
            get { return _strUserGuid; }
        }
        public int LevelId
        {
            get { return _iLevelId; }
        }
        public AncestorTree Parent
        {
            get { return _Parent; }
        }


        public AncestorTree Child
        {
            get { return _Child; }
        }


        #endregion Properties

        #region Constructors (2)

        /// <summary>
        /// Reads "level,guid,rest". Example: "3,a,b,c" gives level 3 and guid "a", then builds
        /// Parent from "2,b,c", which builds its own Parent from "1,c". That last node has no
        /// further comma, so it takes "c" as its guid and has no Parent. Each node's Child is the
        /// node that created it, and the first node's Child is the child argument. strCmdArg must
        /// contain a comma.
        /// </summary>
        public AncestorTree(string strCmdArg, AncestorTree child)
        {
            if (int.TryParse(strCmdArg.Substring(0, strCmdArg.IndexOf(',')), out _iLevelId))
            {
                string strRest = strCmdArg.Substring(strCmdArg.IndexOf(',') + 1);
                if (strRest.IndexOf(',') >= 0)
                {
                    _strUserGuid = strRest.Substring(0, strRest.IndexOf(','));
                    // An empty guid, as in "3,,x", resets the level and guid and drops any parent;
                    // the Child assigned after this branch still applies.
                    if (String.IsNullOrEmpty(_strUserGuid))
                    {
                        _iLevelId = 0;
                        _strUserGuid = "";
                        _Parent = null;
                        _Child = null;
                    }
                    else
                    {
                        strRest = strRest.Substring(strRest.IndexOf(',') + 1);
                        // A trailing comma, as in "3,a,", leaves strRest empty, so no Parent is
                        // made.
                        if (strRest.Length > 0) _Parent = new AncestorTree((_iLevelId - 1).ToString() + "," + strRest, this);
                        else _Parent = null;
                    }
                }
                else
                {
                    _strUserGuid = strRest;
                    _Parent = null;
                    _Child = child;
                }
                _Child = child;
            }
            else
            {
                // A level that is not an integer, as in "x,a", gives an empty node with neither
                // Parent nor Child.
                _iLevelId = 0;
                _strUserGuid = "";
                _Parent = null;
                _Child = null;
            }
        }
        /// <summary>
        /// Reads the reverse order, "guid,level": "abc,2" gives guid "abc" and level 2, and any
        /// parts after the second are ignored. Text with no comma gives an empty node, and a
        /// non-numeric second part makes int.Parse throw.
        /// </summary>
        public AncestorTree(string strCmdArg, int i)
        {
            string[] strSplit = strCmdArg.Split(",".ToCharArray());
            if (strSplit.Length < 2)
            {
                _strUserGuid = "";
                _iLevelId = 0;
                return;
            }

            _iLevelId = int.Parse(strSplit[1]);
            _strUserGuid = strSplit[0];
        }

        #endregion Constructors
    }
}
