/*
 * Checks two failure paths of the licence check: an Invalid result with a trace line when the
 * licence library won't initialise, and zero evaluation days without an install date.
 */
using FastViewerPlugin;
using Xunit;

namespace Security.Tests
{
    [Collection("Licensing")]
    public class FastViewerPluginTests
    {
        [Fact]
        public void CheckLicense_IsInvalidWhenTheLicenceLibraryRefusesInit()
        {
            LicenseType result = LicenseType.Standard;
            string trace = LicensingEnvironment.Traced(() => result = LicenseInfo.CheckLicense("AddIn", 30));

            Assert.Equal(LicenseType.Invalid, result);
            Assert.Contains("License dll could not be initialized", trace);
        }

        [Fact]
        public void GetEvaluationDaysLeft_IsZeroWithoutAnInstallDate()
        {
            Assert.Equal(0, LicenseInfo.GetEvaluationDaysLeft(30));
        }
    }
}
