/*
 * Starts the local HTTP endpoint. It resolves failed assembly loads from embedded resources, drops
 * candidate ports that something is already listening on, and serves requests on the IPv4 loopback
 * address. Each accepted request goes to RequestManager on a thread-pool task, so the accept loop
 * is not blocked while a command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolveZa.Manager;
using BRIVERIA_RPCClientRTDll;

namespace SolveZa
{
    class Program
    {
        const string className = nameof(Program);

        /// <summary>
        /// Candidate ports in the order they are tried; FindAvailablePort removes any that are
        /// already in use.
        /// </summary>
        static List<int> availablePorts = new List<int>()
        {
            24830,
            24831,
            24832
        };

        static void Main(string[] args)
        {
            // Registered first so that later assembly loads that fail can fall back to the
            // resources embedded in this executable.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

            FindAvailablePort();

            // StartListener blocks in its accept loop and returns only after an exception. The
            // next port is tried only when the previous one fails, for example when Start cannot
            // bind it.
            foreach (var port in availablePorts)
            {
                StartListener(port);
            }
        }
        
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            // Matches by suffix, so the first resource name ending in, for example, "Foo.dll" is
            // used. Returning null lets the runtime report the load failure.
            string dllName = new AssemblyName(args.Name).Name + ".dll";
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            
            string resourceName = thisAssembly.GetManifestResourceNames()
                .FirstOrDefault(name => name.EndsWith(dllName));
            if (resourceName == null)
            {
                return null;
            }

            using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                
                byte[] rawAssembly = new byte[stream.Length];
                stream.Read(rawAssembly, 0, rawAssembly.Length);
                return Assembly.Load(rawAssembly);
            }
        }

        static void FindAvailablePort()
        {
            // A port in use on any local address is removed. The loop walks the listener array,
            // not availablePorts, so removing from the list inside it is allowed.
            IPEndPoint[] tcpListeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            foreach (var connection in tcpListeners)
            {
                var port = connection.Port;
                if (availablePorts.Contains(port))
                {
                    LogManager.WriteLine(className, string.Format("Remove port: [{0}]", port));
                    availablePorts.Remove(port);
                }
            }
        }
        
        static void StartListener(int port)
        {
            try
            {
                using (var listener = new HttpListener())
                {
                    LogManager.WriteLine(className, string.Format("Try port: [{0}]", port));

                    listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                    listener.Start();

                    LogManager.WriteLine(className, "Listening ...");
                    while (true)
                    {
                        // GetContext blocks until a request arrives. The loop never ends normally,
                        // so the listener is disposed only when an exception escapes.
                        HttpListenerContext context = listener.GetContext();
                        // context is declared inside the loop, so each task captures its own
                        // request.
                        Task.Run(() =>
                        {
                            try
                            {
                                RequestManager.Instance.ProcessRequest(context);
                            }
                            catch (Exception ex)
                            {
                                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }
    }
}
