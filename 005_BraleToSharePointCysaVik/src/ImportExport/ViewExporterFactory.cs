namespace BraleTo.SharePoint.CysaVik.ImportExport
{
    using Microsoft.SharePoint;

    /// <summary>
    /// Factory to create a view exporter
    /// </summary>
    public static class ViewExporterFactory
    {
        /// <summary>
        /// Creates the view exporter.
        /// </summary>
        /// <param name="webPartId">The web part id.</param>
        /// <returns>The view exporter</returns>
        public static ViewExporter CreateViewExporter(string webPartId)
        {
            // Every export uses the ViewExporterV4_1_0_3 format; callers rely on the abstract
            // ViewExporter type only.
            ViewExporter exporter = new ViewExporterV4_1_0_3(webPartId);
            return exporter;
        }

        /// <summary>
        /// Creates the view exporter.
        /// </summary>
        /// <param name="webPartId">The web part id.</param>
        /// <param name="parentWeb">The parent web.</param>
        /// <returns>The view exporter</returns>
        public static ViewExporter CreateViewExporter(string webPartId, SPWeb parentWeb)
        {
            // Same exporter format as above, bound to the given parent web.
            ViewExporter exporter = new ViewExporterV4_1_0_3(webPartId, parentWeb);
            return exporter;
        }
    }
}
