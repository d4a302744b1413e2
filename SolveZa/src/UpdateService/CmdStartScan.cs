/*
 * An update command that accepts only POST and requires a verified token. It starts a scan through
 * LiveUpdateManager.StartScan while holding the request semaphore shared with the other update
 * commands, waiting at most RequestTimeOut.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartScan : ISupportCommand
    {
        const string className = nameof(CmdStartScan);

        public CmdStartScan()
        {
            try
            {
                ValidMethod = HttpMethod.Post.Method;
                RequiresToken = true;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        public string ValidMethod { get; }
        public bool RequiresToken { get; }

        public void RunCommand(HttpListenerRequest request, out JObject resultJObject)
        {
            // When the wait fails, StartScan is not called, and the TimeoutException becomes a
            // 503. The finally block releases the semaphore even if StartScan throws.
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.StartScan(request, ref resultJObject);
                }
                finally
                {
                    LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Release();
                }
            }
            else
            {
                // The message gives the timeout in seconds, for example "30 TotalSeconds".
                throw new TimeoutException(string.Format("{0} TotalSeconds", LiveUpdateManager.Instance.RequestTimeOut.TotalSeconds));
            }
        }
    }
}
