/*
 * Starts the host through start.sh as a user would, on a copy of its farm.xml moved to a free port
 * and given absolute paths, then checks the running site end to end. After the start it reads the
 * script output and each feature's activation log, downloads the home page, images and a layouts
 * page, and calls the WCF service by SOAP. It then deactivates 1OrgChart with stsadm.exe under
 * mono on the same farm data file and checks the page again. The finally block stops the host and
 * puts back the web.config that start.sh rewrote, whatever failed before.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Features.Tests
{
    /// <summary>The host started as a user starts it (host/start.sh), on a farm data file of its own.</summary>
    public class HostTests
    {
        [Fact]
        public void StartScript_ServesThePage_WithTheProductsFeaturesActivated()
        {
            string host = Path.Combine(TestFarm.RepoRoot, "host");
            // Only this port is chosen here; start.sh also needs the one 1000 above it, which
            // FreePort checks too.
            string url = "http://127.0.0.1:" + FreePort() + "/";
            string folder = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The copy sits in a temporary folder rather than in host, so the fixed URL is swapped
            // for the chosen one and the relative setup and application folders for absolute paths
            // into host.
            string farm = File.ReadAllText(Path.Combine(host, "farm.xml"))
                .Replace("http://127.0.0.1:8090/", url)
                .Replace("SetupPath=\"../12\"", "SetupPath=\"" + Path.Combine(host, "12") + "\"")
                .Replace("Folder=\"..\"", "Folder=\"" + host + "\"");
            File.WriteAllText(Path.Combine(folder, "farm.xml"), farm);
            string[] logs = new[] { "1OrgChart", "CysaVik" }.Select(f => Path.Combine(host, "12", "TEMPLATE", "FEATURES", f, "LogFiles", "FeatureLog.txt")).ToArray();
            // Removing old logs means the activation check below can only pass on entries this run
            // wrote.
            foreach (string log in logs) File.Delete(log);
            string webConfig = File.ReadAllText(Path.Combine(host, "web.config"));
            try
            {
                string output = Run(host, folder, "");
                Assert.Contains(url, output);
                // the features' receivers log their activation into the LogFiles folder each feature ships
                foreach (string log in logs) Assert.Contains("_FeatureActivated_", File.ReadAllText(log));

                // WebClient throws on an error status, so a failed download fails the test by
                // itself; the downloads below without an assert rely on that.
                string page = new WebClient().DownloadString(url);

                Assert.Contains("<h1 id=\"siteTitle\">Org Chart Host</h1>", page);
                Assert.Contains("<span class=\"feature\">CysaVikFarmInstaller</span>", page);
                Assert.Contains("<span class=\"list\">1OrgChartUserInfoList</span>", page);
                Assert.Contains("<span class=\"resource\">CysaVik/CysaVik.resx</span>", page);

                // on this port: /_LAYOUTS/ and /_layouts/Images/ in any case, and the WCF service reads the served site (the
                // create-view page makes the user information list the view reads)
                new WebClient().DownloadData(url + "_LAYOUTS/OrgChart%20Web%20Pages/Images/indicator.gif");
                new WebClient().DownloadData(url + "_layouts/Images/CysaVik/Line.png");
                new WebClient().DownloadString(url + "_layouts/CysaVik/Pages/CCCreateView.aspx?wpid=CysaVikChart&Source=/");
                var soap = new WebClient();
                soap.Headers["Content-Type"] = "text/xml; charset=utf-8";
                // The SOAPAction header picks GetInitialData on the I1OrgChartUsers contract, and
                // the envelope passes the same web part id the create-view page was given.
                soap.Headers["SOAPAction"] = "\"http://tempuri.org/I1OrgChartUsers/GetInitialData\"";
                Assert.Contains("AccountName=\"CONTOSO\\cto\"", soap.UploadString(url + "_layouts/CysaVik/Service/CysaVik.svc",
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetInitialData xmlns=\"http://tempuri.org/\"><viewId>1</viewId><webPartId>CysaVikChart</webPartId></GetInitialData></s:Body></s:Envelope>"));

                // a feature deactivated through the stsadm stand-in shows on the running site: its list is gone
                var stsadm = new ProcessStartInfo("mono", "\"" + Path.Combine(host, "bin", "stsadm.exe") + "\" -o deactivatefeature -name 1OrgChart -url " + url) { UseShellExecute = false };
                // Same farm data file as the host, so the deactivation lands in the data the
                // running site serves.
                stsadm.EnvironmentVariables["SHAREPOINT_FARM_DATA"] = Path.Combine(folder, "farm.xml");
                // Waiting for exit before reading the page keeps the check from racing the
                // deactivation.
                using (Process process = Process.Start(stsadm)) { process.WaitForExit(); Assert.Equal(0, process.ExitCode); }
                page = new WebClient().DownloadString(url);
                Assert.DoesNotContain("<span class=\"feature\">1OrgChart</span>", page);
                Assert.DoesNotContain("<span class=\"list\">1OrgChartUserInfoList</span>", page);
                // CysaVik's list stays, so only the named feature was deactivated.
                Assert.Contains("<span class=\"list\">CysaVikChart_CysaVikViewList</span>", page);
            }
            finally
            {
                // Stopping in finally keeps the host from running on after a failed assertion; a
                // failing stop itself fails the test through Run.
                Run(host, folder, "stop");
                File.WriteAllText(Path.Combine(host, "web.config"), webConfig); // start pointed it at this port
            }
        }

        /// <summary>A port free on 127.0.0.1 with the one 1000 above it (the FastCGI port start.sh uses).</summary>
        private static int FreePort()
        {
            // Starts at a random port from 18000 to 37999 and climbs; for a start of 23000 it
            // checks 23000 with 24000, then 23001 with 24001, and so on.
            for (int port = 18000 + new Random().Next(20000); ; port++)
            {
                if (Free(port) && Free(port + 1000)) return port;
            }
        }

        private static bool Free(int port)
        {
            try
            {
                // Binding and releasing a listener on loopback is the test; a SocketException
                // means the port is taken.
                var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        private static string Run(string host, string folder, string argument)
        {
            var start = new ProcessStartInfo("sh", "\"" + Path.Combine(host, "start.sh") + "\" " + argument)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The farm data path, a run folder inside the test's temporary folder and NO_BUILD=1
            // reach the script only through its environment.
            start.EnvironmentVariables["SHAREPOINT_FARM_DATA"] = Path.Combine(folder, "farm.xml");
            start.EnvironmentVariables["HOST_RUN"] = Path.Combine(folder, "run");
            start.EnvironmentVariables["NO_BUILD"] = "1";
            using (Process process = Process.Start(start))
            {
                string error = null;
                // Standard error is collected by events while standard output is read to the end,
                // so a full error pipe cannot block the script while this thread waits on output.
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) error += e.Data + "\n"; };
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The message carries both streams, so a failed start or stop shows why.
                Assert.True(process.ExitCode == 0, "start.sh " + argument + " failed: " + output + error);
                return output;
            }
        }
    }
}
