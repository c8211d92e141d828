namespace OrgChart_DAL
{
    using System;
    using System.Globalization;
    using System.Resources;
    using System.Web;

    /// <summary>
    /// The 1OrgChart strings: the site's global resources (App_GlobalResources/1OrgChart), else the
    /// copy of the same resource file the data layer carries. Never null: a key with no text gives
    /// the key itself.
    /// </summary>
    public static class Localization
    {
        private static readonly ResourceManager Resources = new ResourceManager("OrgChart_DAL.Resources.1OrgChart", typeof(Localization).Assembly);

        public static string GetValue(string strKey)
        {
            string value = null;
            if (HttpContext.Current != null)
            {
                try
                {
                    value = HttpContext.GetGlobalResourceObject(LocalizationKeys.OrgchartEditableResource, strKey, CultureInfo.CurrentUICulture) as string;
                }
                catch (Exception)
                {
                    value = null;   // no global resources in this application
                }
            }
            if (value == null)
            {
                value = Resources.GetString(strKey, CultureInfo.CurrentUICulture);
            }
            return value ?? strKey;
        }

        /// <summary>Loads the strings before a page uses them.</summary>
        public static void FillResources()
        {
            Resources.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
        }
    }
}
