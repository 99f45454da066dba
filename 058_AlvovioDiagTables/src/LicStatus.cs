using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Licence state with explicit values 0 through 7, kept stable for stored data.
    /// </summary>
    public enum LicStatus
    {
        NotLicensed = 0x00,
        LicenseValid = 0x01,
        LicenseAboutToExpire = 0x02,
        Grace = 0x03,
        LicenseExpired = 0x04,
        Unknown = 0x05,
        FutureStartDate = 0x06,
        SomeAboutToExpire = 0x07,
        // the names the EV install requirements use
        GracePeriod = Grace, Expired = LicenseExpired,
        // PELVEZO's licence checks: valid, about to expire, expired within the grace period, expired
        Ok = LicenseValid, Licensed = LicenseValid, Warning = LicenseAboutToExpire, RecentlyExpired = Grace, LongExpired = LicenseExpired,
        // Syvenor's licence report
        AboutToExpire = LicenseAboutToExpire, InGracePeriod = Grace,
    }
}
