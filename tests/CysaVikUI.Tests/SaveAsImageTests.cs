/*
 * Tests for CcSaveAsImage.ConvertToImage: chart HTML comes back as PNG bytes, and site-relative
 * pictures are requested from the base address passed as the third argument, observed by a local
 * HttpListener that records every requested path.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BraleTo.SharePoint.CysaVik.Pages;
using Xunit;

namespace CysaVikUI.Tests
{
    public class SaveAsImageTests
    {
        [Fact]
        public void ChartHtmlBecomesPng()
        {
            byte[] image = CcSaveAsImage.ConvertToImage("<table><tr><td>Carol Chief</td></tr></table>", null, null);

            Assert.True(image.Length > 8);
            // The bytes must start with the PNG signature's first four bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { image[0], image[1], image[2], image[3] });
        }

        /// <summary>The cards' /_layouts/... pictures are fetched from the site given as the base address.</summary>
        [Fact]
        public void CardPicturesLoadFromTheSite()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped so
            // HttpListener can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            List<string> asked = new List<string>();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(site);
                listener.Start();
                // The background loop records each requested path and closes the response with no
                // body.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // The list is locked because the test thread reads it after the call.
                        lock (asked) asked.Add(context.Request.Url.AbsolutePath);
                        context.Response.Close();
                    }
                });

                // The assertion relies on ConvertToImage having fetched the picture before it
                // returns and the listener is disposed.
                CcSaveAsImage.ConvertToImage("<img src=\"/_layouts/images/CysaVik/no_pic.gif\" />", null, site);
            }

            Assert.Contains("/_layouts/images/CysaVik/no_pic.gif", asked);
        }
    }
}
