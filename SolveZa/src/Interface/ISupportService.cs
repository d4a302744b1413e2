using SolveZa.Common;

namespace SolveZa.Interface
{
    /// <summary>
    /// A service reached as the second path segment; it hands out its commands by name and checks
    /// the token of those that require one.
    /// </summary>
    public interface ISupportService
    {
        /// <summary>
        /// Returns null for a command the service does not have.
        /// </summary>
        ISupportCommand GetCommand(string command);

        bool TokenVerified(string signature, string expires, string command, out SignatureErrorCode signatureErrorCode);
    }
}
