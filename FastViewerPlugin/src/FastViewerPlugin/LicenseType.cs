/*
 * Outcomes of a license check, numbered explicitly from Invalid at 0 to Evaluation at 8.
 */
namespace FastViewerPlugin
{
    public enum LicenseType
    {
        Invalid = 0,
        WrongVersion = 1,
        InvalidServerName = 2,
        InvalidVolumeId = 3,
        InvalidUserForLicenseUpload = 4,
        MaxCountReached = 5,
        Expired = 6,
        Standard = 7,
        Evaluation = 8
    }
}
