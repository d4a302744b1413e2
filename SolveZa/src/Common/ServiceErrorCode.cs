/*
 * Service availability, listed in the same order as RequestErrorCode's first seven members.
 */
namespace SolveZa.Common
{
    public enum ServiceErrorCode
    {
        Available,
        NotSupport,
        NotSupport_Smode,
        NotSupport_AutoInstall,
        AsciNotFound,
        ServiceNotAvailable,
        ServiceNeedUpdate
    }
}
