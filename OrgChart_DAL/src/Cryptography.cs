namespace OrgChart_DAL
{
    /// <summary>The product's encryption of stored values: the feature's (002) Cryptograpgy.</summary>
    public class Cryptography : OrgChartFeature.Cryptograpgy
    {
    }
}
