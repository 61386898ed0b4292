/*
 * Exposes a readable and writable count of remaining trial days.
 */
namespace TELTATRO.LicensingKit
{
    public interface ITrialDaysLeftController
    {
        int TrialDaysLeft { get; set; }
    }
}
