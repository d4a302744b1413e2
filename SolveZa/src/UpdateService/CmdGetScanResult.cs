/*
 * An update command that accepts only GET, needs no token, and fills its JSON result from
 * LiveUpdateManager.GetScanResult. The work runs only while it holds the request semaphore shared
 * with the other update commands, and the wait is bounded by RequestTimeOut.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdGetScanResult : ISupportCommand
    {
        const string className = nameof(CmdGetScanResult);

        public CmdGetScanResult()
        {
            try
            {
                ValidMethod = HttpMethod.Get.Method;
                RequiresToken = false;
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
            // A failed wait throws TimeoutException, which becomes a 503. The release in finally
            // runs even if GetScanResult throws.
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.GetScanResult(request, ref resultJObject);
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
