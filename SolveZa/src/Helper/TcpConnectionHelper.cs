using System;
using System.Net;
using System.Runtime.InteropServices;
using SolveZa.Manager;

namespace SolveZa.Helper
{
    /// <summary>
    /// Finds the process that owns one end of a local TCP connection through the system's TCP
    /// owner table.
    /// </summary>
    public class TcpConnectionHelper
    {
        const string className = nameof(TcpConnectionHelper);
        static Lazy<TcpConnectionHelper> lazyInstance = new Lazy<TcpConnectionHelper>();
        public static TcpConnectionHelper Instance => lazyInstance.Value;

        const int AF_INET = 2;
        const int TCP_TABLE_OWNER_PID_ALL = 5;
        const uint NO_ERROR = 0;
        const uint ERROR_INSUFFICIENT_BUFFER = 122;

        [StructLayout(LayoutKind.Sequential)]
        struct MIB_TCPROW_OWNER_PID
        {
            public uint dwState;
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwRemoteAddr;
            public uint dwRemotePort;
            public uint dwOwningPid;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);

        /// <summary>
        /// Returns the PID of the connection whose local end is <paramref name="remote"/> (the
        /// caller's socket) and whose remote end is <paramref name="local"/> (this listener), or
        /// null when the table holds no such connection.
        /// </summary>
        public uint? FindProcessID(IPEndPoint remote, IPEndPoint local)
        {
            int size = 0;
            uint result;
            IntPtr table = IntPtr.Zero;
            try
            {
                // The table may grow between the size query and the read, so ask again until the
                // buffer is large enough.
                while ((result = GetExtendedTcpTable(table, ref size, false, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0)) == ERROR_INSUFFICIENT_BUFFER)
                {
                    Marshal.FreeHGlobal(table);
                    table = Marshal.AllocHGlobal(size);
                }
                if (result != NO_ERROR)
                {
                    LogManager.WriteLine(className, "GetExtendedTcpTable failed");
                    return null;
                }

                int count = Marshal.ReadInt32(table);
                int rowSize = Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                for (int i = 0; i < count; i++)
                {
                    var row = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(table + 4 + i * rowSize, typeof(MIB_TCPROW_OWNER_PID));
                    if (Matches(row.dwLocalAddr, row.dwLocalPort, remote) && Matches(row.dwRemoteAddr, row.dwRemotePort, local))
                    {
                        return row.dwOwningPid;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(table);
            }
            return null;
        }

        /// <summary>
        /// The table keeps addresses and ports in network byte order.
        /// </summary>
        static bool Matches(uint address, uint port, IPEndPoint endPoint)
        {
            int hostPort = (ushort)IPAddress.NetworkToHostOrder((short)port);
            return new IPAddress(address).Equals(endPoint.Address) && hostPort == endPoint.Port;
        }
    }
}
