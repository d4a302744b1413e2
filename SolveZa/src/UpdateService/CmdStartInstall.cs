/*
 * An update command that accepts only POST and requires a verified token; RequestManager checks
 * the token before calling RunCommand. The install is started through
 * LiveUpdateManager.StartInstall while the command holds the shared request semaphore, acquired
 * within RequestTimeOut.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartInstall : ISupportCommand
    {
        const string className = nameof(CmdStartInstall);

        public CmdStartInstall()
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
            // If the wait times out, StartInstall is not called, and the resulting
            // TimeoutException becomes a 503. The finally block always releases the semaphore once
            // it is acquired.
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.StartInstall(request, ref resultJObject);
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
