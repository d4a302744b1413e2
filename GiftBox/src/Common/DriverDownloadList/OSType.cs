/*
 * OS identifiers with fixed, non-contiguous values (41, 44, 45); a value of 0 names no member.
 */
namespace GiftBox.Common.DriverDownloadList
{
    public enum OSType
    {
        Win8_1_64 = 41,

        Win10_0_32 = 44,
        Win10_0_64 = 45,
    }
}
