/*
 * Reports Internet connectivity through the WinINet InternetGetConnectedState function and treats
 * any failure of that call as disconnected; an async wrapper runs the same check on a task.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using GiftBox.Common;
using System.Runtime.InteropServices;

namespace GiftBox.Core
{
    public static class NetworkUtils
    {
        [DllImport("wininet.dll")]
        public extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsConnected
        {
            get
            {
                bool isConnected = false;

                try
                {
                    int description;
                    // The connection-type flags returned in description are discarded; only the
                    // boolean result is used.
                    isConnected = InternetGetConnectedState(out description, 0);
                }
                catch
                {
                    isConnected = false;
                }

                return isConnected;
            }
        }

        /// <summary>
        /// Every read of this property starts a new task that runs the synchronous check.
        /// </summary>
        public static Task<bool> IsConnectedAsync
        {
            get
            {
                return Task.Factory.StartNew<bool>(() => IsConnected);
            }
        }
    }
}
