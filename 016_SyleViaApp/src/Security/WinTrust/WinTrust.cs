/*
 * Enumerations mirroring constants of the Windows WinVerifyTrust API and its WINTRUST_DATA
 * structure. They cover the kind of subject checked, revocation checking, state handling, UI
 * choice and context, provider flags, and result codes.
 */
namespace Security.WinTrust
{
    internal enum WinTrustDataChoice : uint
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Certificate = 5,
    }

    /// <summary>
    /// Flags lets provider options be combined with bitwise OR into one value; for example,
    /// RevocationCheckChain | DisableMD2andMD4 gives 0x2040.
    /// </summary>
    [Flags]
    internal enum WinTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x00000001,
        NoIe4ChainFlag = 0x00000002,
        NoPolicyUsageFlag = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        SaferFlag = 0x00000100,
        HashOnlyFlag = 0x00000200,
        UseDefaultOsverCheck = 0x00000400,
        LifetimeSigningFlag = 0x00000800,
        CacheOnlyUrlRetrieval = 0x00001000,
        DisableMD2andMD4 = 0x00002000,
    }

    internal enum WinTrustDataRevocationChecks : uint
    {
        None = 0,
        WholeChain = 1,
    }

    internal enum WinTrustDataStateAction : uint
    {
        Ignore = 0,
        Verify = 1,
        Close = 2,
        AutoCache = 3,
        AutoCacheFlush = 4,
    }

    internal enum WinTrustDataUIChoice : uint
    {
        All = 1,
        None = 2,
        NoBad = 3,
        NoGood = 4,
    }

    internal enum WinTrustDataUIContext : uint
    {
        Execute = 0,
        Install = 1,
    }

    /// <summary>
    /// Only Success is zero, and every other listed value is an HRESULT with the high bit set; any
    /// non-zero result means the check did not pass.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0,
        ProviderUnknown = 0x800b0001,
        ActionUnknown = 0x800b0002,
        SubjectFormUnknown = 0x800b0003,
        SubjectNotTrusted = 0x800b0004,

        FileNotSigned = 0x800b0100,
        SubjectExplicitlyDistrusted = 0x800b0111,
        SignatureOrFileCorrupt = 0x80096010,
        SubjectCertExpired = 0x800b0101,
        SubjectCertificateRevoked = 0x800b010c,
        UntrustedRoot = 0x800b0109,
    }
}
