using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using BraleTo.SharePoint.CysaVik.Pages;
using Xunit;

namespace CysaVikUI.Tests
{
    public class PageMarkupTests
    {
        internal static string LayoutsFolder
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "005_BraleToSharePointCysaVik")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return Path.Combine(dir, "005_BraleToSharePointCysaVik", "src", "_12", "TEMPLATE", "LAYOUTS", "CysaVik", "Pages");
            }
        }

        /// <summary>
        /// Every control the code-behind declares is in its page's markup (a missing one is null
        /// when the handlers run). The export and import pages' "Title" literal is left out of the
        /// markup: a control of that name would hide Page.Title, and nothing reads it.
        /// </summary>
        [Theory]
        [InlineData("CCCreateView.aspx", typeof(CCCreateView))]
        [InlineData("CCExportViews.aspx", typeof(CCExportViews))]
        [InlineData("CCImportViews.aspx", typeof(CCImportViews))]
        [InlineData("CcExportCsv.aspx", typeof(CcExportCsv))]
        [InlineData("CCManagePeople.aspx", typeof(CCManagePeople))]
        [InlineData("CCManageFields.aspx", typeof(CCManageFields))]
        [InlineData("CcSaveAsImage.aspx", typeof(CcSaveAsImage))]
        public void EveryDeclaredControlIsInTheMarkup(string page, Type codeBehind)
        {
            string markup = File.ReadAllText(Path.Combine(LayoutsFolder, page));
            Assert.Contains("Inherits=\"" + codeBehind.FullName + ",", markup);
            string[] missing = codeBehind.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => typeof(Control).IsAssignableFrom(f.FieldType) && f.Name != "Title")
                .Where(f => !Regex.IsMatch(markup, "\\b[Ii][Dd]=\"" + f.Name + "\"[^>]*runat=\"server\""))
                .Select(f => f.Name).ToArray();
            Assert.Empty(missing);
        }
    }
}
