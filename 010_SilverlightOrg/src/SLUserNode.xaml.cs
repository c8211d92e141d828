/*
 * Renders one person's card in an org chart: a grid of text rows, optionally with a photo and a
 * presence icon, between a top and a bottom connector line. The sizing constructor fixes padding,
 * row height and the card's width and height before any data arrives. DataBind then reads the
 * person's properties dictionary and adds images and text blocks to the grid, up to the configured
 * count. Clicking the bold name opens the person's site URL in the browser when that link is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SilverlightOrg
{
    public partial class SLUserNode : UserControl
    {
        private int elementPadding;
        public int ElementPadding
        {
            get { return elementPadding; }
            set { elementPadding = value; }
        }
        private int elementHeight;
        public int ElementHeight
        {
            get { return elementHeight; }
            set { elementHeight = value; }
        }
        private int lineLength;
        public int LineLength
        {
            get { return lineLength; }
            set { lineLength = value; }
        }
        private bool photoDisplay;
        public bool PhotoDisplay
        {
            get { return photoDisplay; }
            set { photoDisplay = value; }
        }
        private bool photoRightAligment;
        public bool PhotoRightAligment
        {
            get { return photoRightAligment; }
            set { photoRightAligment = value; }
        }
        private bool onlinePresence;
        public bool OnlinePresence
        {
            get { return onlinePresence; }
            set { onlinePresence = value; }
        }
        private double photoWidth;
        public double PhotoWidth
        {
            get { return photoWidth; }
            set { photoWidth = value; }
        }
        private bool mySiteLink;
        public bool MySiteLink
        {
            get { return mySiteLink; }
            set { mySiteLink = value; }
        }
        private int totalAttributesToDisplay;
        public int TotalAttributesToDisplay
        {
            get { return totalAttributesToDisplay; }
            set { totalAttributesToDisplay = value; }
        }
        private User dataSource;
        public User DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        public SLUserNode()
        {
            this.InitializeComponent();
        }
        
        public SLUserNode(int totalFieldsToDisplay, double peopleCardWidth, bool onlinePresence, bool photoDisplay, double photoWidth, bool photoRightAligment, bool mySiteLink)
        {
            this.InitializeComponent();
            // With zero or fewer fields the constructor stops here and leaves every setting at its
            // default: padding, row height and photo width stay 0 and the markup size is
            // unchanged.
            if (totalFieldsToDisplay <= 0)
            {
                return;
            }
            this.TotalAttributesToDisplay = totalFieldsToDisplay;
            // Widths under 100 are ignored and the card keeps the width from its markup; likewise
            // PhotoWidth stays 0 unless more than 10 is given.
            if (peopleCardWidth >= 100)
            {
                this.Width = peopleCardWidth;
            }
			this.OnlinePresence = onlinePresence;
            this.PhotoDisplay = photoDisplay;
            if (photoWidth > 10)
            {
                this.PhotoWidth = photoWidth;
            }
            this.MySiteLink = mySiteLink;
            this.ElementPadding = 2;
            this.ElementHeight = 16;
            this.PhotoRightAligment = photoRightAligment;
            // The connector length is taken from the top line's vertical extent in the markup and
            // is counted twice when sizing the card.
            this.LineLength = (int)(this.TopLine.Y2 - this.TopLine.Y1);
            if (totalFieldsToDisplay > 0)
            {
                // Both connector lines are moved to the horizontal centre of the card, e.g. x =
                // 100 for a card 200 wide.
                this.TopLine.X1 = this.Width / 2;
                this.TopLine.X2 = this.Width / 2;
                this.BottomLine.X1 = this.Width / 2;
                this.BottomLine.X2 = this.Width / 2;
                if (this.PhotoDisplay)
                {
                    // With a photo, one row fewer is counted, matching the loop below where a
                    // picture key uses up one of the counted slots. For example, 4 fields give
                    // 16*3 + 2*5 = 58, and the card height adds two line lengths.
                    this.GridNode.Height = this.ElementHeight * (this.TotalAttributesToDisplay - 1) + this.ElementPadding * (this.TotalAttributesToDisplay + 1);
                    this.Height = this.GridNode.Height + this.LineLength * 2;
                }
                else
                {
                    // Without a photo every field gets a row: 4 fields give 16*4 + 2*5 = 74.
                    this.GridNode.Height = this.ElementHeight * this.TotalAttributesToDisplay + this.ElementPadding * (this.TotalAttributesToDisplay + 1);
                    this.Height = this.GridNode.Height + this.LineLength * 2;                    
                }
            } 
        }
        
        public void DataBind()
        {
            this.DataBind(this.DataSource.Properties);
        }
        
        public void DataBind(User user)
        {
            // Stores the user so the name click handler can later read its site URL.
            this.DataSource = user;
            this.DataBind(user.Properties);
        }
        
        public void DataBind(IDictionary<string, string> dataSource)
        {
            int rowIndex = 0;
            int columnCount = 1;
            Image presenceImage = null;            
            Image pictureImage = null;
            bool isFirstField = true;
            string imageSource = string.Empty;
            
            // A "Picture" value wins over "imageurl". When neither key is present, the image is
            // still created with no source, so its space is kept.
            if (this.PhotoDisplay)
            {
                if (dataSource.Keys.Contains("Picture"))
                {
                    imageSource = dataSource["Picture"];
                }
                else if (dataSource.Keys.Contains("imageurl"))
                {
                    imageSource = dataSource["imageurl"];
                }
                if (this.PhotoDisplay)
                {
                    pictureImage = new Image();
                    pictureImage.Name = "Picture";
                    if (!string.IsNullOrEmpty(imageSource))
                    {
                        pictureImage.Source = new BitmapImage(new Uri(imageSource, UriKind.Absolute));
                    }
                    pictureImage.Width = this.PhotoWidth;
                    pictureImage.Height = this.PhotoWidth + this.LineLength;
                    pictureImage.VerticalAlignment = VerticalAlignment.Top;
                    if (!this.PhotoRightAligment)
                    {
                        pictureImage.HorizontalAlignment = HorizontalAlignment.Left;
                        pictureImage.Margin = new Thickness(this.ElementPadding, this.ElementPadding, this.ElementPadding, this.ElementPadding);
                        this.GridNode.Children.Add(pictureImage);
                    }
                    else
                    {
                        // A right-aligned photo is pushed across by its left margin: Width 200,
                        // padding 2 and photo 50 give 200 - 8 - 50 = 142. It is added to the grid
                        // only when the loop reaches its key.
                        pictureImage.Margin = new Thickness(this.Width - this.ElementPadding * 4 - this.PhotoWidth, this.ElementPadding, this.ElementPadding, this.ElementPadding);
                    }
                }
            }
            
            // Entries are taken in the dictionary's enumeration order. columnCount starts at 1 and
            // rises before each entry, so at most TotalAttributesToDisplay entries are visited,
            // picture keys included: with 3, entries one to three run and the fourth breaks.
            foreach (string key in dataSource.Keys)
            {
                if (columnCount > TotalAttributesToDisplay)
                {
                    break;
                }
                columnCount++;
                // Holds the field's value.
                imageSource = dataSource[key];
                // Picture keys produce no text row and do not advance rowIndex. If this key lies
                // beyond the field limit, a right-aligned photo is never added.
                if (key == "Picture" || key == "imageurl")
                {
                    if (this.PhotoRightAligment && pictureImage != null)
                    {
                        GridNode.Children.Add(pictureImage);
                    }
                    continue;
                }
                // The presence icon goes in front of the first text field only. It sits right of a
                // left-aligned photo (two paddings plus the photo width) and otherwise at the
                // padding.
                if (this.OnlinePresence && isFirstField)
                {
                    presenceImage = new Image();
                    presenceImage.Name = "PresenceIcon";
                    presenceImage.Width = 16;
                    presenceImage.Height = 16;
                    if (!this.PhotoDisplay || (this.PhotoDisplay && this.PhotoRightAligment))
                    {
                        presenceImage.Margin = new Thickness(this.ElementPadding, this.ElementPadding, this.ElementPadding, this.ElementPadding);
                    }
                    else
                    {
                        presenceImage.Margin = new Thickness(this.ElementPadding * 2 + pictureImage.Width, this.ElementPadding, this.ElementPadding, this.ElementPadding);
                    }
                    // The product's presence icon, on the server of the page that hosts the chart.
                    presenceImage.Source = new BitmapImage(new Uri(System.Windows.Browser.HtmlPage.Document.DocumentUri, "/_layouts/images/imnhdr.gif"));
                    this.GridNode.Children.Add(presenceImage);
                }
                TextBlock content = new TextBlock();
                content.Name = key;
                content.Text = dataSource[key];                                    
                // The "name" field is shown bold and blue; with MySiteLink on, it also becomes the
                // clickable link to the person's site.
                if (key == "name")
                {
                    content.Foreground = new SolidColorBrush(Colors.Blue);
                    content.FontWeight = FontWeights.Bold;
                    if (this.MySiteLink)
                    {
                        content.MouseEnter += new MouseEventHandler(this.txtBlock_MouseEnter);
                        content.MouseLeftButtonDown += new MouseButtonEventHandler(this.txtBlock_MouseLeftButtonDown);
                        content.MouseLeave += new MouseEventHandler(this.txtBlock_MouseLeave);
                    }
                }
                                    
                if (this.OnlinePresence && isFirstField)
                {
                    // The first field sits right of the icon at icon left + 16 + padding, e.g. 2 +
                    // 16 + 2 = 20 when there is no left-aligned photo.
                    content.Margin = new Thickness(
                       presenceImage.Margin.Left + presenceImage.Width + this.ElementPadding,
                       this.ElementPadding,
                       this.ElementPadding,
                       this.ElementPadding);
                    isFirstField = false;
                }
                else
                {
                    if (this.PhotoDisplay && !this.PhotoRightAligment)
                    {
                        // Later rows stack by rowIndex, each ElementHeight plus padding tall, so
                        // the third text row (rowIndex 2) gets a top margin of (16 + 2) * 2 = 36.
                        content.Margin = new Thickness(
                            this.PhotoWidth + this.ElementPadding * 2,
                            (this.ElementHeight + this.ElementPadding) * rowIndex,
                            this.ElementPadding,
                            this.ElementPadding);
                    }
                    else
                    {
                        content.Margin = new Thickness(
                            this.ElementPadding,
                            (this.ElementHeight + this.ElementPadding) * rowIndex,
                            this.ElementPadding,
                            this.ElementPadding);
                    }
                }
                this.GridNode.Children.Add(content);
                rowIndex++;
            }
        }

        private void txtBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // The cursor is set on the whole card, not just the text block, while the pointer is
            // over the name.
            this.Cursor = Cursors.Arrow;
        }

        private void txtBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void txtBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A missing "mysiteurl" key or a value that is not a valid absolute URI throws
                // here and is swallowed below, so the click then does nothing.
                string mysiteUrl = this.DataSource.Properties["mysiteurl"];
                System.Windows.Browser.HtmlPage.Window.Navigate(new Uri(mysiteUrl));
            }
            catch
            {
                //dim away invalid uri exception
            }
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
        }
    }
}
