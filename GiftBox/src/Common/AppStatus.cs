/*
 * Install lifecycle states with explicit numbers 0 to 11. NotInstalled (0) is the default value,
 * and the explicit numbers keep stored values stable if members move.
 */
namespace GiftBox.Common
{
    public enum AppStatus
    {
        NotInstalled = 0,

        Downloading = 1,

        Downloaded = 2,

        Installing = 3,

        Installed = 4,

        DownloadFailed = 5,

        InstallFailed = 6,

        Pending = 7,

        InstalledNoLaunch = 8,

        SignaturePass = 9,

        BadSignature = 10,

        NoSignature = 11
    }
}
