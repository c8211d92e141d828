namespace BraleTo.SharePoint.CysaVik.Common
{
    /// <summary>The encryption of stored licence values: the one of the 1OrgChart feature (002), Cryptograpgy.</summary>
    public class Cryptography : OrgChartFeature.Cryptograpgy
    {
    }
}
