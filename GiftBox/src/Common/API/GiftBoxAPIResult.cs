/*
 * Result codes numbered implicitly from Success (0) to BadProfileSignature (6), so inserting a
 * member renumbers every later one.
 */
namespace GiftBox.Common.API
{
    public enum GiftBoxAPIResult
    {
        Success,

        NetworkError,

        ServerError,

        UnknownError,

        SignProfileDownloadFailed,

        SignProfileUnzipFailed,

        BadProfileSignature
    }
}
