namespace OrgChart_DAL
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using Microsoft.SharePoint.Utilities;

    /// <summary>The files of save-as-image: the chart page saved as HTML, the converter run on it and the image read back.</summary>
    public class PrintOperations
    {
        private static readonly PrintOperations instance = new PrintOperations();

        private PrintOperations()
        {
        }

        public static PrintOperations Instance
        {
            get { return instance; }
        }

        /// <summary>Writes the page in the named encoding (UTF-8 when none is named), creating its folder.</summary>
        public void SaveHTMLFile(string StrFilePath, string StrHTML, string StrRequestEncoding)
        {
            Encoding encoding = string.IsNullOrEmpty(StrRequestEncoding) ? Encoding.UTF8 : Encoding.GetEncoding(StrRequestEncoding);
            string folder = Path.GetDirectoryName(StrFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(StrFilePath, StrHTML, encoding);
        }

        /// <summary>Runs the HTML-to-image converter (called as: converter page image) and waits for it.</summary>
        public void ConvertToImage(string StrExePath, string StrHtmlFilePath, string StrImagePath)
        {
            ProcessStartInfo start = new ProcessStartInfo(StrExePath, "\"" + StrHtmlFilePath + "\" \"" + StrImagePath + "\"");
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                string errors = process.StandardError.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(StrExePath + " did not finish converting " + StrHtmlFilePath + ".");
                }
                if (process.ExitCode != 0 || !File.Exists(StrImagePath))
                {
                    throw new IOException(StrExePath + " could not convert " + StrHtmlFilePath + " (exit code " + process.ExitCode + "): " + errors);
                }
            }
        }

        public void GetImageBytes(string StrImagePath, ref byte[] data)
        {
            data = File.ReadAllBytes(StrImagePath);
        }

        public void GetImageBytes(Stream ImageStream, ref byte[] data)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                ImageStream.CopyTo(copy);
                data = copy.ToArray();
            }
        }

        /// <summary>The folder on disk that SharePoint serves as /_layouts.</summary>
        public string GetLayoutsPath(string StrWebAppName)
        {
            return SPUtility.GetGenericSetupPath("template\\layouts");
        }
    }
}
