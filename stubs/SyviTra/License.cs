// Stand-in for the maker's licence manager (SyviTra: License, LicenseCollection, Period). It is a
// licence server that always refuses: no licence exists and none can be added. GetLicense finds
// none, adding a trial or a key file is refused, reading the licence file fails with
// FileNotFoundException as for a missing licence, and the store is neither initialised nor in use.
// No setting switches it to grant.
namespace SyviTra
{
    using System;
    using System.IO;
    using SyviTra.Common;

    public class Period
    {
        public Period(int length, PeriodUnit unit)
        {
            Length = length;
            Unit = unit;
        }

        public int Length { get; private set; }

        public PeriodUnit Unit { get; private set; }
    }

    /// <summary>A licence as the manager reports it. None is ever handed out by this stand-in.</summary>
    public class License
    {
        internal License() { }

        public Version KeyVersion { get; private set; }
        public Version ProductVersion { get; private set; }
        public LicenseStatus Status { get; private set; }
        public LicenseEdition Edition { get; private set; }
        public DateTime? Expiration { get; private set; }
        public DateTime LastVerifiedTimestamp { get; private set; }
        public DateTime? KeyUploadedDate { get; private set; }
        public int? TrialPeriod { get; private set; }

        public bool UpdateProductVersion(Version version, bool verify) { return false; }
        public bool OverwriteTrialInformation(Version version, Period period, bool verify) { return false; }
        public bool UpdateTrialVersion(bool verify) { return false; }
        public bool UpdateTrialPeriod(Period period, bool verify) { return false; }
        public bool UpdateInstallStatus(bool uninstalled, bool upgraded) { return false; }
        public bool UpdateVerifiedStatus() { return false; }
    }

    public class LicenseCollection
    {
        internal const string Refusal = "The licence manager refuses: no licence can be added or read.";

        /// <summary>The licences the manager holds: none.</summary>
        public int Count { get { return 0; } }

        /// <summary>No licence uses the manager, since none exists.</summary>
        public static bool IsLicenseManagerInUse(string token) { return false; }

        public static bool IsInitialized(string token) { return false; }

        public static bool? IsJobRunning(string token) { return false; }

        public static License GetLicense(string product, string token) { return null; }

        public static License AddTrailLicense(string product, Version version, Period period, string token)
        {
            throw new InvalidOperationException(Refusal);
        }

        public static ReturnMessage AddOrUpdate(byte[] keyFile, string token)
        {
            return new ReturnMessage { Result = LicenseOperation.Error, Message = Refusal };
        }

        public static DateTime GetLicenseLastUpdatedTime(string product, string token) { return DateTime.MinValue; }

        public static License ReadLicenseFromHive(string product, string token)
        {
            throw new FileNotFoundException("No licence file exists for " + product + ".");
        }
    }
}
