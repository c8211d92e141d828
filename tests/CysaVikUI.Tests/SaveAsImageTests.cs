using BraleTo.SharePoint.CysaVik.Pages;
using Xunit;

namespace CysaVikUI.Tests
{
    public class SaveAsImageTests
    {
        [Fact]
        public void ChartHtmlBecomesPng()
        {
            byte[] image = CcSaveAsImage.ConvertToImage("<table><tr><td>Carol Chief</td></tr></table>", null);

            Assert.True(image.Length > 8);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { image[0], image[1], image[2], image[3] });
        }
    }
}
