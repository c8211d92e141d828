using BraleTo.SharePoint.CysaVik.WebParts;
using Xunit;

namespace CysaVikUI.Tests
{
    /// <summary>The chart the web part draws by client callback once its licence check has passed.</summary>
    public class DiagramTests
    {
        private static CysaVik Part(string query)
        {
            Farm.Load();
            Farm.Request("default.aspx", query);
            CysaVik part = new CysaVik { ID = Farm.WebPartId };
            Farm.Page().Controls.Add(part);
            return part;
        }

        [Fact]
        public void DiagramCallbackDrawsTheViewsPeople()
        {
            CysaVik part = Part("viewid=1");

            part.RaiseCallbackEvent("0|1||0|False");
            string html = part.GetCallbackResult();

            Assert.Contains("Carol Chief", html);
            Assert.Contains("Tom Tech", html);
            Assert.Contains("Harry Human", html);
        }
    }
}
