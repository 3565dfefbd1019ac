/*
 * Reads, verifies and validates license files and builds the installation ID that ties a license
 * to this machine's hardware. GetCurrent loads the license XML, checks its RSA signature through
 * VerifyLicenseSignature and VerifySignature, and compares its InstallationId with
 * GetInstallationId. LicenseValidationCheck runs the same checks on a supplied license and maps
 * each outcome to a condition code. The Validate extensions and ValidateInstallationId return
 * lists of localized error messages instead of throwing. ToXmlString produces the exact text whose
 * signature is checked, and DaysUntilExpiration supplies the expiry test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Security.Cryptography;

namespace ToolControlOperations
{
    /// <summary>
    /// Helper class to manage Licensing
    /// </summary>
    public static class LicensingHelper
    {
        /// <summary>
        /// Public Key used for verifying license signatures.
        /// </summary>
        private const string PUBLIC_KEY_STRING = "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<RSAParameters xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <Exponent>AQAB</Exponent>\r\n  <Modulus>xTwWlbFYl/os9E9+UMOIIqnJ0tz0Uhr5lhn+0WlTpQ61q8kaiVAxHPlng0jww7WxsV5Qh1TJUBXC5Au/G3AYWVBqxTA0yx0/XBjd3QbHfIPE8G545thJo87b5J+I3d1S6V4FA7LTjxfEsG28d8tBAkc2f/+ol7WG6IDde1Ma+JsZKCUkp+MB2YJB96pikDL2RUouQ7Wwnjxr/oh43lCVoHTvbyqXiazKJJCk/II68fuFbmZGhsH/gRhbwZdkD8sA02qCNts4cFBCYjrCydBTJUuNj7UiwLOP0XQkWynTuDO8E6E1QE7AH6MeD1xq7RHPePZn8q4c3w6ajclGH4g4hQ==</Modulus>\r\n</RSAParameters>";

        private static readonly char[] mForbiddenChars = "<>&\";=".ToCharArray(); // <>& for xml; " for text; ; for api; = for registry
        /// <summary>
        /// 40 hex characters from the 20-byte SHA-1 hash plus 7 separators give 47; 8 sections of 5
        /// characters make up the 40.
        /// </summary>
        private const int INSTALLATION_ID_EXPECTED_LENGTH_WITH_SEPARATORS = 47;
        private const int INSTALLATION_ID_EXPECTED_LENGTH = 40;
        private const int INSTALLATION_ID_EXPECTED_SEGMENT_COUNT = 8;
        private const int INSTALLATION_ID_SECTION_SIZE = 5;

        /// <summary>
        /// Attempts to read the active license.
        /// </summary>
        /// <param name="suppressNormalLogWrite">Silences the normal log write message on success.  This prevents logfiles from being flooded by the service trying to frequently verify the license.</param>
        public static LicenseInfo GetCurrent(bool suppressNormalLogWrite = false)
        {
            // Every failure path returns null: a wrong signature, a mismatched ID, or any
            // exception while reading, parsing or hashing, which is logged and swallowed.
            try
            {
                // FileTypesLocator resolves the license file path; the parsed object is used only
                // after its signature check passes.
                LicenseInfo license = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>(new FileTransfer.FileTypesLocator(FileTypes.LicenseFile, false).FullPath);

                if (VerifyLicenseSignature(license))
                {
                    // GetInstallationId recomputes the ID from hardware on every call and throws
                    // if the computed ID is malformed; that exception is caught below and yields
                    // null.
                    if (license.InstallationId.Equals(GetInstallationId()))
                    {
                        if (!suppressNormalLogWrite)
                        {
                            Log.Write("License verified: " + license.LogInfo());
                        }
                        return license;
                    }
                    else
                    {
                        Log.Write("Installation ID does not match: " + license.LogInfo());
                        return null;
                    }
                }
                else
                {
                    // This branch falls through to the final return null.
                    Log.Write("Invalid license signature: " + license.LogInfo());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return null;
        }

        /// <summary>
        /// Builds the 47 char installation ID from a SHA1 hash of hardware identifiers and the machine GUID
        /// </summary>
        /// <returns>47 char installation ID</returns>
        /// <exception cref="ToolControlException">Thrown if the generated installation ID fails validation</exception>
        public static string GetInstallationId(bool logSystemInfo = false)
        {
            // Also include GUID
            string strGUID = RegistryHelper.GetRegistryValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");

            // Collect them all now
            string[] InstallationIDComponents = new string[]{
                WmiHelper.RunQuery("Processor", "ProcessorId", null, "*", logSystemInfo),
                WmiHelper.RunQuery("BaseBoard", "Product", null, "*", logSystemInfo),
                WmiHelper.RunQuery("BaseBoard", "Manufacturer", null, "*", logSystemInfo),
                WmiHelper.RunQuery("BaseBoard", "SerialNumber", null, "*", logSystemInfo),
                WmiHelper.RunQuery("BIOS", "SerialNumber", null, "*", logSystemInfo),
                strGUID
            };

            // The hardware values and MachineGuid are concatenated with no separator, encoded as
            // UTF-16 and hashed with SHA-1 into 20 bytes.
            byte[] hash;
            using (var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider())
            {
                hash = sha1.ComputeHash(Encoding.Unicode.GetBytes(String.Join("", InstallationIDComponents)));
            }

            // BitConverter.ToString gives uppercase pairs such as A1-B2-..., and removing the
            // dashes leaves 40 hex characters. The regex appends '-' after every 5 characters,
            // giving 8 groups and 48 characters ending in a dash, which Substring(0, 47) drops.
            // Example: ABCDE12345... becomes ABCDE-12345-...
            var id = Regex.Replace(BitConverter.ToString(hash).Replace("-", ""), String.Format(".{{{0}}}", INSTALLATION_ID_SECTION_SIZE), "$0-").Substring(0, INSTALLATION_ID_EXPECTED_LENGTH_WITH_SEPARATORS);

            // Writes the ID next to its raw components only when the caller asks for it.
            if (logSystemInfo)
            {
                Log.Write(id + ": " + String.Join(";", InstallationIDComponents));
            }

            // Checks the format of the string built above; any error aborts with
            // InvalidInstallationId and the messages joined by newlines.
            var validationResults = ValidateInstallationId(id);

            if (validationResults.Count > 0)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidInstallationId, ConditionLocations.Software_, string.Join(Environment.NewLine, validationResults)), null);
            }

            // Return the Id
            return id;
        }
        #region Validation

        /// <summary>
        /// Validates a license and returns an appropriate condition code
        /// </summary>
        /// <param name="license">LicenseInfo class instance</param>
        /// <param name="installationId">47 character hexadecimal string generated by string.Join of 8 substrings</param>
        public static ConditionCodes LicenseValidationCheck(LicenseInfo license, string installationId)
        {
            // Checks run in a fixed order and the first failing one decides the code: missing
            // license, bad signature, ID mismatch, service not allowed (demo expired or not), then
            // expiry.
            if (license == null)
            {
                return ConditionCodes.LicenseNotInstalled;
            }
            else if (VerifyLicenseSignature(license) == true)
            {
                if (license.InstallationId.Equals(installationId))
                {
                    if (!license.AllowServiceInstallation)
                    {
                        // Reached only when service installation is not allowed;
                        // IsServiceDemoExpired picks between the two service codes.
                        if (license.IsServiceDemoExpired)
                        {
                            return ConditionCodes.ServiceDemoLicenseExpired;
                        }
                        else
                        {
                            return ConditionCodes.ServiceNotLicensed;
                        }
                    }
                    else if (license.DaysUntilExpiration(DateTime.Now) >= 0)
                    {
                        // DaysUntilExpiration counts the expiration day itself as valid, so 0
                        // still means licensed.
                        return ConditionCodes.Success;
                    }
                    else
                    {
                        return ConditionCodes.LicenseExpired;
                    }
                }
                else
                {
                    return ConditionCodes.LicenseInstallationIdNoMatch;
                }
            }
            // Reached only when the signature check fails; a null license never gets here because
            // it is handled first.
            return ConditionCodes.LicenseSignatureInvalid;
        }

        /// <summary>
        /// Provides RSA public key validation of license state
        /// </summary>
        /// <param name="license">LicenseInfo class instance</param>
        /// <returns>True if signature matches PUBLIC_KEY_STRING, false if not</returns>
        public static bool VerifyLicenseSignature(LicenseInfo license)
        {
            // A null license, or one without a signature, fails without attempting verification.
            if (license?.Signature == null)
            {
                return false;
            }
            string signature = license.Signature;
            // The signed text is the license XML with Signature cleared, so the value is removed
            // before serializing and put back afterwards, leaving the caller's object as it was
            // when the method returns.
            license.Signature = null;
            bool ret = VerifySignature(license.ToXmlString(), signature);

            license.Signature = signature;

            return ret;
        }

        /// <summary>
        /// Uses a static string public key to verify a SHA512 signature of the data
        /// </summary>
        /// <param name="data">Data to verify signature of</param>
        /// <param name="signature">Base64String representing the RSA.SignData() generated from SHA512CryptoServiceProvider</param>
        /// <returns>True if sender's public key matches the signature, false if not.</returns>
        private static bool VerifySignature(string data, string signature)
        {
            // Encoding.Unicode yields UTF-16 bytes; the signer must have signed the same encoding
            // of the same XML text or verification returns false. FromBase64String throws
            // FormatException for text that is not valid Base64.
            var byteData = Encoding.Unicode.GetBytes(data);
            var byteSignature = Convert.FromBase64String(signature);

            RSAParameters keyPublic;
            // The public key constant is an RSAParameters object serialized as XML; it is
            // deserialized again on every call.
            using (StringReader sr = new StringReader(PUBLIC_KEY_STRING))
            {
                var serializer = new XmlSerializer(typeof(RSAParameters));
                keyPublic = (RSAParameters)serializer.Deserialize(sr);
            }

            var provider = new RSACryptoServiceProvider();
            provider.ImportParameters(keyPublic);
            // VerifyData hashes byteData with SHA-512 and checks the RSA signature against the
            // imported public key, returning false on mismatch.
            return provider.VerifyData(byteData, new SHA512CryptoServiceProvider(), byteSignature);
        }

        private static string InvalidCharacterDetailErrorString()
        {
            // Produces the forbidden characters separated by spaces, followed by the localized
            // Invalid text, as the detail for every forbidden-character error.
            return String.Join(" ", mForbiddenChars) + " " + ToolControlSystem.LocalizedText.GUIStrings.Invalid;
        }

        public static List<string> Validate(this LicenseInfo licenseInfo)
        {
            // The checks are independent and all of them run, so one call can return several
            // messages; an empty list means the license passed.
            var errorMessages = new List<string>();

            // The blank and forbidden-character checks exclude each other per field: a blank name
            // yields only the blank message.
            if (String.IsNullOrWhiteSpace(licenseInfo.CompanyName))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Company + " (" + ToolControlSystem.LocalizedText.GUIStrings.Name + "): " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else if (licenseInfo.CompanyName.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Company + " (" + ToolControlSystem.LocalizedText.GUIStrings.Name + "): " + InvalidCharacterDetailErrorString());
            }
            if (String.IsNullOrWhiteSpace(licenseInfo.CompanyLocation))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Company + " (" + ToolControlSystem.LocalizedText.GUIStrings.Location + "): " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else if (licenseInfo.CompanyLocation.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Company + " (" + ToolControlSystem.LocalizedText.GUIStrings.Location + "): " + InvalidCharacterDetailErrorString());
            }

            // Installation ID messages come from ValidateInstallationId, which returns at most
            // one.
            errorMessages.AddRange(ValidateInstallationId(licenseInfo.InstallationId));

            // Legacy
            if (licenseInfo.ToolCribInstancesMaximum != 0)
            {
                // These legacy fields must keep their defaults, 0 here and null below; any other
                // value is reported as an invalid parameter.
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ToolCribInstancesMaximum + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }

            // Legacy
            if (licenseInfo.ExpirationDate != null)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ExpirationDate + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }

            // Each product's own messages are appended in product order.
            licenseInfo.Products.ForEach(p => errorMessages.AddRange(p.Validate()));

            return errorMessages;
        }

        /// <summary>
        /// Validates a license product
        /// </summary>
        /// <param name="licenseProductInfo"></param>
        /// <returns>List of validation error messages</returns>
        public static List<string> Validate(this LicenseProductInfo licenseProductInfo)
        {
            var errorMessages = new List<string>();

            // Product Part Number
            if (String.IsNullOrWhiteSpace(licenseProductInfo.PartNumber))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.PartNumber + ": " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else if (licenseProductInfo.PartNumber.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.PartNumber + ": " + InvalidCharacterDetailErrorString());
            }

            // Product Description
            if (String.IsNullOrWhiteSpace(licenseProductInfo.Description))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Description + ": " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else if (licenseProductInfo.Description.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.Description + ": " + InvalidCharacterDetailErrorString());
            }

            // Product SupportExpirationDate
            if (licenseProductInfo.SupportExpirationDate == null)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ExpirationDate + ": " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else
            {
                // Test for successful parse
                DateTime thisExpirationDate;
                // The forbidden-character check applies only once the date parses, so an
                // unparseable date reports just the invalid-parameter message.
                if (!LicenseProductInfo.ExpirationDateTryParse(licenseProductInfo.SupportExpirationDate, out thisExpirationDate))
                {
                    errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ExpirationDate + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
                }
                else if (licenseProductInfo.SupportExpirationDate.IndexOfAny(mForbiddenChars) >= 0)
                {
                    errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ExpirationDate + ": " + InvalidCharacterDetailErrorString());
                }
            }

            // Product BaseProductKey
            if (licenseProductInfo.BaseProductKey != null && licenseProductInfo.BaseProductKey.IndexOfAny(mForbiddenChars) >= 0)
            {
                // BaseProductKey is optional: null passes, and only a present value is checked for
                // forbidden characters.
                errorMessages.Add("BaseProductKey: " + InvalidCharacterDetailErrorString());
            }

            // Product ToolCribInstances
            if (licenseProductInfo.NumberOfToolCribInstances < 0)
            {
                // Zero counts are accepted; only negative values are rejected, here and for seats
                // below.
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ToolCrib + " (" + ToolControlSystem.LocalizedText.GUIStrings.Instances + "): " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }

            // Product ToolsCribSeats
            if (licenseProductInfo.NumberOfToolCribSeats < 0)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.ToolCribSeat + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }

            return errorMessages;
        }

        /// <summary>
        /// Validates that an installation ID:
        /// is 47 char string.Join(8 substrings,"-") where each substring is 5 char CAPS hexadecimal
        /// </summary>
        /// <returns>List<string> populated with 0 or more applicable validation errors</returns>
        public static List<string> ValidateInstallationId(string installationId)
        {
            // The checks form one else-if chain, so at most one message is returned, and each
            // later check assumes the earlier ones passed.
            var errorMessages = new List<string>();
            if (String.IsNullOrWhiteSpace(installationId))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.InstallationId + ": " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank);
            }
            else if (installationId.Length != INSTALLATION_ID_EXPECTED_LENGTH_WITH_SEPARATORS)
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.InstallationId + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }
            else if (installationId.Split('-').Length != INSTALLATION_ID_EXPECTED_SEGMENT_COUNT)
            {
                // 47 characters in 8 parts can still hold misplaced dashes, such as parts of 4 and
                // 6 characters; the per-section length check below rejects those.
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.InstallationId + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }
            // Validate that each substring is 5 characters
            else if (installationId.Split('-').Any(s => s.Length != INSTALLATION_ID_SECTION_SIZE))
            {
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.InstallationId + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }
            // Validate for A-F-0-9 CAPS (don't allow a-F case) and separator
            else if (!Regex.IsMatch(installationId, @"^[0-9A-F-]+$"))
            {
                // Lowercase hex fails here, in line with the uppercase output of
                // GetInstallationId.
                errorMessages.Add(ToolControlSystem.LocalizedText.GUIStrings.InstallationId + ": " + ToolControlSystem.LocalizedText.GUIStrings.InvalidParameter);
            }
            return errorMessages;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Converts a license to an indented XML-style string
        /// </summary>
        /// <param name="licenseInfo"></param>
        /// <returns></returns>
        public static string ToXmlString(this LicenseInfo licenseInfo)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The serializer uses the license's own serialization overrides, so this text is
                // what VerifyLicenseSignature checks the signature against.
                XmlSerializer xmlSerializer = new XmlSerializer(licenseInfo.GetType(), licenseInfo.GetOverridesForSerialization());
                xmlSerializer.Serialize(sw, licenseInfo);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Extension to convert string into a LicenseInfo class
        /// </summary>
        /// <param name="licenseString"></param>
        /// <returns></returns>
        public static LicenseInfo FromXmlString(this string licenseString)
        {
            // Unlike ToXmlString, this serializer is built without overrides.
            var serializer = new XmlSerializer(typeof(LicenseInfo));

            using (StringReader reader = new StringReader(licenseString))
            {
                return (LicenseInfo) serializer.Deserialize(reader);
            }
        }
        #endregion

        /// <summary>
        /// Determines how many days are remaining on the license.
        /// </summary>
        /// <param name="licenseInfo">The license instance</param>
        /// <param name="date">The day to compare the license expiration date to</param>
        /// <returns>Less than zero if expired (calendar days from current date)</returns>
        public static int DaysUntilExpiration(this LicenseInfo licenseInfo, DateTime date)
        {
            // Adding one day to include the expiration date in the valid range.
            var expDate = licenseInfo.ExpirationDateTime;
            // Example: for an ExpirationDateTime of midnight on the 10th and a date of the 10th at
            // 18:00, expDate becomes the 11th at 00:00. The difference of 0.25 days is truncated
            // by the int cast to 0, which LicenseValidationCheck still treats as valid.
            expDate = expDate.AddDays(1);
            return (int)expDate.Subtract(date).TotalDays;
        }
    }
}
