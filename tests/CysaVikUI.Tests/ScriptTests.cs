/*
 * Runs CysaVikScript.js inside wkhtmltoimage's WebKit: Run writes a temporary page that loads the
 * script and then runs a test snippet, starts the tool with JavaScript debugging on, and returns
 * the console messages that come from that page. Each test builds body HTML shaped like the part's
 * or a page's markup, calls one script function, logs the resulting DOM state joined by "|", and
 * asserts the exact list of logged lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>
    /// CysaVikScript.js run by wkhtmltoimage's WebKit on HTML shaped as the part and the pages render
    /// it; console.log carries out what the script left.
    /// </summary>
    public class ScriptTests
    {
        private static string[] Run(string body, string script)
        {
            // A fresh folder per run, named with an unpunctuated GUID, keeps parallel runs from
            // sharing page files.
            string folder = Path.Combine(Path.GetTempPath(), "cysavikui-script-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The script lives two folders above Pages, under the 1033 folder of LAYOUTS.
            string scriptFile = Path.Combine(PageMarkupTests.LayoutsFolder, "..", "..", "1033", "CysaVikScript.js");
            string page = Path.Combine(folder, "page.html");
            File.WriteAllText(page, "<html><head><script src=\"file://" + Path.GetFullPath(scriptFile) + "\"></script></head><body>" + body
                + "<script>" + script + "</script></body></html>");
            // --debug-javascript makes wkhtmltoimage print console messages; the PNG it writes is
            // never read.
            ProcessStartInfo start = new ProcessStartInfo("wkhtmltoimage", "--debug-javascript --enable-local-file-access \"" + page + "\" \"" + Path.Combine(folder, "page.png") + "\"")
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                // Both streams are read to the end before waiting, and concatenated so messages
                // are found whichever stream carries them.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Directory.Delete(folder, true);
                // Only messages attributed to page.html are kept, taking the text after
                // "page.html:<line> ", trimmed.
                return Regex.Matches(output, @"page\.html:\d+ (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
            }
        }

        /// <summary>The expand callback puts the reports into the node's container row and turns its button to minus.</summary>
        [Fact]
        public void ExpandedReportsFillTheContainerRow()
        {
            // The markup has a button row, a hidden container row 'sub' and a hidden line row
            // 'line', whose ids the callback argument names.
            string body = "<table><tr><td><a href='#'><img id='btn' src='/_layouts/images/plus.gif'/></a></td></tr>"
                + "<tr id='sub' style='display:none'><td></td></tr><tr id='line' style='display:none'><td></td></tr></table>";

            string[] log = Run(body, "expandNode('<table><tr><td>Dana Dev</td></tr></table>', '1|sub|btn|line');"
                + "var s = document.getElementById('sub'); console.log(s.style.display + '|' + s.cells[0].getElementsByTagName('td')[0].innerHTML + '|' + document.getElementById('line').style.display"
                + " + '|' + /minus/.test(document.getElementById('btn').src));");

            // Expected: the container shown (empty display), its first inner cell holding Dana
            // Dev, the line row shown, and the button image swapped to minus.
            Assert.Equal(new[] { "|Dana Dev||true" }, log);
        }

        /// <summary>The manage-people page reads as many filter blocks as hdnVisbleFilterCount says.</summary>
        [Fact]
        public void ShowingAnotherFilterBlockCountsIt()
        {
            // Two blocks are visible and the counter says 2; two more are hidden.
            string body = "<input type='hidden' id='hdnVisbleFilterCount' value='2'/><div id='filters'><div id='div0'></div><div id='div1'></div>"
                + "<div id='div2' style='display:none'></div><div id='div3' style='display:none'></div></div>";

            string[] log = Run(body, "showOneMoreBlock('filters');"
                + "console.log(document.getElementById('hdnVisbleFilterCount').value + '|' + document.getElementById('div2').style.display + '|' + document.getElementById('div3').style.display);");

            // One call shows exactly one more block: the count becomes 3, div2 is shown and div3
            // stays hidden.
            Assert.Equal(new[] { "3||none" }, log);
        }

        /// <summary>The create-view page saves the displayed properties from the "~"-joined hidden field.</summary>
        [Fact]
        public void MovedPropertiesAreKeptInTheHiddenFields()
        {
            string body = "<select id='src' multiple><option value='department' selected>Department</option><option value='jobtitle'>Title</option></select>"
                + "<select id='dst' multiple><option value='preferredname'>Name *</option></select><input id='sel'/><input id='rest'/>";

            // Department is moved to the destination, then the first destination option,
            // preferredname, is selected and removal is asked for.
            string[] log = Run(body, "AddItemToDisplayDestination('src','dst','','sel','rest','','');"
                + "document.getElementById('dst').options[0].selected = true; RemoveItemFromDisplayDestination('src','dst','','sel','rest','');"
                + "console.log(document.getElementById('sel').value + '|' + document.getElementById('rest').value);");

            // preferredname stays in the "~"-joined selection after the removal, and the rest
            // field holds jobtitle, the one property never moved.
            Assert.Equal(new[] { "preferredname~department|jobtitle" }, log);
        }
    }
}
