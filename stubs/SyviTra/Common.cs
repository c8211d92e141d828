// Stand-in for the enums of the maker's licence manager (SyviTra.Common). Compiled into the
// SyviTra assembly together with 003_SyviTra's own types (ReturnMessage uses LicenseOperation).
namespace SyviTra.Common
{
    public enum LicenseOperation
    {
        Error,
        TrailAdded,
        TrailUpdated
    }

    /// <summary>Every status name the callers use (the web parts were built against two versions).</summary>
    public enum LicenseStatus
    {
        Unknown,
        Trial,
        Verified,
        Active,
        Expired,
        AdminConsoleConfigChanged,
        FarmConfigurationFalse,
        NotActivated,
        FullNotActivated,
        TrialNotActivated
    }

    public enum LicenseEdition
    {
        Full,
        Trial
    }

    public enum PeriodUnit
    {
        Day,
        Month,
        Year
    }
}
