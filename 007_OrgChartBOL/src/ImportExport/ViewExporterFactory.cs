/*
 * Both overloads return a ViewExporterV4_0_X for the given web part id; the second also passes a
 * parent web.
 */
using Microsoft.SharePoint;

namespace OrgChart_BOL.ImportExport
{
    public static class ViewExporterFactory
    {
        public static ViewExporter CreateViewExporter(string webPartId)
        {
            return new ViewExporterV4_0_X(webPartId);
        }

        public static ViewExporter CreateViewExporter(string webPartId, SPWeb parentWeb)
        {
            return new ViewExporterV4_0_X(webPartId, parentWeb);
        }
    }
}
