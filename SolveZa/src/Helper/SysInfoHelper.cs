using SolveZa.MachineStatus;

namespace SolveZa.Helper
{
    public static class SysInfoHelper
    {
        /// <summary>
        /// Windows in S mode requires the code-integrity SKU policy; a missing key or value means
        /// the machine is not in S mode.
        /// </summary>
        public static bool IsWindowsInSMode()
        {
            return MachineStatusHandler.ReadMachineValue(@"SYSTEM\CurrentControlSet\Control\CI\Policy", "SkuPolicyRequired") == "1";
        }
    }
}
