using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs SolveZa.exe under Mono as README's start does: a registry of its own (a copy of
    /// stubs/machine-registry that a test may change first), the support-site stand-in, and a
    /// token key. Requests come from this process, which is the caller that SolveZa checks.
    /// </summary>
    public sealed class SolveZaHost : IDisposable
    {
        public const string AllowedOrigin = "https://origin01.example";
        const string TokenKey = "test-token-key";

        public static readonly string Root = FindRoot();
        readonly string registry = Path.Combine(Path.GetTempPath(), "solveza-test-" + Guid.NewGuid().ToString("N"));
        readonly List<string> output = new List<string>();
        Process solveZa;
        Process supportSite;

        public int Port { get; private set; }
        public string SupportSiteUrl { get; set; }

        public SolveZaHost()
        {
            CopyDirectory(Path.Combine(Root, "stubs", "machine-registry"), registry);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        static void CopyDirectory(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = to + file.Substring(from.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        string KeyDirectory(string keyPath)
        {
            return Path.Combine(registry, "LocalMachine", keyPath.ToLowerInvariant().Replace('\\', '/'));
        }

        /// <summary>
        /// Sets a value in HKLM the way Mono keeps it: values.xml in the key's folder.
        /// </summary>
        public SolveZaHost SetValue(string keyPath, string name, object value)
        {
            string file = Path.Combine(KeyDirectory(keyPath), "values.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            doc.Root.Elements("value").Where(e => (string)e.Attribute("name") == name).Remove();
            doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value));
            doc.Save(file);
            return this;
        }

        public SolveZaHost DeleteKey(string keyPath)
        {
            Directory.Delete(KeyDirectory(keyPath), true);
            return this;
        }

        /// <summary>
        /// Waits (up to a TIME_WAIT's minute) until Mono reports no connection on at least
        /// <paramref name="count"/> of SolveZa's ports, and returns those ports.
        /// </summary>
        public static int[] WaitForFreePorts(int count)
        {
            int[] free;
            var deadline = DateTime.Now.AddSeconds(70);
            while ((free = new[] { 24830, 24831, 24832 }.Except(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(e => e.Port)).ToArray()).Length < count && DateTime.Now < deadline)
                Thread.Sleep(500);
            return free;
        }

        public SolveZaHost Start()
        {
            WaitForFreePorts(1);
            if (SupportSiteUrl == null)
            {
                supportSite = Run("python3", Quote(Path.Combine(Root, "stubs", "support-site", "server.py")) + " --port 0", null);
                SupportSiteUrl = supportSite.StandardOutput.ReadLine();
            }
            // Run in the registry's folder, where the service's queue marker file then lands.
            solveZa = Run("mono", Quote(Path.Combine(Root, "SolveZa", "bin", Configuration, "net48", "SolveZa.exe")), new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", registry },
                { "SOLVEZA_SUPPORT_SITE", SupportSiteUrl },
                { "SOLVEZA_TOKEN_KEY", TokenKey }
            }, registry);
            solveZa.OutputDataReceived += (s, e) => { lock (output) { if (e.Data != null) output.Add(e.Data); } };
            solveZa.BeginOutputReadLine();
            var deadline = DateTime.Now.AddSeconds(20);
            while (!Log.Contains("Listening ..."))
            {
                if (DateTime.Now > deadline || solveZa.HasExited)
                {
                    string log = Log;
                    Dispose();
                    throw new InvalidOperationException("SolveZa did not start:\n" + log);
                }
                Thread.Sleep(50);
            }
            Port = int.Parse(Regex.Matches(Log, @"Try port: \[(\d+)\]").Cast<Match>().Last().Groups[1].Value);
            return this;
        }

        static string Configuration => new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;

        static string Quote(string path) => "\"" + path + "\"";

        static Process Run(string program, string arguments, Dictionary<string, string> environment, string workingDirectory = null)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            if (workingDirectory != null)
                info.WorkingDirectory = workingDirectory;
            foreach (var pair in environment ?? new Dictionary<string, string>())
                info.EnvironmentVariables[pair.Key] = pair.Value;
            return Process.Start(info);
        }

        public string Log
        {
            get { lock (output) { return string.Join("\n", output); } }
        }

        /// <summary>
        /// The log once it holds the text, or as it stands after five seconds: SolveZa's output is
        /// read in the background and may arrive after the answer to the request that wrote it.
        /// </summary>
        public string LogWith(string text)
        {
            var deadline = DateTime.Now.AddSeconds(5);
            while (!Log.Contains(text) && DateTime.Now < deadline)
                Thread.Sleep(50);
            return Log;
        }

        public string Url(string path) => string.Format("http://127.0.0.1:{0}{1}", Port, path);

        /// <summary>
        /// The token that the token-service stand-in signs for a command, valid for the given
        /// seconds (negative for one already expired).
        /// </summary>
        public static string Token(string command, int seconds = 300)
        {
            var info = new ProcessStartInfo("python3", Quote(Path.Combine(Root, "stubs", "token-service", "sign.py")) + " " + command + " " + seconds) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["SOLVEZA_TOKEN_KEY"] = TokenKey;
            using (var sign = Process.Start(info))
            {
                return sign.StandardOutput.ReadToEnd().Trim();
            }
        }

        public class Reply
        {
            public HttpStatusCode Status;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Body;
        }

        /// <summary>
        /// One request on its own kept-alive connection, which the client resets (closes with no
        /// linger) once the answer is read. That leaves no TIME_WAIT on SolveZa's port: Mono counts every connection on a
        /// port, not only listeners, as holding it, and a later start would skip that port.
        /// </summary>
        public Reply Send(string method, string path, string body = null, string origin = AllowedOrigin)
        {
            using (var tcp = new TcpClient())
            {
                tcp.Connect(IPAddress.Loopback, Port);
                byte[] content = Encoding.UTF8.GetBytes(body ?? string.Empty);
                var head = new StringBuilder().AppendFormat("{0} {1} HTTP/1.1\r\nHost: 127.0.0.1:{2}\r\n", method, path, Port);
                if (origin != null)
                    head.AppendFormat("Origin: {0}\r\n", origin);
                head.AppendFormat("Content-Type: application/json\r\nContent-Length: {0}\r\n\r\n", content.Length);
                byte[] request = Encoding.ASCII.GetBytes(head.ToString()).Concat(content).ToArray();
                NetworkStream stream = tcp.GetStream();
                stream.Write(request, 0, request.Length);

                var reply = new Reply();
                string line = ReadLine(stream);
                reply.Status = (HttpStatusCode)int.Parse(line.Split(' ')[1]);
                while ((line = ReadLine(stream)).Length > 0)
                    reply.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                var bytes = new byte[reply.Headers.TryGetValue("Content-Length", out string length) ? int.Parse(length) : 0];
                for (int read = 0; read < bytes.Length; )
                    read += stream.Read(bytes, read, bytes.Length - read);
                reply.Body = Encoding.UTF8.GetString(bytes);
                // Mono's Dispose would end the connection with a FIN, whatever the linger state.
                tcp.Client.Close(0);
                return reply;
            }
        }

        static string ReadLine(NetworkStream stream)
        {
            var line = new StringBuilder();
            for (int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte())
                line.Append((char)c);
            return line.ToString().TrimEnd('\r');
        }

        /// <summary>
        /// Sends a request that must be answered 200 and returns its JSON body.
        /// </summary>
        public JObject Call(string method, string path, string body = null)
        {
            Reply reply = Send(method, path, body);
            if (reply.Status != HttpStatusCode.OK)
                throw new InvalidOperationException(string.Format("{0} {1}: {2}\n{3}", method, path, reply.Status, Log));
            return JObject.Parse(reply.Body);
        }

        public void Dispose()
        {
            foreach (Process process in new[] { solveZa, supportSite }.Where(p => p != null))
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
            solveZa = supportSite = null;
            if (Directory.Exists(registry))
                Directory.Delete(registry, true);
        }
    }
}
