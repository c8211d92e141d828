/*
 * Static pass-throughs to the OrgChart_DAL.PrintOperations singleton for saving HTML, converting
 * it to an image, reading image bytes and finding the layouts path. Each call logs any exception.
 * Only SaveHTMLFile rethrows; the image methods swallow the error, and GetLayoutsPath returns an
 * empty string instead.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.IO;
using OrgChart_DAL;

namespace OrgChart_BOL
{
    public class PrintOperations
    {
        public static void SaveHTMLFile(string StrFilePath, string StrHTML, string StrRequestEncoding)
        {
            try
            {
                OrgChart_DAL.PrintOperations printDAL = OrgChart_DAL.PrintOperations.Instance;
                printDAL.SaveHTMLFile(StrFilePath, StrHTML, StrRequestEncoding);
            }
            catch (Exception ex)
            {
                // The log entry joins the message, stack trace and inner exception, or "None" when
                // there is no inner exception.
                Logger.Instance.LogComment(ex.Message + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
                // A bare throw rethrows while keeping the original stack trace, so the caller sees
                // that saving failed.
                throw;
            }
        }

        public static void ConvertToImage(string StrExePath, string StrHtmlFilePath, string StrImagePath)
        {
            try
            {
                OrgChart_DAL.PrintOperations printDAL = OrgChart_DAL.PrintOperations.Instance;
                printDAL.ConvertToImage(StrExePath, StrHtmlFilePath, StrImagePath);
            }
            catch (Exception ex)
            {
                // The error is not rethrown, so a caller learns of a failed conversion only from a
                // missing or stale image file.
                Logger.Instance.LogComment(ex.Message + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
            }
        }

        public static void GetImageBytes(string StrImagePath, ref byte[] data)
        {
            try
            {
                OrgChart_DAL.PrintOperations printDAL = OrgChart_DAL.PrintOperations.Instance;
                // On failure nothing is rethrown, so the caller cannot tell from this call alone
                // whether data was filled.
                printDAL.GetImageBytes(StrImagePath, ref data);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.Message + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
            }
        }

        public static void GetImageBytes(Stream ImageStream, ref byte[] data)
        {
            try
            {
                OrgChart_DAL.PrintOperations printDAL = OrgChart_DAL.PrintOperations.Instance;
                printDAL.GetImageBytes(ImageStream, ref data);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.Message + "  Stack Trace: " + ex.StackTrace + "  InnerException: " + (ex.InnerException == null ? "None" : ex.InnerException.ToString()));
            }
        }

        public static string GetLayoutsPath(string StrWebAppName)
        {
            try
            {
                OrgChart_DAL.PrintOperations printDAL = OrgChart_DAL.PrintOperations.Instance;
                return printDAL.GetLayoutsPath(StrWebAppName);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogComment(ex.ToString());
                // Callers get an empty string instead of an exception and must check for it before
                // building paths.
                return string.Empty;
            }
        }
    }
}
