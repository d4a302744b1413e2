/*
 * Says which side checks the other's version contract; None (0) is the default value.
 */
namespace GiftBox.Common.VersionContract
{
    public enum AppVersionContractType
    {
        None = 0,
        UwpCheckDesktop = 1,
        DesktopCheckUwp = 2,
    }
}
