/*
 * Declares an internal class with no members, so it holds no state or behavior.
 */
namespace OrgChartFeature
{
    class CommonFunctions
    {
    }
}
