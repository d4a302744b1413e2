/*
 * Byte-sized result codes: Success is 0, and the members after it count up from 1 to 6.
 */
namespace GiftBox.Common
{
    public enum GiftBoxCoreResult : byte
    {
        Success = 0,
        NetworkError,
        ServerError,
        UnknownError,
        UnsupportCommandError,
        NotLoginASUSIDError,
        Error
    }
}
