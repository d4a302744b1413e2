/*
 * Maps the five Update command names to one shared command instance each, and verifies tokens
 * through TokenHelper. GetCommand returns null for a null or unknown name instead of throwing,
 * because Dictionary.TryGetValue throws on a null key.
 */
using System;
using System.Collections.Generic;
using SolveZa.Common;
using SolveZa.Helper;
using SolveZa.Interface;

namespace SolveZa.UpdateService
{
    /// <summary>
    /// The Update service: scan, install and reboot through the system control service.
    /// </summary>
    public class SvcUpdate : ISupportService
    {
        /// <summary>
        /// Lazy builds the single instance the first time Instance is read.
        /// </summary>
        static Lazy<SvcUpdate> lazyInstance = new Lazy<SvcUpdate>();
        public static SvcUpdate Instance => lazyInstance.Value;

        /// <summary>
        /// Command names are matched exactly, like the service names.
        /// </summary>
        readonly Dictionary<string, ISupportCommand> commands = new Dictionary<string, ISupportCommand>
        {
            { "StartScan", new CmdStartScan() },
            { "GetScanResult", new CmdGetScanResult() },
            { "StartInstall", new CmdStartInstall() },
            { "GetInstallResult", new CmdGetInstallResult() },
            { "StartReboot", new CmdStartReboot() }
        };

        public ISupportCommand GetCommand(string command)
        {
            // Lookup is case-sensitive, so "startscan" returns null.
            return command != null && commands.TryGetValue(command, out ISupportCommand supportCommand) ? supportCommand : null;
        }

        public bool TokenVerified(string signature, string expires, string command, out SignatureErrorCode signatureErrorCode)
        {
            // The command name is part of the signed text, so a token issued for one command fails
            // for any other.
            return TokenHelper.Verify(signature, expires, command, out signatureErrorCode);
        }
    }
}
