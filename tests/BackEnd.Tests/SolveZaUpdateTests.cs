/*
 * Drives the Update web commands of a started SolveZaHost from scan to install to reboot. Each
 * test issues StartScan, StartInstall or StartReboot through Action, then reads state back by
 * polling GetScanResult and GetInstallResult. ScanToTheEnd has to finish before an install,
 * because installs are refused without scan data. PollInstall drains an install until
 * FinalResponse so later commands see the finished state. One test points the host at a local
 * HttpListener whose slow answers keep the scan in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Scan, install and reboot through the Update service, against the stand-ins.
    /// </summary>
    public class SolveZaUpdateTests
    {
        /// <summary>
        /// Valid StartScan body; the refusal test shows that dropping website, or naming another
        /// domain, gets REJECT_INVALIDREQUEST.
        /// </summary>
        const string Scan = "{\"website\":\"global\",\"domain\":\"Global\"}";

        static string Action(SolveZaHost host, string method, string command, string body = null)
        {
            // Every command carries version=1 plus the query text SolveZaHost.Token builds from
            // the command name.
            string path = "/Web/Update/" + command + "?version=1&" + SolveZaHost.Token(command);
            // Only the Action string is kept, such as SUCCESS or one of the REJECT_ values the
            // tests compare against.
            return (string)host.Call(method, path, body)["Result"]["Action"];
        }

        static JObject ScanResult(SolveZaHost host)
        {
            return (JObject)host.Call("GET", "/Web/Update/GetScanResult?version=1")["Result"];
        }

        static JObject InstallResult(SolveZaHost host)
        {
            // The as cast gives null when InstallResult is not an object, which lets the refusal
            // test see that a rejected install left no result.
            return host.Call("GET", "/Web/Update/GetInstallResult?version=1")["Result"]["InstallResult"] as JObject;
        }

        static JArray ScanToTheEnd(SolveZaHost host)
        {
            Assert.Equal("SUCCESS", Action(host, "POST", "StartScan", Scan));
            // Polls every 200 ms for up to 30 seconds. After the deadline the last status is
            // asserted anyway, so a scan still SCANNING fails the test instead of hanging it.
            var deadline = DateTime.Now.AddSeconds(30);
            JObject result;
            while ((string)(result = ScanResult(host))["ScanStatus"] == "SCANNING" && DateTime.Now < deadline)
                Thread.Sleep(200);
            Assert.Equal("SCANCOMPLETE", (string)result["ScanStatus"]);
            return (JArray)result["ScanList"];
        }

        static string Install(IEnumerable<string> ids)
        {
            // Builds an InstallItems array with one ID object per id; an empty sequence gives an
            // empty array, which the host rejects.
            return new JObject { ["InstallItems"] = new JArray(ids.Select(id => new JObject { ["ID"] = id })) }.ToString();
        }

        /// <summary>
        /// Every poll of GetInstallResult until FinalResponse.
        /// </summary>
        static List<JObject> PollInstall(SolveZaHost host)
        {
            var polls = new List<JObject>();
            // The do-while always takes at least one poll, with no delay between polls, and the
            // cap of 50 ends the loop if FinalResponse never turns true.
            do
            {
                polls.Add(InstallResult(host));
            } while (!(bool)polls.Last()["FinalResponse"] && polls.Count < 50);
            return polls;
        }

        static Dictionary<string, JObject> ByName(JObject installResult)
        {
            // Keys each AllDriversProgress entry by its ID; ToDictionary throws on a repeated ID,
            // so a duplicate entry fails the test.
            return installResult["AllDriversProgress"].ToDictionary(p => (string)p["ID"], p => (JObject)p);
        }

        [Fact]
        public void ScanListsTheCatalogueItemsOfThisModel()
        {
            using (var host = new SolveZaHost().Start())
            {
                // Before any scan the status is NONE.
                Assert.Equal("NONE", (string)ScanResult(host)["ScanStatus"]);

                JArray list = ScanToTheEnd(host);

                JObject result = ScanResult(host);
                Assert.Equal("3.2.0.0", (string)result["ASCIVersion"]);
                Assert.Equal("100", (string)result["ScanProgress"]);
                Assert.Equal(new[] { "Chipset Driver", "Audio Driver", "BIOS Update" }, list.Select(i => (string)i["Name"]));
                // Single also asserts that exactly one item has Tid 1.
                JToken bios = list.Single(i => (int)i["Tid"] == 1);
                Assert.Equal("V305", (string)bios["VersionOld"]);
                Assert.Equal("V310", (string)bios["VersionNew"]);
                Assert.True((bool)bios["ACPowerFlag"]);
                Assert.Equal("Audio Driver", (string)list[1]["Description"]);
            }
        }

        [Fact]
        public void InstallRunsTheChosenItemsUntilTheFinalResponse()
        {
            using (var host = new SolveZaHost().Start())
            {
                // IDs are only known after a scan, so items are looked up by name and then by ID.
                var ids = ScanToTheEnd(host).ToDictionary(i => (string)i["Name"], i => (string)i["ID"]);

                // An unrecognised ID does not reject the request; it comes back as its own
                // NOTFOUND entry.
                Assert.Equal("SUCCESS", Action(host, "POST", "StartInstall", Install(ids.Values.Concat(new[] { "unknown-id" }))));
                JObject last = PollInstall(host).Last();

                var progress = ByName(last);
                Assert.True((bool)last["FinalResponse"]);
                Assert.Equal("INSTALLED", (string)progress[ids["Chipset Driver"]]["Status"]);
                Assert.Equal("REBOOT", (string)progress[ids["Audio Driver"]]["Status"]);
                Assert.Equal("REBOOT", (string)progress[ids["BIOS Update"]]["Status"]);
                Assert.Equal("NOTFOUND", (string)progress["unknown-id"]["Status"]);
                // Two items ending in REBOOT make ExistRebootItem true.
                Assert.True((bool)last["ExistRebootItem"]);
            }
        }

        [Fact]
        public void InstallQueuesDriversBeforeBiosAndReportsTheMeanUntilNothingIsLeft()
        {
            using (var host = new SolveZaHost().Start())
            {
                var ids = ScanToTheEnd(host).ToDictionary(i => (string)i["Name"], i => (string)i["ID"]);
                // The BIOS is asked for first, yet it waits for the drivers.
                Action(host, "POST", "StartInstall", Install(new[] { ids["BIOS Update"], ids["Chipset Driver"], ids["Audio Driver"], "unknown-id" }));

                // Every poll is checked, not only the last, so the ordering must hold at each
                // step.
                foreach (JObject poll in PollInstall(host))
                {
                    var entries = poll["AllDriversProgress"].ToList();
                    var statuses = ByName(poll).ToDictionary(p => p.Key, p => (string)p.Value["Status"]);
                    bool driversBusy = new[] { "Chipset Driver", "Audio Driver" }.Any(n => statuses[ids[n]] == "WAITING" || statuses[ids[n]] == "UPDATING");
                    bool anyBusy = statuses.Values.Any(s => s == "WAITING" || s == "UPDATING");

                    // While either driver is WAITING or UPDATING, the BIOS must still be WAITING,
                    // even though it was listed first in the request.
                    Assert.False(driversBusy && statuses[ids["BIOS Update"]] != "WAITING");
                    // OverallPercentage is the truncated mean over every entry, the NOTFOUND one
                    // included; for example 100, 50, 0 and 0 give 37.5, which is reported as 37.
                    Assert.Equal((int)entries.Average(e => (int)e["PercentageCompleted"]), (int)poll["OverallPercentage"]);
                    // FinalResponse is true exactly when no entry is WAITING or UPDATING.
                    Assert.Equal(!anyBusy, (bool)poll["FinalResponse"]);
                }
            }
        }

        [Fact]
        public void RebootFlashesTheStagedBiosThenRebootsThenHasNothingToDo()
        {
            using (var host = new SolveZaHost().Start())
            {
                // With nothing installed, a reboot has nothing to do.
                Assert.Equal("REJECT_NONEED", Action(host, "GET", "StartReboot"));
                var ids = ScanToTheEnd(host).Select(i => (string)i["ID"]);
                Action(host, "POST", "StartInstall", Install(ids));
                PollInstall(host);

                // The first reboot after the install handles the BIOS, the second the plain
                // reboot, and the third finds nothing left.
                Assert.Equal("SUCCESS", Action(host, "GET", "StartReboot"));
                // Assert.Contains on strings checks that the logged text holds the phrase.
                Assert.Contains("BIOS update in UEFI requested", host.LogWith("BIOS update in UEFI requested"));
                Assert.Equal("SUCCESS", Action(host, "GET", "StartReboot"));
                Assert.Contains("Reboot requested", host.LogWith("Reboot requested"));
                Assert.Equal("REJECT_NONEED", Action(host, "GET", "StartReboot"));
            }
        }

        [Fact]
        public void UpdateCommandsRefuseWhatTheStateDoesNotAllow()
        {
            using (var host = new SolveZaHost().Start())
            {
                Assert.Equal("REJECT_INVALIDREQUEST", Action(host, "POST", "StartScan", "{\"domain\":\"Global\"}"));
                Assert.Equal("REJECT_INVALIDREQUEST", Action(host, "POST", "StartScan", "{\"website\":\"global\",\"domain\":\"EU\"}"));
                // An install before any scan is refused for lack of scan data.
                Assert.Equal("REJECT_NOSCANDATA", Action(host, "POST", "StartInstall", Install(new[] { "unknown-id" })));

                var ids = ScanToTheEnd(host).Select(i => (string)i["ID"]).ToList();
                Assert.Equal("REJECT_INVALIDREQUEST", Action(host, "POST", "StartInstall", Install(new string[0])));
                // The rejected empty install leaves no InstallResult object behind.
                Assert.Null(InstallResult(host));
                Assert.Equal("SUCCESS", Action(host, "POST", "StartInstall", Install(ids)));
                Assert.Equal("REJECT_INSTALLING", Action(host, "POST", "StartScan", Scan));
                Assert.Equal("REJECT_INSTALLING", Action(host, "POST", "StartInstall", Install(ids)));
                Assert.Equal("REJECT_INSTALLING", Action(host, "GET", "StartReboot"));
                // While installing, ScanList comes back as a JSON null.
                Assert.Equal(JTokenType.Null, ScanResult(host)["ScanList"].Type);

                PollInstall(host);
                // A finished install consumes the scan data, and items left needing a reboot block
                // a new scan.
                Assert.Equal("REJECT_NOSCANDATA", Action(host, "POST", "StartInstall", Install(ids)));
                Assert.Equal("REJECT_NEEDREBOOT", Action(host, "POST", "StartScan", Scan));
            }
        }

        [Fact]
        public void ScanInProgressHoldsAt90AndRefusesAnotherScanOrAnInstall()
        {
            // A support site that answers the auto-install question at once and every catalogue
            // call only after a long wait, so the scan keeps running.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 makes the OS choose a free port; it is read and released so HttpListener can
            // bind it.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var site = new HttpListener())
            {
                site.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                site.Start();
                // A background thread does not keep the test process alive after the test ends.
                new Thread(() => ServeSlowly(site)) { IsBackground = true }.Start();

                using (var host = new SolveZaHost { SupportSiteUrl = "http://127.0.0.1:" + port }.Start())
                {
                    Assert.Equal("SUCCESS", Action(host, "POST", "StartScan", Scan));
                    // Five seconds lets the scan reach its waiting point, well inside the
                    // 15-second delay in ServeSlowly.
                    Thread.Sleep(5000);

                    JObject result = ScanResult(host);
                    Assert.Equal("SCANNING", (string)result["ScanStatus"]);
                    // Progress stays at 90 while the catalogue calls are pending.
                    Assert.Equal("90", (string)result["ScanProgress"]);
                    Assert.Equal("REJECT_SCANNING", Action(host, "POST", "StartScan", Scan));
                    // The install is refused as REJECT_SCANNING, not REJECT_NOSCANDATA.
                    Assert.Equal("REJECT_SCANNING", Action(host, "POST", "StartInstall", Install(new[] { "unknown-id" })));
                }
            }
        }

        static void ServeSlowly(HttpListener site)
        {
            while (site.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = site.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once the listener is disposed, which ends the loop.
                    return;
                }
                // Each request is answered on the thread pool so a 15-second sleep does not block
                // accepting the next one.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Only paths ending in /CheckModelExists are answered at once, with
                    // auto_install true; any other path waits 15 seconds and then gets FAIL.
                    bool autoInstall = context.Request.Url.AbsolutePath.EndsWith("/CheckModelExists");
                    if (!autoInstall)
                        Thread.Sleep(15000);
                    byte[] body = Encoding.UTF8.GetBytes(autoInstall ? "{\"Status\":\"SUCCESS\",\"Result\":{\"Obj\":{\"auto_install\":true}}}" : "{\"Status\":\"FAIL\"}");
                    // The write can fail once the listener has closed, so errors are ignored.
                    try
                    {
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
    }
}
