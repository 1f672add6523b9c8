/*
 * Checks that the common licence types serialize to XML declared as utf-8, under the element name
 * of the runtime subclass and with its members. It also checks that a licence file supplies a user
 * control and that the control's completion step returns the same licence instance.
 */
using System.Windows.Forms;
using LicenseUtils.Common.Contract;
using LicenseUtils.Common.Controls;
using LicenseUtils.Common.Data;
using Xunit;

namespace Security.Tests
{
    public class LicenseUtilsCommonTests
    {
        /// <summary>
        /// A subclass with an extra property shows that serialization picks up the runtime type and
        /// its members, not just the base class.
        /// </summary>
        public class ProductLicenseFile : LicenseFileBase
        {
            public string Edition { get; set; }
        }

        [Fact]
        public void SerializeToXml_DeclaresUtf8AndWritesTheSubclass()
        {
            string xml = new ProductLicenseFile { Edition = "Gold", LicenseType = LicenseType.Professional }.SerializeToXml();

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.Contains("<ProductLicenseFile", xml);
            Assert.Contains("<Edition>Gold</Edition>", xml);
            Assert.Contains("<LicenseType>Professional</LicenseType>", xml);
        }

        [Fact]
        public void LicenseControls_GiveAUserControlAndKeepTheLicence()
        {
            var licenseFile = new LicenseFileBase();

            Assert.IsAssignableFrom<UserControl>(licenseFile.GetRelatedUserControl());
            Assert.Same(licenseFile, new BaseLicenseUserControl().CompleteLicenseData(licenseFile));
        }
    }
}
