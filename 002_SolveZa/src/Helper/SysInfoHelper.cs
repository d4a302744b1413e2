using System;
using Microsoft.Win32;
using SolveZa.Manager;

namespace SolveZa.Helper
{
    public static class SysInfoHelper
    {
        const string className = nameof(SysInfoHelper);

        /// <summary>
        /// Windows in S mode requires the code-integrity SKU policy; a missing key or value means
        /// the machine is not in S mode.
        /// </summary>
        public static bool IsWindowsInSMode()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\CI\Policy"))
                {
                    return Convert.ToInt32(key?.GetValue("SkuPolicyRequired") ?? 0) == 1;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return false;
        }
    }
}
