/*
 * Outcome of a token check; TokenHelper.Verify returns true only for Valid.
 */
namespace SolveZa.Common
{
    public enum SignatureErrorCode
    {
        Valid,
        Expired,
        Invalid
    }
}
