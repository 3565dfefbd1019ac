/*
 * Validates and decodes eight-character serial numbers made of Z, a two-character model key, a
 * month letter, a year letter and three digits, and maps valid ones to shared DeviceInfo entries.
 * IsValidSerialNumberFragment walks the input one position at a time and calls a checker for that
 * position, which both validates the character and returns the accepted piece, so partial input
 * can be checked. IsValidSerialNumber adds a null and exact-length check before running the same
 * walk. GetDeviceInfoFromSerialNumber validates, applies a date-based remapping for certain
 * cabinet serials, then reads the model table. GetSerialNumberPrefix works the other way, building
 * the first five characters from a location type and a date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ToolControlSystem.DeviceInfo;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    public static class SerialNumberValidator
    {
        /// <summary>
        /// A full serial is 1 + 2 + 1 + 1 + 3 = 8 characters; the per-position switch in
        /// IsValidSerialNumberFragment assumes exactly this layout, so changing the length means
        /// changing those cases as well.
        /// </summary>
        public const int SERIAL_NUM_VALID_LENGTH = 8; // Z + model number (2 chars) + month (A-M) + year + product number(0-999)

        // Key = model number
        private static readonly Dictionary<string, DeviceInfo> ValidModelNumbers =
            new Dictionary<string, DeviceInfo>()
            {
                { "01", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_01, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 4, HardwareVersionTypes.Gen1)}, 
                { "02", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_02, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 6, HardwareVersionTypes.Gen1)}, 
                { "11", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_11, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesOnly, 4, HardwareVersionTypes.Gen2)}, 
                { "12", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_12, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesOnly, 6, HardwareVersionTypes.Gen2)}, 
                { "21", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_21, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 4, HardwareVersionTypes.Gen2)}, 
                { "22", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_22, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 6, HardwareVersionTypes.Gen2)}, 
                { "31", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_31, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 4, HardwareVersionTypes.Gen3)}, 
                { "32", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_32, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 6, HardwareVersionTypes.Gen3)}, 
                { "41", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_41, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 4, HardwareVersionTypes.Gen3)}, 
                { "42", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_42, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 6, HardwareVersionTypes.Gen3)}, 
                { "43", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_43, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen3)}, 
                { "44", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_44, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen3) },

                { "05", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_05, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 4, HardwareVersionTypes.Hybrid_Gen1_Gen2)},
                { "06", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_06, LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 6, HardwareVersionTypes.Hybrid_Gen1_Gen2)},

                { "51", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_51, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 4, HardwareVersionTypes.Gen3b) }, 
                { "52", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_52, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 6, HardwareVersionTypes.Gen3b)}, 
                { "61", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_61, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 4, HardwareVersionTypes.Gen3b)}, 
                { "62", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_62, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 6, HardwareVersionTypes.Gen3b) }, 
                { "63", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_63, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen3b)}, 
                { "64", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_64, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen3b) },

                { "71", new DeviceInfo("L5ARC36xxx", GUIStrings.Model_71, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 4, HardwareVersionTypes.Gen4) },
                { "72", new DeviceInfo("L5ARC54xxx", GUIStrings.Model_72, LocationTypes.OpticalToolBox, BatteryControlConfig.ExternalBatteriesAndUPS, 6, HardwareVersionTypes.Gen4) },
                { "81", new DeviceInfo("L5Ax36xxx", GUIStrings.Model_81, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 4, HardwareVersionTypes.Gen4) },
                { "82", new DeviceInfo("L5Ax54xxx", GUIStrings.Model_82, LocationTypes.OpticalToolBox, BatteryControlConfig.UPS_Only, 6, HardwareVersionTypes.Gen4) },
                { "83", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_83, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen4) },
                { "84", new DeviceInfo("L5331Jxxxxx", GUIStrings.Model_84, LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.Gen4) },

                { "91", new DeviceInfo("SimulatorToolbox36", "Toolbox Simulator 36", LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 4, HardwareVersionTypes.NoHardware, isEmulator: true) },
                { "92", new DeviceInfo("SimulatorToolbox54", "Toolbox Simulator 54", LocationTypes.OpticalToolBox, BatteryControlConfig.NoBatteriesOrUPS, 6, HardwareVersionTypes.NoHardware, isEmulator: true) },
                { "93", new DeviceInfo("SimulatorRFIDCab", "RFID Cabinet Simulator", LocationTypes.RfidCabinet, BatteryControlConfig.UPS_Only, 0, HardwareVersionTypes.NoHardware, isEmulator: true) },
                { "97", new DeviceInfo("SimulatorToolKiosk", "Tool Kiosk Simulator", LocationTypes.ToolKiosk, BatteryControlConfig.NoBatteriesOrUPS, 0, HardwareVersionTypes.NoHardware, isEmulator: true) },
                { "98", new DeviceInfo("L5ATCPORTAL", "RFID Portal Emulator", LocationTypes.Portal, BatteryControlConfig.NoBatteriesOrUPS, 0, HardwareVersionTypes.NoHardware, isEmulator: true) },

                { "99", new DeviceInfo("ToolCrib", GUIStrings.ToolCrib, LocationTypes.ToolCrib, BatteryControlConfig.NoBatteriesOrUPS, 0, HardwareVersionTypes.NoHardware) },
                { "A7", new DeviceInfo("ToolKiosk", "Tool Kiosk", LocationTypes.ToolKiosk, BatteryControlConfig.NoBatteriesOrUPS, 0, HardwareVersionTypes.Autocrib) },
                { "A8", new DeviceInfo("L5ATCPORTAL", GUIStrings.Model_A8, LocationTypes.Portal, BatteryControlConfig.NoBatteriesOrUPS, 0, HardwareVersionTypes.Autocrib) }
            };

        private static readonly Dictionary<int, string> YearCodes = new Dictionary<int, string>
            {
                {2007,"A"},
                {2008,"B"},
                {2009,"C"},
                {2010,"D"},
                {2011,"E"},
                {2012,"F"},
                {2013,"G"},
                {2014,"H"},
                {2015,"J"},
                {2016,"K"},
                {2017,"L"},
                {2018,"M"},
                {2019,"N"},
                {2020,"P"},
                {2021,"Q"},
                {2022,"R"},
                {2023,"S"},
                {2024,"T"},
                {2025,"U"},
                {2026,"V"},
                {2027,"W"},
                {2028,"X"},
                {2029,"Y"},
                {2030,"Z"}
            };
        private readonly static string[] MonthCodes = { "A", "B", "C", "D", "E", "F", "G", "H", "J", "K", "L", "M" };

        #region IntegrityChecks

        #region Public

        /// <summary>
        /// Attempts to validate a string as a valid serial number or serial number fragment
        /// </summary>
        /// <param name="fragment">The string to validate</param>
        /// <param name="cleanFragment">The resulting conformed string or null</param>
        /// <returns>boolean indicating success or failure, cleanFragment will exist if true, otherwise it will be null</returns>
        public static bool IsValidSerialNumberFragment(string fragment, out string cleanFragment)
        {
            // Set before any return, so cleanFragment is null on every path that returns false.
            cleanFragment = null;
            // Pieces for positions the input never reaches keep these defaults; null strings
            // concatenate as empty text, so the one-character input "Z" rebuilds to just "Z".
            char cleanFirstChar = (char)0;
            string cleanModelNumber = null;
            string cleanMonthCode = null;
            string cleanYearCode = null;
            // Starts empty rather than null because cases 5 to 7 append the digits one at a time.
            string cleanProductNumber = string.Empty; // Product number is 3 decimal digits from 0-999

            // Only the characters present are checked, which lets a prefix such as "Z43F" pass. A
            // null fragment is not handled here and throws on Length, so IsValidSerialNumber
            // checks for null first. An empty string skips the loop and returns true.
            for (int i = 0; i < fragment.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        if(!IsValidFirstChar(fragment[0], out cleanFirstChar))
                            return false;
                        break;
                    // Only checks that some model key starts with this character, because the
                    // second model character may not be typed yet; e.g. "Z4" passes because keys
                    // 41 to 44 exist, and "Z0" passes because of 01, 02, 05 and 06.
                    case 1:
                        if (!IsValidFirstModelChar(fragment[i]))
                            return false;
                        break;
                    // Both model characters are now present, so the two-character key from
                    // positions 1 and 2 is checked as a whole; "Z03" fails here even though
                    // position 1 passed.
                    case 2:
                        if (!IsValidModelString(ExtractModelNumber(fragment), out cleanModelNumber))
                            return false;
                        break;
                    // Any month letter is accepted; it is not compared with the current date.
                    case 3:
                        char d4 = fragment[i];
                        if (!IsValidMonthCodeChar(d4, out cleanMonthCode))
                            return false;
                        break;
                    // The letter is matched against the table values alone, so any letter in the
                    // table is accepted, whatever year it stands for.
                    case 4:
                        char d5 = fragment[i];
                        if (!IsValidYearCodeChar(d5, out cleanYearCode))
                            return false;
                        break;
                    // The three digit positions share one check and append in order; e.g.
                    // "Z43FJ007" collects "007", and ExtractProductNumber later parses it as 7.
                    case 5:
                    case 6:
                    case 7:
                        char d6;
                        if (!IsValidProdChar(fragment[i], out d6))
                            return false;

                        cleanProductNumber += d6.ToString();
                        break;
                    default:
                        return false; // Fragment is longer than 8 characters
                }
            }

            // Each checker accepts only an exact match and returns that same text, so for input of
            // three or more characters the rebuilt string equals the input.
            cleanFragment = cleanFirstChar.ToString() + cleanModelNumber + cleanMonthCode + cleanYearCode + cleanProductNumber;
            return true;
        }

        public static bool IsValidSerialNumberFragment(string fragment)
        {
            return IsValidSerialNumberFragment(fragment, out string _);
        }

        public static bool IsValidSerialNumber(string serialNumber, out string validSerialNumber)
        {
            // Null and wrong-length input is rejected before the fragment walk, because the walk
            // accepts shorter input as a valid prefix and would throw on null.
            validSerialNumber = null;

            if (serialNumber == null || serialNumber.Length != SERIAL_NUM_VALID_LENGTH)
                return false; // Serial number is null or not the required length

            return IsValidSerialNumberFragment(serialNumber, out validSerialNumber);
        }

        public static bool IsValidSerialNumber(string serialNumber)
        {
            return SerialNumberValidator.IsValidSerialNumber(serialNumber, out string _);
        }

        #endregion

        #region Private

        /// <summary>
        /// Only uppercase Z is accepted; object.Equals compares the boxed char values, so 'z'
        /// fails.
        /// </summary>
        private static bool IsValidFirstChar(char letter, out char cleanFirstChar)
        {
            cleanFirstChar = 'Z';
            return object.Equals(letter, cleanFirstChar);
        }

        /// <summary>
        /// Model keys are case-sensitive, so 'a' does not match the A7 and A8 entries.
        /// </summary>
        private static bool IsValidFirstModelChar(char modelChar)
        {
            return ValidModelNumbers.Keys.Any(mn => mn[0] == modelChar);
        }

        /// <summary>
        /// FirstOrDefault returns the matching key itself, or null when no key matches, and null
        /// becomes the false result.
        /// </summary>
        private static bool IsValidModelString(string model, out string cleanModelNumber)
        {
            cleanModelNumber = ValidModelNumbers.Keys.FirstOrDefault(key => key == model); // Model string must be exactly equal to the valid string

            return cleanModelNumber != null;
        }

        private static bool IsValidMonthCodeChar(char dc, out string cleanMonthCode)
        {
            cleanMonthCode = MonthCodes.FirstOrDefault(m => m == dc.ToString());

            return cleanMonthCode != null;
        }

        private static bool IsValidYearCodeChar(char dc, out string cleanYearCode)
        {
            cleanYearCode = YearCodes.Values.FirstOrDefault(y => y == dc.ToString());

            return cleanYearCode != null;
        }

        /// <summary>
        /// Compares pc with the characters '0' to '9'. When none matches, FirstOrDefault yields the
        /// default char (char)0, which counts as failure.
        /// </summary>
        private static bool IsValidProdChar(char pc, out char cleanProductChar)
        {
            cleanProductChar = Enumerable.Range(0, 10).Select(n => n.ToString()[0]).FirstOrDefault(n => n == pc);

            return cleanProductChar != (char)0;
        }

        /// <summary>
        /// Returns positions 3 and 4, the month and year letters together; e.g. "Z43FJ005" gives
        /// "FJ". Its only caller passes a serial that has already been validated.
        /// </summary>
        private static string ExtractDateCode(string validSerialNumber)
        {
            return validSerialNumber.Substring(3, 2);
        }

        private static string ExtractModelNumber(string validSerialNumber)
        {
            return validSerialNumber.Substring(1, 2);
        }

        /// <summary>
        /// The caller must pass at least eight characters with digits in positions 5 to 7, or
        /// Substring or int.Parse throws; e.g. "Z43FJ012" gives 12.
        /// </summary>
        public static int ExtractProductNumber(string validSerialNumber)
        {
            return int.Parse(validSerialNumber.Substring(5, 3));
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns the device info of the given serial number if it is valid or throws an exception
        /// </summary>
        /// <param name="serialNumber">Serial number of the device</param>
        /// <returns>Device info or throws an exception if there is no device with the specified serial number</returns>
        public static DeviceInfo GetDeviceInfoFromSerialNumber(string serialNumber)
        {
            // Validation first guarantees that the model key exists in the table, so the indexer
            // below always finds an entry.
            if (IsValidSerialNumber(serialNumber))
            {
                // The special case is checked before the ordinary lookup so it can override the
                // model encoded in the serial.
                DeviceInfo special = CheckForSpecialCaseSerialNumbers(serialNumber);
                if (special != null)
                    return special;

                // Returns the shared instance from the static table, so every serial with the same
                // model gets the same object.
                return ValidModelNumbers[ExtractModelNumber(serialNumber)];
            }

            throw new ArgumentException("Invalid serial number");
        }

        /// <summary>
        /// Remaps some serials dated FJ (month F, year J) to a different entry: model 43 with
        /// product number 2 to 12 returns model 41's info, and model 44 with 2 to 23 returns model
        /// 42's. E.g. "Z43FJ005" yields model 41's four-camera OpticalToolBox Gen3 entry, while
        /// "Z43FJ001" or "Z43FJ013" fall through and return null.
        /// </summary>
        private static DeviceInfo CheckForSpecialCaseSerialNumbers(string serialNumber)
        {
            if (ExtractDateCode(serialNumber) == "FJ")
            {
                string modelNumber = ExtractModelNumber(serialNumber);
                int productNumber = ExtractProductNumber(serialNumber);

                if (modelNumber == "43" && productNumber > 1 && productNumber <= 12)
                    return ValidModelNumbers["41"];

                if (modelNumber == "44" && productNumber > 1 && productNumber <= 23)
                    return ValidModelNumbers["42"];
            }

            return null;
        }

        /// <summary>
        /// Builds the five-character prefix Z + model + month + year, without product digits. The
        /// model is the key of the first table entry whose Type matches; First throws
        /// InvalidOperationException when no entry has that type.
        /// </summary>
        public static string GetSerialNumberPrefix(LocationTypes type, DateTime theDate)
        {
            string model = ValidModelNumbers.First(m => m.Value.Type == type).Key;
            // TryGetValue leaves year null for dates outside 2007 to 2030, and the return line
            // then uses the letter for 2007 instead.
            YearCodes.TryGetValue(theDate.Year, out string year);

            // theDate.Month runs from 1 to 12, so subtracting one indexes MonthCodes 0 to 11; e.g.
            // March 2021 with model key 01 gives "Z01CQ".
            return "Z" + model + MonthCodes[theDate.Month - 1] + (year ?? YearCodes[2007]);
        }
    }
}
