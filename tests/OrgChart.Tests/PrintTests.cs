/*
 * Saves an HTML page of a chart, turns it into an image with wkhtmltoimage from /usr/bin, and
 * reads the file back as bytes; the tool must be installed there for this to pass.
 */
using System.IO;
using Xunit;

namespace OrgChart.Tests
{
    public class PrintTests : FarmTest
    {
        [Fact]
        public void SavedChartPageBecomesAnImage()
        {
            string page = Path.Combine(Folder, "OrgChartTempHTML", "Capture_1.htm");
            string image = Path.Combine(Folder, "Capture_1.png");

            OrgChart_BOL.PrintOperations.SaveHTMLFile(page, "<html><body><table><tr><td>Carol Chief</td></tr></table></body></html>", "");
            OrgChart_BOL.PrintOperations.ConvertToImage("/usr/bin/wkhtmltoimage", page, image);
            byte[] data = null;
            OrgChart_BOL.PrintOperations.GetImageBytes(image, ref data);

            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { data[0], data[1], data[2], data[3] });
        }
    }
}
