/*
 * An update command that accepts only GET, needs no token, and fills its JSON result from
 * LiveUpdateManager.GetInstallResult. It shares LiveUpdateManager's request semaphore with the
 * other update commands and waits at most RequestTimeOut for it.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdGetInstallResult : ISupportCommand
    {
        const string className = nameof(CmdGetInstallResult);

        public CmdGetInstallResult()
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
            // If the semaphore is not acquired in time, this throws TimeoutException, which
            // RequestManager answers with 503. The finally block releases the semaphore even when
            // the call throws.
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.GetInstallResult(request, ref resultJObject);
                }
                finally
                {
                    LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Release();
                }
            }
            else
            {
                // For a 30-second timeout the message reads "30 TotalSeconds"; resultJObject is
                // left unassigned because the method throws.
                throw new TimeoutException(string.Format("{0} TotalSeconds", LiveUpdateManager.Instance.RequestTimeOut.TotalSeconds));
            }
        }


    }

}
