using System;
using Microsoft.Win32;
using SolveZa.Manager;

namespace SolveZa.MachineStatus
{
    /// <summary>
    /// Reads the machine's model and OS from the values that Windows keeps in the registry.
    /// </summary>
    public class MachineStatusHandler
    {
        const string className = nameof(MachineStatusHandler);
        static Lazy<MachineStatusHandler> lazyInstance = new Lazy<MachineStatusHandler>();
        public static MachineStatusHandler Instance => lazyInstance.Value;

        /// <summary>
        /// Windows 11 builds start at 22000.
        /// </summary>
        const int Win11FirstBuild = 22000;

        /// <summary>
        /// The board product that the firmware reports; empty when it cannot be read.
        /// </summary>
        public string GetModelName()
        {
            return ReadMachineValue(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct") ?? string.Empty;
        }

        public bool IsRunningWin11()
        {
            string build = ReadMachineValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild");
            return int.TryParse(build, out int buildNumber) && buildNumber >= Win11FirstBuild;
        }

        internal static string ReadMachineValue(string keyPath, string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return null;
        }
    }
}
