namespace LicenseManagerLib.Model.License
{
    /// <summary>
    /// How a licence is protected; ProtectionTypeConverter reads it from the licence's text.
    /// </summary>
    public enum ProtectionType
    {
        Unknown,
        Soft,
        Dongle,
        NETLOCK,
        FLOATING,
        Account,
        Cloud,
        ONLINE,
        NAMED_USER,
        SEAT,
        ALIAS,
        STIS_KEY
    }

    /// <summary>
    /// Where a licence is known: New before either part is loaded, Invalid when the file and the
    /// server name different licences.
    /// </summary>
    public enum LicenseSource
    {
        New,
        Local,
        Remote,
        Both,
        Invalid,
        WIBU
    }

    /// <summary>
    /// Status codes the native licence library gives for a licence file.
    /// </summary>
    public enum LocalStatus
    {
        LICENSE_AVAILABLE,
        LICENSE_ACTIVE,
        LICENSE_EXPIRED,
        DONGLE_MISSING,
        ONLINE_LICENSE,
        INVALID_LICENSE,
        UNKNOWN_CONNECTION_ERROR,
        LOCKED,
        UNKNOWN_AUTHORIZATION,
        MAINTENANCE_ACTIVE,
        EMAIL_LICENSE,
        PENDING_LICENSE,
        UNKNOWN_LICENSE
    }

    /// <summary>
    /// Status of a licence on the licence server.
    /// </summary>
    public enum RemoteStatus
    {
        AVAILABLE,
        PENDING,
        REJECTED,
        DELETED
    }
}
