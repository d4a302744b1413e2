/*
 * Static logger that can append timestamped lines to a log file and also sends every message to
 * one of two native trace functions: level 1 goes to the critical one, other levels to the normal
 * one. Setting enablelog to false skips all output. One lock serializes the file append and the
 * native calls. Exceptions raised inside the main Write are reported through Trace.WriteLine
 * instead of being rethrown.
 */
using System.Diagnostics;
using System.Text;
using System;
using GiftBox.Common;
using System.IO;
using System.Runtime.InteropServices;

namespace GiftBox.Core
{
    public static class GiftBoxLog
    {
        static object _thisLock = new object();
        public static bool enablelog = true;
        public static bool file_output_mode = false;

        /// <summary>
        /// Without an explicit level this uses level 1, so the message goes to the critical trace.
        /// A malformed format string throws FormatException here, before reaching Write's try
        /// block, so it reaches the caller.
        /// </summary>
        public static void Write(string format, params object[] arg)
        {
            Write(1, string.Format(format, arg));
        }

        public static void Write(int level, string format, params object[] arg)
        {
            Write(level, string.Format(format, arg));
        }

        /// <summary>
        /// Both native entry points take a byte count and a pointer to UTF-16 text.
        /// </summary>
        [DllImport("SolvoLinServiceAgent.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TraceOutput(int len, IntPtr ptr);

        [DllImport("SolvoLinServiceAgent.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TraceOutputCritical(int len, IntPtr ptr);

        /// <summary>
        /// The text is encoded as UTF-16 (two bytes per character). Messages over 10240 bytes, that
        /// is more than 5120 characters, are dropped silently. The array is pinned so the garbage
        /// collector cannot move it while native code reads it, and the handle is freed in finally.
        /// A null message or a missing native library throws, and that is swallowed.
        /// </summary>
        public static void TraceOut(string msg)
        {
            try
            {
                byte[] bytearray = System.Text.Encoding.Unicode.GetBytes(msg);

                if (bytearray.Length > 1024 * 10)
                    return;

                GCHandle GCH = GCHandle.Alloc(bytearray, GCHandleType.Pinned);
                try
                {
                    IntPtr ptr = GCH.AddrOfPinnedObject();
                    TraceOutput(bytearray.Length, ptr);
                }
                finally
                {
                    GCH.Free();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same encoding, size limit and pinning as TraceOut, but it calls the critical trace entry
        /// point.
        /// </summary>
        public static void TraceOutCritical(string msg)
        {
            try
            {
                byte[] bytearray = System.Text.Encoding.Unicode.GetBytes(msg);

                if (bytearray.Length > 1024 * 10)
                    return;

                GCHandle GCH = GCHandle.Alloc(bytearray, GCHandleType.Pinned);
                try
                {
                    IntPtr ptr = GCH.AddrOfPinnedObject();
                    TraceOutputCritical(bytearray.Length, ptr);
                }
                finally
                {
                    GCH.Free();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// In file mode, FilePath defaults to the common application data folder on first use and
        /// keeps that value afterwards. The log file path appends CoreCommonDataPath and a fixed
        /// file name with plain concatenation. The line is prefixed with local time to the
        /// millisecond.
        /// </summary>
        public static void Write(int level, string message)
        {
            if (enablelog)
            {
                try
                {
                    string FilePathAndName = "";
                    string MessageTrace = "";
                    string Message = "";

                    if (file_output_mode)
                    {
                        if (string.IsNullOrEmpty(FilePath))
                        {
                            FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        }

                        FilePathAndName = FilePath + GiftBoxCore.CoreCommonDataPath + "BriveriaSoftwareManager.log";

                        // ensure directory exist
                        FileInfo fileInfo = new FileInfo(FilePathAndName);
                        if (!fileInfo.Directory.Exists)
                        {
                            fileInfo.Directory.Create();
                        }

                        Message = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1}", DateTime.Now, message) + Environment.NewLine;
                    }

                    // The trace copy carries no timestamp; "{0}" turns a null message into an
                    // empty string.
                    MessageTrace = string.Format("{0}", message);

                    lock (_thisLock)
                    {
                        if (file_output_mode)
                        {
                            File.AppendAllText(FilePathAndName, Message, Encoding.UTF8);
                        }

                        if (level == 1)
                        {
                            TraceOutCritical(MessageTrace);
                        }
                        else
                        {
                            TraceOut(MessageTrace);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Base folder for the log file; setting it before the first file-mode write overrides the
        /// default.
        /// </summary>
        public static string FilePath { get; set; }
    }
}
