using System;
using Microsoft.Win32;
using SolveZa.MachineStatus;

namespace SolveZa.Manager
{
    /// <summary>
    /// The installed system control service: its version, as its setup records it in the registry,
    /// and whether Windows has the service registered.
    /// </summary>
    public class ServiceVersionManager
    {
        static Lazy<ServiceVersionManager> lazyInstance = new Lazy<ServiceVersionManager>();
        public static ServiceVersionManager Instance => lazyInstance.Value;

        const string VersionKey = @"SOFTWARE\BRIVERIA\BRIVERIA System Control Interface";
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\BriveriaSystemControlInterface";

        /// <summary>
        /// Versions from this one on answer the RPC commands that RpcCmdRequestManager sends.
        /// </summary>
        static readonly Version NewRpcVersion = new Version(2, 1);
        /// <summary>
        /// Older versions must be updated before SolveZa can use them.
        /// </summary>
        static readonly Version RequiredVersion = new Version(3, 0);

        /// <summary>
        /// 0.0 until GetCurrentVersion finds an installed version.
        /// </summary>
        public Version CurrentVersion { get; private set; } = new Version(0, 0);
        public string CurrentDisplayVersion { get; private set; } = string.Empty;
        public int MajorVersion => CurrentVersion.Major;
        public bool IsSupportNewRpcVersion => CurrentVersion >= NewRpcVersion;

        public void GetCurrentVersion()
        {
            string version = MachineStatusHandler.ReadMachineValue(VersionKey, "Version");
            CurrentVersion = Version.TryParse(version, out Version parsed) ? parsed : new Version(0, 0);
            CurrentDisplayVersion = version ?? string.Empty;
        }

        public bool Is_ASCI_NotFound()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                return key == null;
            }
        }

        public bool Is_ASCI_NeedUpdate()
        {
            return CurrentVersion < RequiredVersion;
        }
    }
}
