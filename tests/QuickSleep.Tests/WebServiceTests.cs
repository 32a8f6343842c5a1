/*
 * Tests the program's web service calls against a separate server process, WebServiceStub.exe, run
 * under mono. Each test wraps its calls in a WebService object. It gives the server a fresh data
 * folder holding the characteristics file and a chosen newest version. It starts the server on a
 * free loopback port and points the WebServiceUrl setting at it. Dispose empties the setting,
 * stops the server and deletes the folder, so later tests in the shared collection reach no
 * server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ESSaverBase;
using ESSaverProcess;
using ESSaverservice;
using Xunit;

namespace QuickSleep.Tests
{
    /// <summary>
    /// The program against the web service stand-in (stubs/webservice) on a free loopback port.
    /// </summary>
    [Collection("QuickSleep")]
    public class WebServiceTests
    {
        [Fact]
        public void StartStoresTheCharacteristicsOfACpuMissingFromTheDatabase()
        {
            using (new WebService("1.0.0.0"))
            {
                // With the table emptied, the CPU is missing, so the start must fetch its
                // characteristics from the service and store six rows for that CPU name.
                Db.Scalar("delete from tblCharacteristics");
                FrmQuickSleepMain form = Tray.Start();
                Assert.True(new Characteristics().CheckCharacteristics(form.essaversingleton.CPUType));
                Assert.Equal(6, Db.Count("select count(*) from tblCharacteristics where CPUName = @p0", form.essaversingleton.CPUType));
            }
        }

        [Fact]
        public void CheckVersionTellsWhetherTheServiceHoldsANewerVersion()
        {
            using (new WebService("9.1.0.0"))
            {
                WebServiceCaller caller = new WebServiceCaller();
                Assert.True(caller.CheckVersion(string.Empty));
                Assert.Equal("9.1.0.0", caller.RetrievedVersionString);
            }
            using (new WebService("0.9.0.0"))
            {
                Assert.False(new WebServiceCaller().CheckVersion(string.Empty));
            }
        }

        [Fact]
        public void ReportEssaverUseLeavesAReportWithTheService()
        {
            using (WebService service = new WebService("1.0.0.0"))
            {
                new WebServiceCaller().ReportEssaverUse();
                // The server writes received reports to reports.txt in its data folder, and the
                // report must carry this machine's name.
                Assert.Contains("machine=" + Environment.MachineName, File.ReadAllText(Path.Combine(service.Data, "reports.txt")));
            }
        }

        [Fact]
        public void WithoutAServiceSettingNothingIsCalledAndTheStartGoesOn()
        {
            // No WebService is active here, so the URL setting points nowhere. The caller reports
            // no connection, and the start still builds its process monitor.
            Assert.False(new WebServiceCaller().IsAbleToCommunicate());
            Assert.NotNull(Tray.Start().processmonitor);
        }

        /// <summary>
        /// Runs the stand-in with a data folder of its own, and points the WebServiceUrl setting at it.
        /// </summary>
        private sealed class WebService : IDisposable
        {
            /// <summary>
            /// A Guid in the folder name keeps each server's files apart.
            /// </summary>
            public readonly string Data = Path.Combine(Path.GetTempPath(), "quicksleep-webservice-" + Guid.NewGuid());
            private readonly Process server;

            public WebService(string newestVersion)
            {
                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebServiceStub.exe");
                Directory.CreateDirectory(Data);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "characteristics.txt"), Path.Combine(Data, "characteristics.txt"));
                File.WriteAllText(Path.Combine(Data, "version.txt"), newestVersion);
                // Binding port 0 lets the system choose a free port. The listener is stopped at
                // once so the server can bind that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", program, port, Data))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // Reading the first output line blocks until the server writes it, and only then
                // is the URL setting pointed at it.
                server.StandardOutput.ReadLine();
                RegistryReader.SetStringRegistryValue("CONFIGURATION", "WebServiceUrl", "http://127.0.0.1:" + port + "/");
            }

            public void Dispose()
            {
                // The URL is emptied first, so the program stops calling the server before it is
                // killed.
                RegistryReader.SetStringRegistryValue("CONFIGURATION", "WebServiceUrl", string.Empty);
                server.Kill();
                server.Dispose();
                Directory.Delete(Data, true);
            }
        }
    }
}
