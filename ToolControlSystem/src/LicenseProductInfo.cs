/*
 * Describes a licensed product's entitlements for XML serialization, plus helpers that read
 * expiration dates in a fixed invariant-culture year-month-day format. SupportExpirationDate fills
 * itself lazily in that format. IsExpired and IsDemoExpired parse it back with ParseExact, so a
 * stored value in any other format makes them throw FormatException.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;

namespace ToolControlSystem
{
    [Serializable]
    public class LicenseProductInfo
    {
        private const string cExpirationDateFormat = "yyyy-MM-dd";

        public static string ExpirationDateFormat => cExpirationDateFormat;

        /// <summary>
        /// ParseExact throws on a mismatched or null string. The TryParse variant below returns
        /// false instead and leaves result at its default.
        /// </summary>
        public static DateTime ExpirationDateParse(string expirationDate)
        {
            return DateTime.ParseExact(expirationDate, cExpirationDateFormat, CultureInfo.InvariantCulture);
        }

        public static bool ExpirationDateTryParse(string expirationDate, out DateTime result)
        {
            return DateTime.TryParseExact(expirationDate, cExpirationDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        public bool IsNotDemo { get; set; }

        public string PartNumber { get; set; }

        public string Description { get; set; }

        public string BaseProductKey { get; set; }

        public bool AllowServiceInstallation { get; set; }

        public bool AllowSmartDevices { get; set; }

        /// <summary>
        /// Serialized under a different element name than the property. XML carrying that element
        /// binds here, so renaming either side stops existing documents from loading this flag.
        /// </summary>
        [XmlElement("AllowAdvancedFeatures")]
        public bool AllowCustomerApi { get; set; }

        public int NumberOfToolCribInstances { get; set; }

        public int NumberOfToolCribSeats { get; set; }

        public int AdditionalApiUsers { get; set; }

        private string mSupportExpirationDate;

        public string SupportExpirationDate {
            get
            {
                // An empty or whitespace value is replaced with local today plus one year and
                // stored. The first read therefore fixes the date, and that date is what gets
                // serialized afterwards.
                if (string.IsNullOrWhiteSpace(mSupportExpirationDate))
                {
                    mSupportExpirationDate = DateTime.Now.AddYears(1).ToString(cExpirationDateFormat);
                }

                return mSupportExpirationDate;
            }
            set
            {
                mSupportExpirationDate = value;
            }
        }

        /// <summary>
        /// Adding a day and using a strict less-than keeps the license valid through the day after
        /// the stated date. For an expiration on day X, today X+1 gives false and X+2 gives true.
        /// </summary>
        [XmlIgnore]
        public bool IsExpired => ExpirationDateParse(SupportExpirationDate).AddDays(1) < DateTime.Now.Date;

        /// <summary>
        /// The same date test as IsExpired, applied only when the product is a demo.
        /// </summary>
        [XmlIgnore]
        public bool IsDemoExpired => !IsNotDemo && (ExpirationDateParse(SupportExpirationDate).AddDays(1) < DateTime.Now.Date);

        public virtual string LogInfo()
        {
            StringBuilder strBldr = new StringBuilder();
            strBldr.AppendLine($"{nameof(IsNotDemo)} = {IsNotDemo}; ");
            strBldr.AppendLine($"{nameof(PartNumber)} = {PartNumber}; ");
            strBldr.AppendLine($"{nameof(Description)} = {Description}; ");
            strBldr.AppendLine($"{nameof(BaseProductKey)} = {BaseProductKey}; ");
            strBldr.AppendLine($"{nameof(AllowServiceInstallation)} = {AllowServiceInstallation}; ");
            strBldr.AppendLine($"{nameof(AllowSmartDevices)} = {AllowSmartDevices}; ");
            strBldr.AppendLine($"{nameof(AllowCustomerApi)} = {AllowCustomerApi}; ");
            strBldr.AppendLine($"{nameof(NumberOfToolCribInstances)} = {NumberOfToolCribInstances}; ");
            strBldr.AppendLine($"{nameof(NumberOfToolCribSeats)} = {NumberOfToolCribSeats}; ");
            strBldr.AppendLine($"{nameof(AdditionalApiUsers)} = {AdditionalApiUsers}; ");
            strBldr.AppendLine($"{nameof(SupportExpirationDate)} = {SupportExpirationDate}; ");
            return strBldr.ToString();
        }
    }
}
