/*
 * Byte-sized command codes sent to the service, numbered contiguously from Unknown (0) to
 * WriteCurrentUserRegistry (43). Both sides must agree on each number, so existing values must
 * stay fixed, and a byte limits codes to 255. Unknown is 0, so an unset command reads as Unknown.
 * New commands, including the V2 variants, are added at the end with new numbers.
 */
using System.Security.AccessControl;

namespace GiftBox.Common.ServiceCommand
{
    public enum GiftBoxServiceCommand : byte
    {
        Unknown = 0,
        InitializeUI = 1,
        SetASUSID = 2,
        GetASUSID = 3,
        GetStoreRecommendedApp = 4,
        GetOOBERecommendedApp = 5,
        GetUserHistory = 6,
        InstallApp = 7,
        LaunchApp = 8,  //by ProductName
        UploadData = 9,
        LaunchAppByPath = 10, //by ProductPath
        SetDebugMode = 11,
        GetLegacyInfo = 12,
        InspectVersionContract = 13,
        SetWNSURI = 14,
        SetUiViewPage = 15,
        SystemReboot = 16,
        SetPrivacyPolicy = 17,
        GetBriveriaGdprInfo = 18,
        SetBriveriaGdprInfo = 19,

        GiftBoxServiceUpdate = 20,

        GetDriverDownloadList = 21,
        GetOSList = 22,

        CheckChromePage = 23,
        CheckChromeCompatibility = 24,
        CheckDropboxPage = 25,
        CheckMcAfeePage = 26,

        ReadRegistry = 27,
        WriteRegistry = 28,

        InstallChrome = 29,
        InstallDropbox = 30,

        DownloadApp = 31,
        InstallAppWithoutDownload = 32,

        /// <summary>
        /// The V2 commands are added under new numbers alongside their older counterparts, so both
        /// old and V2 codes stay distinct and can each be handled.
        /// </summary>
        GetDeviceUUID_V2 = 33,

        DownloadAppCancel = 34,

        GetDriverDownloadListV2 = 35,
        GetBIOSDownloadListV2 = 36,

        SetFilePermissionToNormal = 37,

        GetStoreRecommendedAppV2 = 38,
        DownloadAppV2 = 39,
        InstallAppWithoutDownloadV2 = 40,

        GetStoreRecommendedApp4EShop = 41,

        ReadCurrentUserRegistry = 42,
        WriteCurrentUserRegistry = 43,
    }
}
