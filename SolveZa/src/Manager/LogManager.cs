/*
 * Formats log text and sends it as trace output through one shared RPC client, and swallows any
 * exception so that logging never breaks a caller. WriteLine tags each message with the caller's
 * class, member name and line number. WriteBuffer decodes a byte buffer as UTF-8 and logs it in
 * fixed-size chunks at debug level.
 */
using BRIVERIA_RPCClientRTDll;
using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace SolveZa.Manager
{
    public class LogManager
    {
        /// <summary>
        /// Created once and shared by every log call from every request thread.
        /// </summary>
        static ALU_RPCClientRT RpcClient = new ALU_RPCClientRT();

        /// <summary>
        /// The compiler fills funcName and lineCount from the call site. For example, a call in
        /// ProcessRequest produces "[SolveZa][RequestManager][ProcessRequest][147] Request ...".
        /// </summary>
        public static void WriteLine(string className, string msg, string stackTrace = null, [CallerMemberName] string funcName = "", [CallerLineNumber] int lineCount = 0)
        {
              try
             {
            
             if (stackTrace == null)
             {
            string msgForDll = String.Format("[SolveZa][{0}][{1}][{2}] {3}", className, funcName, lineCount, msg);
            RpcClient.TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_INFO, msgForDll);
              }
            else
            {
             // When a stack trace is given, it follows the message after a colon, on a new line.
             string msgForDll = String.Format("[SolveZa][{0}][{1}][{2}] {3} :{4}{5}", className, funcName, lineCount, msg, Environment.NewLine, stackTrace);
          RpcClient.TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_INFO, msgForDll);
            }

            }
            catch (Exception ex)
            {
            }
        }



        public static void WriteBuffer(byte[] buffer)
        {
             try
            {
            // A null or empty buffer logs nothing.
            if (buffer != null && buffer.Length > 0)
            {
            // Counted in characters of the decoded string, not in bytes.
            const int maxLength = 120;
			var bufferResult = Encoding.UTF8.GetString(buffer);

            int offset = 0;
            // Example: a 250-character string is logged as 120, 120 and 10 characters, with offset
            // 0, 120 and 240; Math.Min keeps the last Substring in range.
            while (offset < bufferResult.Length)
            {
                var subText = bufferResult.Substring(offset, Math.Min(maxLength, bufferResult.Length - offset));
                var msgForDll = String.Format("[SolveZa][{0}]", subText);
                RpcClient.TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_DEBUG, msgForDll);
                offset += maxLength;
            }
            }

             }
            catch (Exception ex)
            {
            }

		}
    }
}
