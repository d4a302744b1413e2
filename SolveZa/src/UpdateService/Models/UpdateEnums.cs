/*
 * Status and result codes for the Update service's scan, install and reboot commands, plus the
 * scan parameter names and domain values.
 */
namespace SolveZa.UpdateService.Models
{
    /// <summary>
    /// NONE, the default, is neither a running nor a complete scan.
    /// </summary>
    public enum ScanStatus
    {
        NONE = 0,
        SCANNING,
        SCANCOMPLETE,
        FAILED_INTERNETISSUE,
        FAILED_SERVICENOTFOUND,
        FAILED_NOTAVAILABLE,
        FAILED_SERVICENOTSUPPORT,
        FAILED_SERVICENEEDUPDATE,
        FAILED_DEPRECATED
    }

    public enum StartScanCmdResult
    {
        SUCCESS,
        REJECT_SCANNING,
        REJECT_INSTALLING,
        REJECT_NEEDREBOOT,
        REJECT_INVALIDREQUEST
    }

    public enum StartScanParams
    {
        website,
        domain
    }

    public enum StartScanDomainParams
    {
        Global,
        CN
    }

    public enum StartInstallCmdResult
    {
        SUCCESS,
        REJECT_INSTALLING,
        REJECT_SCANNING,
        REJECT_NOSCANDATA,
        REJECT_INVALIDREQUEST
    }

    public enum InstallStatus
    {
        /// <summary>
        /// NOTFOUND is the zero default. WAITING through REBOOT equal the service's state_code plus
        /// one; for example, state_code 3 (failed) corresponds to FAIL, which is 4.
        /// </summary>
        NOTFOUND,
        WAITING,
        UPDATING,
        INSTALLED,
        FAIL,
        REBOOT
    }

    public enum StartRebootCmdResult
    {
        SUCCESS,
        REJECT_INSTALLING,
        REJECT_NONEED
    }

    public enum UpdateServiceStatus
    {
        /// <summary>
        /// AVAILABLE is zero, so a status that has never been set reads as available.
        /// </summary>
        AVAILABLE,
        SERVICENOTFOUND,
        SERVICENOTAVAILABLE,
        NOTSUPPORT,
        SERVICENEEDUPDATE
    }
}
