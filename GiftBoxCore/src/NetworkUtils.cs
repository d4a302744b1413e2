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
                bool flag = false;

                try
                {
                    int description;
                    flag = NetworkUtils.InternetGetConnectedState(out description, 0);
                }
                catch
                {
                    flag = false;
                }

                return flag;
            }
        }

        public static Task<bool> IsConnectedAsync
        {
            get
            {
                return Task.Factory.StartNew<bool>(() => IsConnected);
            }
        }
    }
}
