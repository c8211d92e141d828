/*
 * Runs the part's search and line-alignment scripts in the WebKit engine of wkhtmltoimage. Each
 * test writes a page that loads both scripts, holds a body shaped like the part's output and ends
 * with a test script. Rendering that page runs the script, whose console.log output is read back
 * in order and compared with expected strings. The page and its image go into a temp folder for
 * each test instance, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Webpart.Tests
{
    /// <summary>
    /// The part's client scripts, run by a browser engine (wkhtmltoimage's WebKit) on HTML shaped as
    /// the part renders it; what the scripts leave is written out through console.log.
    /// </summary>
    public class ScriptTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so runs share no files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "webpart-scripts-" + Guid.NewGuid().ToString("N"));

        private string[] RunScripts(string body, string script)
        {
            string root = Directory.GetCurrentDirectory();
            while (!File.Exists(Path.Combine(root, "OrgChart.slnx"))) root = Path.GetDirectoryName(root);
            string scripts = Path.Combine(root, "009_OrgChartWebpart", "src", "_12", "TEMPLATE", "LAYOUTS", "1033");
            Directory.CreateDirectory(folder);
            string page = Path.Combine(folder, "page.html");
            File.WriteAllText(page, "<html><head><script src=\"file://" + scripts + "/OrgChart_Search.js\"></script><script src=\"file://" + scripts
                + "/OrgChart_Alignment.js\"></script></head><body>" + body + "<script>" + script + "</script></body></html>");
            ProcessStartInfo start = new ProcessStartInfo("wkhtmltoimage", "--debug-javascript --enable-local-file-access \"" + page + "\" \"" + Path.Combine(folder, "page.png") + "\"")
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Only lines from page.html are kept, with the file name and line number stripped.
                return Regex.Matches(output, @"page\.html:\d+ (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()).ToArray();
            }
        }

        /// <summary>
        /// The chart cell holds three names, two of which contain 'dev', and the search box starts
        /// with 'dev'. The hidden nav table holds the count and the next/previous links, and the
        /// empty inputs are where SearchText keeps its state between calls.
        /// </summary>
        private const string Chart = "<input id='txt' value='dev'/><table><tr><td id='tcChart'><table><tr><td>Dana Dev</td></tr><tr><td>Dave Dev</td></tr><tr><td>Carol Chief</td></tr></table></td></tr></table>"
            + "<table id='nav' style='display:none'><tr><td id='count'></td><td><a id='prev'>p</a><a id='next'>n</a></td></tr></table>"
            + "<input id='o'/><input id='i'/><input id='f' value='false'/><input id='a'/><input id='t'/><input id='n'/><input id='p'/><input id='pt'/>";

        /// <summary>
        /// show logs, joined by '|', the count text, the display of next and of previous, the
        /// number of spans in the chart, and whether the first marked span exists.
        /// </summary>
        private const string Search = "function s(mode) { SearchText('txt','tcChart','count','next','prev','nav',mode,'o','i','f','a','t','n','p','pt',' g_oc_SearchSpan'); }"
            + "function show() { console.log(document.getElementById('count').innerHTML + '|' + document.getElementById('next').style.display + '|' + document.getElementById('prev').style.display"
            + " + '|' + document.getElementById('tcChart').getElementsByTagName('span').length + '|' + (document.getElementById('g_oc_SearchSpan_1') != null)); }";

        [Fact]
        public void SearchMarksTheMatchesAndMovesBetweenThem()
        {
            // 'dev' matches two rows, so a new search gives 1 of 2 with previous hidden. Next goes
            // to 2 of 2 and hides next, and previous returns to 1 of 2. The span count stays at 2
            // throughout, so moving between matches adds no marks.
            string[] log = RunScripts(Chart, Search + "s('new'); show(); s('next'); show(); s('previous'); show();");

            Assert.Equal(new[] { "1 of 2||none|2|true", "2 of 2|none||2|true", "1 of 2||none|2|true" }, log);
        }

        [Fact]
        public void NewSearchRestoresTheChartBeforeMarkingAgain()
        {
            // A second new search for 'nobody' must remove the earlier marks (0 spans) and show No
            // match with both links hidden. Changed text searched with 'next' still starts afresh,
            // and it matches the one name containing 'Chief' regardless of case.
            string[] log = RunScripts(Chart, Search + "s('new'); document.getElementById('txt').value = 'nobody'; s('new'); show();"
                + "document.getElementById('txt').value = 'chief'; s('next'); show();");

            Assert.Equal(new[] { "No match|none|none|0|false", "1 of 1|none|none|1|true" }, log);
        }

        [Fact]
        public void EnterSearchesInsteadOfSubmittingThePage()
        {
            // checkenter on Enter clicks the given element and returns false, while any other key
            // returns true. FireDefaultButton returns false for Enter in an input and true for
            // Enter elsewhere.
            string[] log = RunScripts("<input id='box'/><img id='go'/>", "var searched = false; document.getElementById('go').onclick = function () { searched = true; return false; };"
                + "console.log(checkenter({ keyCode: 13 }, 'go') + '|' + searched + '|' + checkenter({ keyCode: 65 }, 'go'));"
                + "console.log(FireDefaultButton({ keyCode: 13, target: document.getElementById('box') }) + '|' + FireDefaultButton({ keyCode: 13, target: document.body }));");

            Assert.Equal(new[] { "false|true|true", "false|true" }, log);
        }

        [Fact]
        public void ViewMenuPostsTheChosenViewAsAMenuAction()
        {
            // __doPostBack is replaced by a counter. The test then sees the view id and 'true'
            // written to the hidden fields, and exactly one post.
            string[] log = RunScripts("<input id='view'/><input id='action'/>", "var posted = 0; __doPostBack = function () { posted++; };"
                + "View_Click('view', 'action', '7'); console.log(document.getElementById('view').value + '|' + document.getElementById('action').value + '|' + posted);");

            Assert.Equal(new[] { "7|true|1" }, log);
        }

        [Fact]
        public void ChildLineRunsDownToTheLastChildsLine()
        {
            // v is 1px tall, followed by a 40px gap and then h at 2px tall. Stretching v down to
            // the bottom of h gives 1 + 40 + 2 = 43px. The other inputs are empty, so only the
            // child lines are adjusted.
            string[] log = RunScripts("<img id='v' style='display:block;width:2px;height:1px'/><div style='height:40px'></div><img id='h' style='display:block;width:10px;height:2px'/>"
                + "<input id='child' value='v:h'/><input id='empty' value=''/>",
                "OC_AdjustLines('child', 'empty', 'empty', 'empty', 'empty'); console.log(document.getElementById('v').style.height);");

            Assert.Equal(new[] { "43px" }, log);
        }

        /// <summary>The root's card and vertical line (tables as the part nests them) move over the middle of its children's lines.</summary>
        [Fact]
        public void RootsLineMeetsItsCardOverItsChildren()
        {
            // A template for the part's two nested zero-width tables: {0} prefixes their ids (o
            // for outer, i for inner), and {1} is their content, either the card or the vertical
            // line.
            const string wrap = "<table id='{0}o' cellspacing='0' cellpadding='0' style='width:0px'><tr><td align='right'><table id='{0}i' cellspacing='0' cellpadding='0' style='width:0px'><tr><td align='center'>{1}</td></tr></table></td></tr></table>";
            string[] log = RunScripts("<table style='width:400px'><tr><td colspan='2' align='left'>" + string.Format(wrap, "c", "<table id='card' style='width:100px'><tr><td>Carol</td></tr></table>")
                + "</td></tr><tr><td colspan='2' align='right'>" + string.Format(wrap, "v", "<img id='line' style='display:block;width:2px;height:16px'/>")
                + "</td></tr><tr><td align='center' style='width:300px'><img id='c1' style='display:block;width:2px;height:1px'/></td><td align='center'><img id='c2' style='display:block;width:2px;height:1px'/></td></tr></table>"
                + "<input id='tables' value='c1:c2?co:ci:card:::vo:vi'/><input id='empty' value=''/>",
                "OC_AdjustLines('empty', 'empty', 'empty', 'empty', 'tables'); var line = document.getElementById('line'), card = document.getElementById('card');"
                + "console.log(Math.round(OC_Left(line) + 1) + '|' + Math.round(OC_Left(card) + 50) + '|' + Math.round((OC_Left(document.getElementById('c1')) + OC_Left(document.getElementById('c2'))) / 2 + 1));");

            // Each value is a horizontal centre: the 2px line's left plus 1, the 100px card's left
            // plus 50, and the midpoint of the two child lines' centres. All three must agree
            // after rounding.
            string[] centres = log.Single().Split('|');
            Assert.Equal(centres[2], centres[0]);
            Assert.Equal(centres[2], centres[1]);
        }

        public void Dispose()
        {
            // A folder that cannot be removed is left behind rather than failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
