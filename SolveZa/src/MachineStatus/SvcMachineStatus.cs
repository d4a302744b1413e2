using System;
using SolveZa.Common;
using SolveZa.Helper;
using SolveZa.Interface;

namespace SolveZa.MachineStatus
{
    /// <summary>
    /// The MachineStatus service. It has no commands yet, so every command name is unknown.
    /// </summary>
    public class SvcMachineStatus : ISupportService
    {
        static Lazy<SvcMachineStatus> lazyInstance = new Lazy<SvcMachineStatus>();
        public static SvcMachineStatus Instance => lazyInstance.Value;

        public ISupportCommand GetCommand(string command)
        {
            return null;
        }

        public bool TokenVerified(string signature, string expires, string command, out SignatureErrorCode signatureErrorCode)
        {
            return TokenHelper.Verify(signature, expires, command, out signatureErrorCode);
        }
    }
}
