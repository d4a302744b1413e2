/*
 * An update command that accepts GET but still requires a verified token, unlike the other GET
 * commands here. It asks LiveUpdateManager.StartReboot to act while holding the shared request
 * semaphore, acquired within RequestTimeOut.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartReboot : ISupportCommand
    {
        const string className = nameof(CmdStartReboot);

        public CmdStartReboot()
        {
            try
            {
                ValidMethod = HttpMethod.Get.Method;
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
            // A timed-out wait skips StartReboot and throws TimeoutException, which becomes a 503.
            // Once acquired, the semaphore is released in finally even if StartReboot throws.
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.StartReboot(request, ref resultJObject);
                }
                finally
                {
                    LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Release();
                }
            }
            else
            {
                // The message states the timeout in seconds, for example "30 TotalSeconds".
                throw new TimeoutException(string.Format("{0} TotalSeconds", LiveUpdateManager.Instance.RequestTimeOut.TotalSeconds));
            }
        }
    }

}
