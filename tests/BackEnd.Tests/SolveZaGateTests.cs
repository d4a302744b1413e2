/*
 * Black-box tests of the local SolveZa service, started through SolveZaHost for each test. They
 * cover port choice at start, the origin and caller-process gate, CORS preflight, routing and
 * method errors, and the busy answer. They also cover the fail messages for machines that cannot
 * update and the token rules for commands. Registry changes must be made before Start, because the
 * service reads them when it starts.
 */
using System;
using System.Diagnostics;
using System.IO;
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
    /// SolveZa's start, request gate, availability and token answers.
    /// </summary>
    public class SolveZaGateTests
    {
        /// <summary>
        /// Registry key whose removal or changed values make the machine unavailable in the theory
        /// below.
        /// </summary>
        const string ServiceKey = @"SOFTWARE\BRIVERIA\BRIVERIA System Control Interface";
        /// <summary>
        /// The plain GET most checks use; the router answers 400 when the version query is missing.
        /// </summary>
        const string ScanResult = "/Web/Update/GetScanResult?version=1";

        [Fact]
        public void StartsOnTheFirstPortThatNoOtherListenerHolds()
        {
            // Waits until at least two of the service's ports are free of listeners. The test then
            // holds the first one itself, so the service must log that port as removed and listen
            // on the next one.
            int[] free = SolveZaHost.WaitForFreePorts(2);
            var holder = new TcpListener(IPAddress.Loopback, free[0]);
            holder.Start();
            try
            {
                using (var host = new SolveZaHost().Start())
                {
                    Assert.Equal(free[1], host.Port);
                    Assert.Contains("Remove port: [" + free[0] + "]", host.Log);
                    Assert.Equal("SUCCESS", (string)host.Call("GET", ScanResult)["Status"]);
                }
            }
            finally
            {
                // Releasing the port in finally keeps a failed assertion from leaving it held for
                // later tests.
                holder.Stop();
            }
        }

        [Fact]
        public void GateLetsOnlyAnAllowedOriginFromATrustedLocalProcessThrough()
        {
            using (var host = new SolveZaHost().Start())
            {
                // A request carrying the allowed origin gets 200 and the origin echoed back. Any
                // other origin, or none at all, gets 403.
                var response = host.Send("GET", ScanResult);
                Assert.Equal(HttpStatusCode.OK, response.Status);
                Assert.Equal(SolveZaHost.AllowedOrigin, response.Headers["Access-Control-Allow-Origin"]);
                Assert.Equal(HttpStatusCode.Forbidden, host.Send("GET", ScanResult, origin: "https://origin01.example/").Status);
                Assert.Equal(HttpStatusCode.Forbidden, host.Send("GET", ScanResult, origin: null).Status);

                // The same request from a copy of curl that anybody may write is refused.
                string folder = Path.Combine(Path.GetTempPath(), "untrusted-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                string copy = Path.Combine(folder, "curl");
                File.Copy("/usr/bin/curl", copy);
                // The copy is made world-writable. The request from the system curl gets 200 and
                // the one from the copy gets 403, so the gate judges the calling process's
                // executable, not only the request.
                Process.Start("chmod", "0777 " + copy).WaitForExit();
                try
                {
                    Assert.Equal("200", Curl("/usr/bin/curl", host.Url(ScanResult)));
                    Assert.Equal("403", Curl(copy, host.Url(ScanResult)));
                }
                finally
                {
                    // Deletes the copy and its folder even when an assertion fails.
                    Directory.Delete(folder, true);
                }
            }
        }

        static string Curl(string curl, string url)
        {
            // -s, -o /dev/null and -w %{http_code} make curl print only the three-digit status, so
            // the returned string is compared directly to "200" or "403". The allowed origin is
            // always sent, so only the executable differs.
            var info = new ProcessStartInfo(curl, "-s -o /dev/null -w %{http_code} -H \"Origin: " + SolveZaHost.AllowedOrigin + "\" " + url) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void PreflightAndRoutingAnswers()
        {
            using (var host = new SolveZaHost().Start())
            {
                // A preflight from the allowed origin gets 200 with the allowed methods and
                // headers. A preflight from another origin gets 403 with no CORS headers.
                var preflight = host.Send("OPTIONS", "/Web/Update/StartScan");
                Assert.Equal(HttpStatusCode.OK, preflight.Status);
                Assert.Equal("GET, POST, OPTIONS", preflight.Headers["Access-Control-Allow-Methods"]);
                Assert.Equal("Content-Type", preflight.Headers["Access-Control-Allow-Headers"]);
                var refused = host.Send("OPTIONS", "/Web/Update/StartScan", origin: "https://elsewhere.example");
                Assert.Equal(HttpStatusCode.Forbidden, refused.Status);
                Assert.False(refused.Headers.ContainsKey("Access-Control-Allow-Methods"));
                // PUT is outside the allowed methods and is refused with 403, not routed.
                Assert.Equal(HttpStatusCode.Forbidden, host.Send("PUT", ScanResult).Status);

                // Each path breaks one segment: the area, the controller, the command, a command
                // under the wrong controller, a missing command and a missing version query. Every
                // one of them gets 400.
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Other/Update/GetScanResult?version=1").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/5/Update/GetScanResult?version=1").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Web/Other/GetScanResult?version=1").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Web/Update/Other?version=1").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Web/MachineStatus/GetScanResult?version=1").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Web/Update").Status);
                Assert.Equal(HttpStatusCode.BadRequest, host.Send("GET", "/Web/Update/GetScanResult").Status);
                // A known command with the wrong method gets 405. A valid token does not change
                // that.
                Assert.Equal(HttpStatusCode.MethodNotAllowed, host.Send("POST", ScanResult).Status);
                Assert.Equal(HttpStatusCode.MethodNotAllowed, host.Send("GET", "/Web/Update/StartScan?version=1&" + SolveZaHost.Token("StartScan")).Status);
            }
        }

        [Fact]
        public void BusyUpdateServiceAnswers503()
        {
            using (var host = new SolveZaHost().Start())
            using (var slowClient = new TcpClient())
            {
                // The raw socket sends only the headers, announcing a 100-byte body that never
                // follows. The request stays open and keeps the update service busy.
                slowClient.Connect(IPAddress.Loopback, host.Port);
                // StartScan holds the update service while it waits for a body that never comes.
                string head = "POST /Web/Update/StartScan?version=1&" + SolveZaHost.Token("StartScan") + " HTTP/1.1\r\nHost: 127.0.0.1\r\nOrigin: " + SolveZaHost.AllowedOrigin + "\r\nContent-Length: 100\r\n\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(head);
                slowClient.GetStream().Write(bytes, 0, bytes.Length);
                // The pause gives the service time to take up the stalled request before the
                // second one arrives.
                Thread.Sleep(1000);

                Assert.Equal(HttpStatusCode.ServiceUnavailable, host.Send("GET", ScanResult).Status);
                // Closing with zero linger resets the connection, so no TIME_WAIT is left on the
                // port for a later start to skip.
                slowClient.Client.Close(0);
            }
        }

        [Theory]
        [InlineData("S mode", "NOTSUPPORTSMODE")]
        [InlineData("service missing", "SERVICENOTAVAILABLE")]
        [InlineData("service not registered", "ASCINOTFOUND")]
        [InlineData("service too old", "SERVICENEEDUPDATE")]
        [InlineData("CDN off", "NOTSUPPORT")]
        [InlineData("model without auto-install", "NOTSUPPORTAUTOINSTALL")]
        public void UnavailableMachineGetsTheMatchingFailMessage(string machine, string message)
        {
            // The host is created but not started, so the copied registry can be changed first.
            // Dispose also works for a host that never started.
            using (var host = new SolveZaHost())
            {
                switch (machine)
                {
                    case "S mode": host.SetValue(@"SYSTEM\CurrentControlSet\Control\CI\Policy", "SkuPolicyRequired", 1); break;
                    case "service missing": host.DeleteKey(ServiceKey); break;
                    case "service not registered": host.DeleteKey(@"SYSTEM\CurrentControlSet\Services\BriveriaSystemControlInterface"); break;
                    case "service too old": host.SetValue(ServiceKey, "Version", "2.5.0.0"); break;
                    case "CDN off": host.SetValue(ServiceKey, "CdnEnable", 0); break;
                    case "model without auto-install": host.SetValue(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", "UNLISTED-MODEL"); break;
                }
                host.Start();

                // Call requires 200, so unavailability shows up as a FAIL body rather than an HTTP
                // error.
                JObject answer = host.Call("GET", ScanResult);

                Assert.Equal("FAIL", (string)answer["Status"]);
                Assert.Equal(message, (string)answer["Message"]);
                // Result is present but holds JSON null.
                Assert.Equal(JTokenType.Null, answer["Result"].Type);
            }
        }

        [Fact]
        public void CommandsThatChangeTheMachineNeedAValidToken()
        {
            using (var host = new SolveZaHost().Start())
            {
                // Appends the query to a StartReboot request and returns only the Message, since
                // every answer here is 200.
                Func<string, string> reboot = query => (string)host.Call("GET", "/Web/Update/StartReboot?version=1" + query)["Message"];

                Assert.Equal("SUCCESS", reboot("&" + SolveZaHost.Token("StartReboot")));
                Assert.Equal("SIGNATUREINVALID", reboot(""));
                // An expiry with no signature is still invalid.
                Assert.Equal("SIGNATUREINVALID", reboot("&expires=" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60)));
                // A token that ended ten seconds ago is reported as expired, not as invalid.
                Assert.Equal("SIGNATUREEXPIRED", reboot("&" + SolveZaHost.Token("StartReboot", -10)));
                // A properly signed token for StartScan does not authorize StartReboot.
                Assert.Equal("SIGNATUREINVALID", reboot("&" + SolveZaHost.Token("StartScan")));
                // A single character prefixed to the signature is enough to make it invalid.
                Assert.Equal("SIGNATUREINVALID", reboot("&" + SolveZaHost.Token("StartReboot").Replace("signature=", "signature=0")));
            }
        }
    }
}
