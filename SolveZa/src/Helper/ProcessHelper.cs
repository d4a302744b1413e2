/*
 * Checks whether the executable behind a process ID passes Windows' Authenticode trust check
 * through WinVerifyTrust. VerifySignature resolves the PID to its main module's path and copies
 * that path and a WINTRUST_FILE_INFO into unmanaged memory. It then points a WINTRUST_DATA at them
 * and runs the generic verify-v2 action with no UI and no revocation check. Both unmanaged blocks
 * are freed in a finally block whatever the result, and any exception while reading the process
 * counts as untrusted.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SolveZa.Manager;

namespace SolveZa.Helper
{
    public static class ProcessHelper
    {
        const string className = nameof(ProcessHelper);

        /// <summary>
        /// The generic Authenticode verification action that WinVerifyTrust applies to the file.
        /// </summary>
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// No UI is shown, revocation is not checked, and the data describes a single file through
        /// pFile.
        /// </summary>
        const uint WTD_UI_NONE = 2;
        const uint WTD_REVOKE_NONE = 0;
        const uint WTD_CHOICE_FILE = 1;

        /// <summary>
        /// The field order must match the native struct exactly; cbStruct carries its size so the
        /// API knows which fields are present.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// True when the executable of process <paramref name="pid"/> passes the system's trust
        /// check; false when it does not or the process cannot be read.
        /// </summary>
        public static bool VerifySignature(int pid)
        {
            string path;
            try
            {
                // Reading MainModule throws for an exited process or one this process cannot open;
                // the catch turns that into false.
                path = Process.GetProcessById(pid).MainModule.FileName;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                return false;
            }

            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                pcwszFilePath = Marshal.StringToCoTaskMemUni(path)
            };
            // The struct is copied into unmanaged memory because WINTRUST_DATA holds only a
            // pointer to it.
            IntPtr pFile = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds nothing to
                // release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile
                };
                Guid action = WINTRUST_ACTION_GENERIC_VERIFY_V2;
                // A result of zero means the file is trusted; any non-zero status is treated as a
                // failure.
                int result = WinVerifyTrust(IntPtr.Zero, ref action, ref data);
                LogManager.WriteLine(className, string.Format("WinVerifyTrust [{0}]: [0x{1:X8}]", path, result));
                return result == 0;
            }
            finally
            {
                // Both blocks are freed whether the call succeeds or throws; the path string was
                // allocated before the try, so this is the only place it is released.
                Marshal.FreeCoTaskMem(pFile);
                Marshal.FreeCoTaskMem(fileInfo.pcwszFilePath);
            }
        }
    }
}
