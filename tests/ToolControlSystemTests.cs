using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    public class ToolControlSystemTests
    {
        // ---- serial number validator ----

        [Fact]
        public void SerialNumberGivesTheDeviceOfItsModel()
        {
            DeviceInfo device = SerialNumberValidator.GetDeviceInfoFromSerialNumber("Z02CP017");

            Assert.Equal("L5Ax54xxx", device.DefaultPartNumber);
            Assert.Equal("Model 02", device.DefaultDescription);
            Assert.Equal(LocationTypes.OpticalToolBox, device.Type);
            Assert.Equal(6, device.NumCameras);
            Assert.Equal(DeviceInfo.HardwareVersionTypes.Gen1, device.HardwareVersion);
        }

        [Theory]
        [InlineData("Z01AA00", true)]
        [InlineData("z01", false)]      // only an upper-case Z
        [InlineData("Z00", false)]      // no model 00
        [InlineData("Z01I", false)]     // I is no month code
        [InlineData("Z01AI", false)]    // nor a year code
        [InlineData("Z01AA0X", false)]  // product digits only
        [InlineData("Z01AA0051", false)] // longer than a serial number
        public void SerialNumberFragmentIsCheckedPositionByPosition(string fragment, bool valid)
        {
            Assert.Equal(valid, SerialNumberValidator.IsValidSerialNumberFragment(fragment));
        }

        [Fact]
        public void OnlyAFullLengthSerialNumberIsValid()
        {
            Assert.Throws<ArgumentException>(() => SerialNumberValidator.GetDeviceInfoFromSerialNumber("Z01AA00"));
        }

        [Theory]
        [InlineData("Z43FJ002", LocationTypes.OpticalToolBox)] // built as model 41
        [InlineData("Z43FJ001", LocationTypes.RfidCabinet)]
        [InlineData("Z43FK002", LocationTypes.RfidCabinet)]
        public void SerialNumbersOfDateFJAreRemapped(string serialNumber, LocationTypes type)
        {
            Assert.Equal(type, SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber).Type);
        }

        // ---- localized enum converter ----

        [Fact]
        public void EnumConverterGivesTheValuesText()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ToolStatuses));

            Assert.Equal("Needs verification", converter.ConvertToString(null, CultureInfo.InvariantCulture, ToolStatuses.NeedsVerification));
            Assert.Equal(ToolStatuses.NeedsVerification, converter.ConvertFromString(null, CultureInfo.InvariantCulture, "Needs verification"));
        }

        [Fact]
        public void EnumConverterShowsANotLocalizedValueByItsName()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ToolStatuses));

            Assert.Equal("UserCustom3", converter.ConvertToString(null, CultureInfo.InvariantCulture, ToolStatuses.UserCustom3));
        }

        // ---- licence info ----

        private const string LicenseXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<LicenseInfo xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <CompanyName>Acme</CompanyName>
  <InstallationId>ABCDE-12345</InstallationId>
  <ToolCribInstancesMaximum>0</ToolCribInstancesMaximum>
  <AdvancedFeaturesAllowed>false</AdvancedFeaturesAllowed>
  <Signature>c2lnbmF0dXJl</Signature>
  <LicenseSignatureVersion>2</LicenseSignatureVersion>
  <Products>
    <LicenseProductInfo>
      <IsNotDemo>true</IsNotDemo>
      <PartNumber>TC-SVC</PartNumber>
      <AllowServiceInstallation>true</AllowServiceInstallation>
      <AllowAdvancedFeatures>true</AllowAdvancedFeatures>
      <NumberOfToolCribInstances>2</NumberOfToolCribInstances>
      <NumberOfToolCribSeats>10</NumberOfToolCribSeats>
      <AdditionalApiUsers>3</AdditionalApiUsers>
      <SupportExpirationDate>2099-12-31</SupportExpirationDate>
    </LicenseProductInfo>
    <LicenseProductInfo>
      <IsNotDemo>false</IsNotDemo>
      <PartNumber>TC-DEMO</PartNumber>
      <NumberOfToolCribInstances>5</NumberOfToolCribInstances>
      <SupportExpirationDate>2001-01-01</SupportExpirationDate>
    </LicenseProductInfo>
  </Products>
</LicenseInfo>";

        [Fact]
        public void LicenseIsReadFromItsXmlFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ToolControlSystemTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "License.xml");
                File.WriteAllText(file, LicenseXml);

                LicenseInfo license = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>(file);

                Assert.Equal("Acme", license.CompanyName);
                Assert.False(license.IsLegacy);
                Assert.Equal(2, license.Products.Count);
                Assert.True(license.Products[0].AllowCustomerApi);
                Assert.True(license.AllowServiceInstallation);
                Assert.Equal(new DateTime(2001, 1, 1), license.ExpirationDateTime);
                Assert.Equal(2, license.NumberOfToolCribInstances);   // the expired demo's 5 don't count
                Assert.Equal(8, license.NumberOfToolCribSeats);       // 10 seats less the 2 instances
                Assert.Equal(4, license.NumberOfApiUsers);            // 3 bought plus the customer API user
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static LicenseInfo ReadLicense(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (LicenseInfo)new XmlSerializer(typeof(LicenseInfo)).Deserialize(reader);
            }
        }

        [Theory]
        [InlineData(-1, true)]   // the expiry day itself still counts
        [InlineData(-2, false)]
        public void LegacyLicenseHoldsUntilTheDayAfterItsExpiry(int daysFromToday, bool allowed)
        {
            var license = new LicenseInfo
            {
                ExpirationDate = DateTime.Now.Date.AddDays(daysFromToday).ToString(LicenseProductInfo.ExpirationDateFormat),
                ToolCribInstancesMaximum = 3
            };

            Assert.True(license.IsLegacy);
            Assert.Equal(allowed, license.AllowServiceInstallation);
            Assert.Equal(allowed ? 3 : 0, license.NumberOfToolCribInstances);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, false)]
        [InlineData(LicenseInfo.CurrentLicenseSignatureVersion, true)]
        public void OlderLicensesSerializeWithoutTheFieldsTheyWereSignedWithout(int version, bool hasApiUsers)
        {
            LicenseInfo license = ReadLicense(LicenseXml);
            license.LicenseSignatureVersion = version;

            var xml = new StringWriter();
            new XmlSerializer(typeof(LicenseInfo), license.GetOverridesForSerialization()).Serialize(xml, license);

            Assert.Equal(hasApiUsers, xml.ToString().Contains("<AdditionalApiUsers>"));
            Assert.Equal(version != 0, xml.ToString().Contains("<IsNotDemo>"));
        }
    }
}
