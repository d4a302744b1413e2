/*
 * Validates a signed, time-limited token. Verify checks the inputs, then the expiry, then the
 * HMAC, and reports the first failure it finds as a SignatureErrorCode.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using SolveZa.Common;

namespace SolveZa.Helper
{
    /// <summary>
    /// Checks the token that the web pages' token service signs: an HMAC-SHA256, in lowercase hex,
    /// of "{command}:{expires}" under the key that the SOLVEZA_TOKEN_KEY setting holds, with
    /// expires in Unix seconds (UTC).
    /// </summary>
    public static class TokenHelper
    {
        public const string KeySetting = "SOLVEZA_TOKEN_KEY";

        public static bool Verify(string signature, string expires, string command, out SignatureErrorCode signatureErrorCode)
        {
            string key = Environment.GetEnvironmentVariable(KeySetting);
            // Expires must be whole Unix seconds; for example "1700000000.5" fails TryParse and is
            // reported as Invalid, not Expired.
            if (string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(expires) || !long.TryParse(expires, out long expiresSeconds))
            {
                signatureErrorCode = SignatureErrorCode.Invalid;
            }
            else if (expiresSeconds < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
            {
                // A token that expires in the current second still passes; only a strictly earlier
                // second is Expired.
                signatureErrorCode = SignatureErrorCode.Expired;
            }
            else if (string.IsNullOrEmpty(key) || !string.Equals(Sign(key, command, expires), signature, StringComparison.OrdinalIgnoreCase))
            {
                // Also reached when the key setting is missing or empty; the comparison ignores
                // case, so an uppercase hex signature still matches.
                signatureErrorCode = SignatureErrorCode.Invalid;
            }
            else
            {
                signatureErrorCode = SignatureErrorCode.Valid;
            }
            return signatureErrorCode == SignatureErrorCode.Valid;
        }

        static string Sign(string key, string command, string expires)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(command + ":" + expires));
                // BitConverter gives dash-separated pairs such as "AB-01"; removing the dashes and
                // lowercasing gives 64 hex characters for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
