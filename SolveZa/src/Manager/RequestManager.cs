/*
 * Routes each HTTP request from the local listener to a registered service command and writes a
 * JSON reply. ProcessRequest first runs PreCheckContext, which checks the origin allowlist, the
 * loopback peer and the signature of the calling process. It then parses a three-segment path of
 * source, service and command, checks service availability, the command's HTTP method and, where
 * required, a signed token, and runs the command. Each handled path ends in one HandleResponse
 * call, which closes the response. Error codes are wrapped into a Status/Message/Result JSON body.
 * A single lazily created instance is shared by all concurrent request tasks, and its service
 * table and origin list are only read after construction.
 */
using System;
using System.Dynamic;
using System.Net;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Linq;
using SolveZa.Common;
using System.Net.Sockets;
using System.IO;
using SolveZa.Interface;
using SolveZa.Helper;
using System.Management;
using SolveZa.UpdateService;
using System.Collections.Specialized;
using SolveZa.MachineStatus;

namespace SolveZa.Manager
{
    public class RequestManager
    {
        const string className = nameof(RequestManager);
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first use with the public parameterless
        /// constructor, in its default thread-safe mode.
        /// </summary>
        static Lazy<RequestManager> lazyInstance = new Lazy<RequestManager>();
        public static RequestManager Instance => lazyInstance.Value;

        /// <summary>
        /// Looked up by the second path segment with the default ordinal comparer, so service names
        /// are case-sensitive.
        /// </summary>
        Dictionary<string, ISupportService> services = new Dictionary<string, ISupportService>();

        /// <summary>
        /// Matched exactly against the Origin header, so a different scheme, case or trailing slash
        /// is rejected.
        /// </summary>
        List<string> allowedOrigins = new List<string>
        {
            "https://origin01.example",
            "https://origin02.example",
            "https://origin03.example",
            "https://origin04.example",
            "https://origin05.example",
            "https://origin06.example",
            "https://origin07.example",
            "https://origin08.example",
            "https://origin09.example",
            "https://origin10.example",
            "https://origin11.example",
            "https://origin12.example",
            "https://origin13.example",
            "https://origin14.example",
            "https://origin15.example",
            "https://origin16.example",
            "https://origin17.example"
        };

        /// <summary>
        /// A registration failure is logged, not thrown; any service not added then answers 400.
        /// </summary>
        public RequestManager()
        {
            try
            {
                RegisterService();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, and the constructor catches that.
        /// </summary>
        void RegisterService()
        {
            services.Add("MachineStatus", SvcMachineStatus.Instance);
            services.Add("Update", SvcUpdate.Instance);
        }

        public void ProcessRequest(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;

                // Rejection returns 403 with no body and no CORS headers, because HandleResponse
                // adds headers only for 200.
                if (!PreCheckContext(context))
                {
                    HandleResponse(context, HttpStatusCode.Forbidden, null);
                    return;
                }

                try
                {
                    LogManager.WriteLine(className, string.Format("Request [{0}][{1}]", request.HttpMethod, request.Url));

                    if (request.HttpMethod == "GET" ||
                        request.HttpMethod == "POST")
                    { 
                        // Empty entries are removed, so "/a/Update/b/" and "//a/Update/b" both
                        // give three segments; any other count returns 400.
                        var pathSegments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        if (pathSegments.Length == 3)
                        {
                            var srcString = pathSegments[0];
                            var serviceString = pathSegments[1];
                            var commandString = pathSegments[2];
                            NameValueCollection queryString = request.QueryString;
                            // expires and signature may be null. They are read only by
                            // TokenVerified, for commands that require a token.
                            var expires = queryString?.Get("expires");
                            var signature = queryString?.Get("signature");

                            // TryParse also accepts numeric strings, which can parse to a value
                            // that has no defined member; IsDefined rejects those.
                            if (Enum.TryParse<SupportedSrc>(srcString, out SupportedSrc src) && Enum.IsDefined(typeof(SupportedSrc), src))
                            {
                                if (services.TryGetValue(serviceString, out ISupportService supportSrv))
                                {
                                    // Availability is checked before the command is looked up, so
                                    // an unavailable service answers 200 with a FAIL body even for
                                    // an unknown command name.
                                    if (!IsServiceAvailable(out ServiceErrorCode serviceErrorCode))
                                    {
                                        HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(serviceErrorCode));
                                        return;
                                    }

                                    ISupportCommand supportCmd = supportSrv.GetCommand(commandString);
                                    if (supportCmd != null)
                                    {
                                        // The method comparison ignores case; a mismatch returns
                                        // 405 with no body.
                                        if (supportCmd.ValidMethod.Equals(request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Short-circuit evaluation means TokenVerified runs
                                            // only for commands with RequiresToken. Its failure is
                                            // reported as HTTP 200 with a FAIL status, so the
                                            // client reads the reason from Message.
                                            if (supportCmd.RequiresToken && !supportSrv.TokenVerified(signature, expires, commandString, out SignatureErrorCode signatureErrorCode))
                                            {
                                                HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(signatureErrorCode));
                                                return;
                                            }

                                            // Commands report a lock timeout by throwing
                                            // TimeoutException, which the catch below maps to 503.
                                            supportCmd.RunCommand(request, out JObject result);
                                            HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(RequestErrorCode.SUCCESS, result));
                                        }
                                        else
                                        {
                                            HandleResponse(context, HttpStatusCode.MethodNotAllowed, null);
                                        }
                                    }
                                    else
                                    {
                                        HandleResponse(context, HttpStatusCode.BadRequest, null);
                                    }
                                }
                                else
                                {
                                    HandleResponse(context, HttpStatusCode.BadRequest, null);
                                }
                            }
                            else
                            {
                                HandleResponse(context, HttpStatusCode.BadRequest, null);
                            }
                        }
                        else
                        {
                            HandleResponse(context, HttpStatusCode.BadRequest, null);
                        }
                    } 
                    else if (request.HttpMethod == "OPTIONS")
                    {
                        // A CORS preflight gets 200 with CORS headers and an empty body, without
                        // any routing.
                        HandleResponse(context, HttpStatusCode.OK, null);
                    }
                    else
                    {
                        HandleResponse(context, HttpStatusCode.Forbidden, null);
                    }
                }
                catch (TimeoutException exception)
                {
                    // These specific catches come before the general one so that timeouts map to
                    // 503 and argument errors map to 400, not 500.
                    LogManager.WriteLine(className, "[" + exception.GetType().Name + "] " + exception.Message);
                    HandleResponse(context, HttpStatusCode.ServiceUnavailable, null);
                }
                catch (ArgumentException exception)
                {
                    LogManager.WriteLine(className, "[" + exception.GetType().Name + "] " + exception.Message);
                    HandleResponse(context, HttpStatusCode.BadRequest, null);
                }
                catch (Exception ex)
                {
                    LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                    HandleResponse(context, HttpStatusCode.InternalServerError, null);
                }
                // Also reached after a handled error, because the inner catches do not rethrow.
                LogManager.WriteLine(className, "ProcessRequest completed");
            }
            catch (Exception ex)
            {
               LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and reports the first that fails, so the order decides
        /// which code the client sees when several conditions fail. GetCurrentVersion is called
        /// before the version checks, and its return value is not used.
        /// </summary>
        bool IsServiceAvailable(out ServiceErrorCode serviceErrorCode)
        {
            ServiceVersionManager.Instance.GetCurrentVersion();

            if (SysInfoHelper.IsWindowsInSMode())
            {
                serviceErrorCode = ServiceErrorCode.NotSupport_Smode;
            }
            else if (ServiceVersionManager.Instance.MajorVersion == 0)
            {
                serviceErrorCode = ServiceErrorCode.ServiceNotAvailable;
            }
            else if (ServiceVersionManager.Instance.Is_ASCI_NotFound())
            {
                serviceErrorCode = ServiceErrorCode.AsciNotFound;
            }
            else if (ServiceVersionManager.Instance.Is_ASCI_NeedUpdate())
            {
                serviceErrorCode = ServiceErrorCode.ServiceNeedUpdate;
            }
            else if (!RpcCmdRequestManager.Instance.IsCdnEnable())
            {
                serviceErrorCode = ServiceErrorCode.NotSupport;
            }
            else if (!LiveUpdateManager.Instance.GetAutoInstall().Result)
            {
                serviceErrorCode = ServiceErrorCode.NotSupport_AutoInstall;
            }
            else
            {
                serviceErrorCode = ServiceErrorCode.Available;
            }

            return serviceErrorCode == ServiceErrorCode.Available;
        }

        /// <summary>
        /// Any exception leaves result false, so a failure to read endpoints or headers denies the
        /// request.
        /// </summary>
        bool PreCheckContext(HttpListenerContext context)
        {
            bool result = false;
            try
            {
                HttpListenerRequest request = context.Request;
                LogManager.WriteLine(className, string.Format("RemoteEndPoint: [{0}][{1}]", request.RemoteEndPoint.Address, request.RemoteEndPoint.Port));
                LogManager.WriteLine(className, string.Format("LocalEndPoint: [{0}][{1}]", request.LocalEndPoint.Address, request.LocalEndPoint.Port));

                string origin = request.Headers.Get("Origin");
                LogManager.WriteLine(className, "origin: [" + origin + "]");
                // The order is origin, then loopback peer, then calling process; the process
                // lookup runs only if the cheaper checks pass.
                if (!IsOriginAllowed(origin))
                {
                    LogManager.WriteLine(className, "IsOriginAllowed false");
                    result = false;
                }
                else if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address))
                {
                    LogManager.WriteLine(className, string.Format("IsLoopback false: {0}", request.RemoteEndPoint.Address));
                    result = false;
                }
                else if (!IsValidProcess(request))
                {
                    LogManager.WriteLine(className, "IsValidProcess false");
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
               LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Maps the connection's remote and local endpoint pair to the owning process id and
        /// verifies that process's signature. No matching process, or any exception, gives false.
        /// </summary>
        bool IsValidProcess(HttpListenerRequest request)
        {
            bool result = false;
            try
            {
                uint? pid = TcpConnectionHelper.Instance.FindProcessID(request.RemoteEndPoint, request.LocalEndPoint);
                if (pid.HasValue)
                {
                    result = ProcessHelper.VerifySignature((int)pid.Value);
                    LogManager.WriteLine(className, string.Format("VerifySignature on [{0}]: {1}", pid.Value, result));
                }
                else
                {
                    LogManager.WriteLine(className, "FindProcessID null");
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return result;
        }

        bool IsOriginAllowed(string origin)
        {
            // A null, empty or whitespace-only Origin is rejected before the list lookup.
            if (string.IsNullOrWhiteSpace(origin))
                return false;
            return allowedOrigins.Contains(origin);
        }

        string GetResponseStatus(RequestErrorCode statusCode)
        {
            // Only SUCCESS gives the SUCCESS status; every other code gives FAIL.
            if (statusCode == RequestErrorCode.SUCCESS)
                return ResponseStatus.SUCCESS.ToString();
            else
                return ResponseStatus.FAIL.ToString();
        }

        string GetResponseMessage(RequestErrorCode statusCode)
        {
            // Message is the enum member name, so renaming a RequestErrorCode member changes the
            // text clients receive.
            return statusCode.ToString();
        }

        /// <summary>
        /// Available has no mapping and throws, which ProcessRequest's general catch turns into
        /// 500. ProcessRequest calls this only after IsServiceAvailable returned false.
        /// </summary>
        byte[] CreateResponseOutputStream(ServiceErrorCode serviceErrorCode)
        {
            if (serviceErrorCode == ServiceErrorCode.NotSupport)
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORT, null);
            else if (serviceErrorCode == ServiceErrorCode.NotSupport_Smode)
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORTSMODE, null);
            else if (serviceErrorCode == ServiceErrorCode.NotSupport_AutoInstall)
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORTAUTOINSTALL, null);
            else if (serviceErrorCode == ServiceErrorCode.AsciNotFound)
                return CreateResponseOutputStream(RequestErrorCode.ASCINOTFOUND, null);
            else if (serviceErrorCode == ServiceErrorCode.ServiceNotAvailable)
                return CreateResponseOutputStream(RequestErrorCode.SERVICENOTAVAILABLE, null);
            else if (serviceErrorCode == ServiceErrorCode.ServiceNeedUpdate)
                return CreateResponseOutputStream(RequestErrorCode.SERVICENEEDUPDATE, null);
            else
                throw new InvalidOperationException("Unexpected ServiceErrorCode");
        }

        /// <summary>
        /// Any code other than Expired or Invalid throws, which ends as a 500 response.
        /// </summary>
        byte[] CreateResponseOutputStream(SignatureErrorCode signatureErrorCode)
        {
            if (signatureErrorCode == SignatureErrorCode.Expired)
                return CreateResponseOutputStream(RequestErrorCode.SIGNATUREEXPIRED, null);
            else if (signatureErrorCode == SignatureErrorCode.Invalid)
                return CreateResponseOutputStream(RequestErrorCode.SIGNATUREINVALID, null);
            else
                throw new InvalidOperationException("Unexpected SignatureErrorCode");
        }

        /// <summary>
        /// Builds Status (SUCCESS or FAIL), Message (the code name) and Result (the command
        /// output). It returns null if serialization throws, and HandleResponse then sends an empty
        /// body.
        /// </summary>
        byte[] CreateResponseOutputStream(RequestErrorCode statusCode, JObject resultJObject)
        {
            byte[] buffer = null;
            try
            {
                JObject responseObj = new JObject();
                responseObj["Status"] = GetResponseStatus(statusCode);
                responseObj["Message"] = GetResponseMessage(statusCode);
                responseObj["Result"] = resultJObject;
                buffer = Encoding.UTF8.GetBytes(responseObj.ToString());
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return buffer;
        }

        /// <summary>
        /// Disposing the response sends and closes it, so it is called once per request. Non-200
        /// codes get only the status line, with no CORS headers and no body.
        /// </summary>
        void HandleResponse(HttpListenerContext context, HttpStatusCode statusCode, byte[] buffer)
        {
            try
            {
                using (var response = context.Response)
                {
                    context.Response.StatusCode = (int)statusCode;

                    if (statusCode == HttpStatusCode.OK)
                    {
                        string origin = context.Request.Headers.Get("Origin");
                        if (IsOriginAllowed(origin))
                        {
                            // Echoes the exact allowed origin rather than a wildcard, so only
                            // listed sites can read the reply.
                            response.AppendHeader("Access-Control-Allow-Origin", origin ?? "");
                        }
                        response.AppendHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                        response.AppendHeader("Access-Control-Allow-Headers", "Content-Type");
                        // A max age of 0 asks browsers not to cache the preflight result.
                        response.AppendHeader("Access-Control-Max-Age", "0");

                        if (buffer != null)
                        {
                            LogManager.WriteLine(className, string.Format("buffer.Length: [{0}]", buffer.Length));
                            response.ContentType = "application/json; charset=utf-8";
                            response.ContentLength64 = buffer.Length;

                            using (Stream output = response.OutputStream)
                            {
                                output.Write(buffer, 0, buffer.Length);
                            }
                        }
                        else
                        {
                            LogManager.WriteLine(className, "buffer null");
                            // A 200 with no body still sends an explicit zero Content-Length.
                            buffer = Encoding.UTF8.GetBytes(string.Empty);
                            response.ContentLength64 = buffer.Length;

                            using (Stream output = response.OutputStream)
                            {
                                output.Write(buffer, 0, buffer.Length);
                            }
                        }
                    }
                }
                // Logged after the response is closed. Error responses pass a null buffer, so
                // WriteBuffer logs nothing for them.
                LogManager.WriteLine(className, string.Format("Response [{0} ({1})]", (int)statusCode, statusCode.ToString()));
                LogManager.WriteBuffer(buffer);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }

        }
    }
}
