/*
 * Builds the style finder for a data source: a colour-code data mapper bound to the current site
 * URL and a fixed list title, wrapped in a colour-code finder that is returned as the interface.
 */
using BraleTo.SharePoint.CysaVik.Style;
using BraleTo.SharePoint.CysaVik;
using BraleTo.SharePoint.CysaVik.Common;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Style
{
    static class StyleFinderFactory
    {
        public static IStyleFinder GetStyleFinder(UserDataSource dataSource)
        {
            string sharePointSiteUrl = SPContext.Current.Site.Url;




            IStyleDataMapper clrSchemeManager = new ColorCodeDataMapper(sharePointSiteUrl, "CysaVik Colour Codes", dataSource);
            ColorCodeFinder clrCodeFinder = new ColorCodeFinder(dataSource, clrSchemeManager );
            return clrCodeFinder;

        }
    }
}
