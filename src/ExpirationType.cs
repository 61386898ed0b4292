/*
 * Kinds of license expiration; None (0) is the default value.
 */
namespace TELTATRO.LicensingKit
{
    public enum ExpirationType
    {
        None = 0,
        Trial,
        Evaluation,
        Subscription,
        Maintenance,
    }
}
