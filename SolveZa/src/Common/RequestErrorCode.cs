namespace SolveZa.Common
{
    /// <summary>
    /// Sent as the Message of every response.
    /// </summary>
    public enum RequestErrorCode
    {
        SUCCESS,
        NOTSUPPORT,
        NOTSUPPORTSMODE,
        NOTSUPPORTAUTOINSTALL,
        ASCINOTFOUND,
        SERVICENOTAVAILABLE,
        SERVICENEEDUPDATE,
        SIGNATUREEXPIRED,
        SIGNATUREINVALID
    }
}
