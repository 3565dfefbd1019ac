/*
 * Tracks the battery control board's reported state: seven battery records, AC presence, three
 * charger-disabled flags, the firmware version and a clock register. ExtractFromHealthPayload
 * decodes one health report into this shared state and returns true only for the board's whole
 * report. A report is a device id byte followed by triples of a code and a two-byte value. The
 * copy constructor snapshots that state for listeners and LogInfo renders it as text, while
 * ExternalBatteryChargeMax and HasLoggableChange summarize and compare snapshots. Both public
 * constructors fill every battery slot; the private one only allocates the arrays.
 */
using Common;
using System;
using System.Linq;
using System.Text;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.BatteryStatus
{
    public class BatteryControlStatus
    {
        /// <summary>
        /// Fixed at construction. The copy constructor passes it on so HasUps and
        /// HasExternalBatteries are recomputed from it, and LogInfo prints only a header line when
        /// it equals NoBatteriesOrUPS.
        /// </summary>
        public ToolControlSystem.Enums.BatteryControlConfig Config;

        private const uint CLK_FREQ_BASE = 32768;

        /// <summary>
        /// Set only by ExtractFromHealthPayload from bit 8 of a UsbPortStatus value, or copied by
        /// the copy constructor.
        /// </summary>
        public bool AC_Present
        {
            get;
            private set;
        }

        /// <summary>
        /// Raw 16-bit value from the FirmwareVersion code; LogInfo shows it as four hex digits, so
        /// 4600 prints as 11F8.
        /// </summary>
        public int FirmwareVersion = 0;

        /// <summary>
        /// Raw value from the SystemClockRegister code, decoded only for display by ClockSpeed.
        /// </summary>
        public int SystemClockRegister = 0;

        /// <summary>
        /// One flag per charger circuit, taken from bits 9 to 11 of a UsbPortStatus value; the
        /// private constructor sizes it to three.
        /// </summary>
        public bool[] ChargerDisabled = null;

        /// <summary>
        /// Every table cell after the row label is right-aligned to this width and followed by a
        /// tab; row labels use column_1_size instead.
        /// </summary>
        const int COLUMN_SPACING = 12;
        const int column_1_size = 17;
        const string DATE_FORMAT = "MM/dd/yyyy";
        const string TIME_FORMAT = "HH:mm:ss";
        const string TEMP_FORMAT = "{0:0.0}";

        /// <summary>
        /// Seven records: index 0 is the UPS and indexes 1 to 6 are external batteries 1 to 6. The
        /// decoding steps, LogInfo and HasLoggableChange all rely on this layout.
        /// </summary>
        public WcfBattery[] BatteryStatuses
        {
            get;
            private set;
        }
        /// <summary>
        /// Always slot 0 of BatteryStatuses, even when the configuration has no UPS.
        /// </summary>
        public WcfBattery UPS_Battery
        {
            get => BatteryStatuses[0];
        }

        public bool HasUps { get; }
        public bool HasExternalBatteries { get; }

        // All possible possible fields setup
        public BatteryControlStatus(BatteryControlConfig config) : this(config , false)
        {
            // The index runs across both loops, so the UPS fills slot 0 and the external batteries
            // fill 1 to 6. Each record's Slot number restarts at 1 within its kind.
            int currentSlotIndex = 0;
            for (int i = 0; i < BatteryConstants.NUMBER_OF_UPS_SLOTS; ++i)
            {
                BatteryStatuses[currentSlotIndex++] = new WcfBattery
                {
                    Slot = i+1,
                    UpsSlot = true,
                    BatteryState = BatteryState.Disconnected
                };
                
            }
            for (int i = 0; i < BatteryConstants.NUMBER_OF_EXTERNAL_BATTERY_SLOTS; ++i)
            {
                BatteryStatuses[currentSlotIndex++] = new WcfBattery
                {
                    Slot = i+1,
                    UpsSlot = false,
                    BatteryState = BatteryState.Disconnected
                };
            }
        }

        // Cloner, used to clone an instance of the battery status for notifications to listeners
        public BatteryControlStatus(BatteryControlStatus clone) : this(clone.Config, false)
        {
            // The private constructor supplies fresh arrays and recomputes the flags from the
            // copied Config. Values are then copied into those arrays, with each battery record
            // taken from its Clone result, so later parsing into the source does not rewrite these
            // arrays.
            this.AC_Present = clone.AC_Present;
            this.FirmwareVersion = clone.FirmwareVersion;
            this.SystemClockRegister = clone.SystemClockRegister;
            for(int bi=0; bi < this.BatteryStatuses.Length; bi++)
            {
                this.BatteryStatuses[bi] = clone.BatteryStatuses[bi].Clone<WcfBattery>();
            }
            for(int ci=0; ci < this.ChargerDisabled.Length; ci++)
            {
                this.ChargerDisabled[ci] = clone.ChargerDisabled[ci];
            }
        }

        /// <summary>
        /// The bool only separates this signature from the one-argument public constructor. It
        /// sizes both arrays from the constants but leaves every battery entry null, so a caller
        /// must fill all seven before anything reads them.
        /// </summary>
        private BatteryControlStatus(BatteryControlConfig config, bool junk)
        {
            Config = config;
            HasUps = config.HasUPS();
            HasExternalBatteries = config.HasExternalBatteries();
            BatteryStatuses = new WcfBattery[BatteryConstants.NUMBER_OF_EXTERNAL_BATTERY_SLOTS + BatteryConstants.NUMBER_OF_UPS_SLOTS];
            ChargerDisabled = new bool[BatteryConstants.NUMBER_CHARGER_CIRCUITS];

        }

        /**
          * Extract all fields from a health report payload.
          * Returns true only for the full battery control report
          */
        public bool ExtractFromHealthPayload(byte[] payload)
        {
            // Start our incremental representation
            int i = 0;
            // The first byte is the device id, so an empty payload throws on that first read.
            bool fullBatteryStatusUpdate = false;

            // 1) do a preliminary parse for the device id
            PeripheralIds deviceId = (PeripheralIds)payload[i++];

            // check for a external battery status report for device #1-6
            // Not checking UPS because it firmware never sends a report
            // for lower than #2
            WcfBattery device;
            // A UPS #2 report is logged and dropped before any state changes, so none of its codes
            // are parsed.
            if (deviceId == PeripheralIds.BatteryUPS02) 
            {
                // we don't have a UPS #2, so this must be unexpected
                Log.Write(Log.Type.ERROR, "Unexpected health report for UPS #2 - " + BitConverter.ToString(payload));
                device = null;
                return false;
            }
            else if (deviceId == PeripheralIds.BatteryUPS01) 
            {
                device = this.UPS_Battery;
            }
            else
            {
                // Battery01 maps to slot 1 and the id one above it to slot 2. An id whose offset
                // falls outside 0 to 6 leaves device null; whole-board codes still parse, while
                // per-battery codes are logged and skipped.
                int index = (int)deviceId - (int)PeripheralIds.Battery01 + 1;
                if (index >= 0 && index < this.BatteryStatuses.Length)
                {
                    device = this.BatteryStatuses[index];
                }
                else
                {
                    device = null;
                }
            }

            // if any bytes come in for a battery device, it is connected and we reset
            // the status. Otherwise, it stays "not connected"
            if (device != null)
                device.LastUpdatedTime = DateTime.UtcNow;

            // Reading stops once fewer than three bytes remain. Codes without a case are still
            // consumed and ignored.
            while (i + 2 < payload.Length) // there's at least 3 bytes remaining: 1 for code, 2 for value
            {
                ushort rawValue;
                PeripheralHealthCodes code = (PeripheralHealthCodes)payload[i++];
                // The value is little-endian: bytes 0x34 then 0x12 give 0x1234.
                rawValue = (ushort)((payload[i++]) | (payload[i++] << 8));
                switch (code)
                {
                    // this code is ignored, just used to check the message format
                    case PeripheralHealthCodes.HealthReportMessageFormat:
                        break;
                    case PeripheralHealthCodes.FirmwareVersion:
                        this.FirmwareVersion = rawValue;
                        break;
                    case PeripheralHealthCodes.SystemClockRegister:
                        this.SystemClockRegister = rawValue;
                        break;
                    case PeripheralHealthCodes.ConnectedBatteryStatusBitmap:
                        // Bit 0 goes to slot 1, bit 1 to slot 2 and so on, and each slot is judged
                        // together with its error bit eight places higher. For 0x0103, slot 1 gets
                        // ErrorReading (bits 0 and 8); one shift leaves 0x0081, so slot 2 gets
                        // Connected.
                        for (int bit = 0; bit < 6; bit++) // Battery 1-6
                        {
                            // Low bit 
                            // 0 Battery #8 (UPS #2)
                            // 1 Battery #7 (UPS #1)
                            // 2 Battery #6
                            // 3 Battery #5
                            // 4 Battery #4
                            // 5 Battery #3
                            // 6 Battery #2
                            // 7 Battery #1
                            // Hi Bit
                            this.BatteryStatuses[bit + 1].BatteryState = this.HealthValueLsbitsToBatteryState(rawValue);
                            // After six shifts, bit 0 holds the original bit 6 and bit 8 holds the
                            // original bit 14, which is what the UPS assignment reads.
                            rawValue >>= 1;
                        }
                        // Even thought the UPS status is in the msb of this field
                        // this then has to be masked again due to the code above
                        // so to save time we just add in the status for UPS 1 exclusively
                        this.UPS_Battery.BatteryState = HealthValueLsbitsToBatteryState(rawValue);
                        break;
                    case PeripheralHealthCodes.UsbPortStatus:
                        // 15:11 unused
                        // 10:9  Battery Control Port #1 status ( 0:not-present, 1:error, 2:connected)
                        //     - Only set to connected when the board is really talking to the device
                        //     - but the port is ready to go
                        //  8    AC Power Present World-Card Domestic (0:no-power, 1:power) 
                        //  7-0  Charger 8 (UPS x 2) - 1 (Battery)
                        //      Fault Per Charger Circuit - High = Fault, Low = Normal
                        //      So this needs to be neg logic'd in this method
                        int tmp = rawValue & 0xff;
                        // Only bits 0 to 5 are checked, with bit 0 for slot 1. A set bit overrides
                        // that slot's state with ChargerFault, while a clear bit leaves the state
                        // alone, so the result depends on whether the bitmap code came before or
                        // after this one in the payload.
                        for (int jj = 0; jj < 6; ++jj)
                        {
                            if ((tmp & 0x1) == 0x1)
                            {
                                this.BatteryStatuses[jj + 1].BatteryState = BatteryState.ChargerFault;
                            }
                            tmp >>= 1;
                        }
                        this.AC_Present = (rawValue & 0x100) != 0;
                        // Bits 9 to 11 fill the three flags in order; 0x0600 shifts down to 3,
                        // marking circuits 0 and 1 disabled and circuit 2 enabled.
                        tmp = (rawValue >> 9) & 0xff;
                        for (int chargeCounter = 0; chargeCounter < 3; ++chargeCounter, tmp >>= 1)
                        {
                            this.ChargerDisabled[chargeCounter] = ((tmp & 0x1) == 0x1);
                        }
                        break;
                    case PeripheralHealthCodes.Temperature:
                        {
                            // This code and every per-battery code below need a device; when
                            // device is null the value is only logged.
                            if (device == null)
                            {
                                LogUnexpectedHealthCode(code, rawValue);
                                break;
                            }
                                
                            // UPS Battery - room temp was 27.7 C when we stuck a thermometer next to firmware version of 
                            //               13F8, this resulted in rawValue of 3031, which is 303.1 K.
                            double temp_C = (rawValue / 10.0);
                            // Raw tenths of kelvin are converted to Fahrenheit: 3031 gives 29.95 C
                            // and about 85.91 F.
                            device.TemperatureDegF = (temp_C - 273.15)*(9.0/5.0) + 32.0;
                        }
                        break;
                    case PeripheralHealthCodes.ChargeLevel:
                        if (device == null)
                        {
                            LogUnexpectedHealthCode(code, rawValue);
                            break;
                        }
                        // Stored unscaled; ExternalBatteryChargeMax takes the largest of these
                        // values.
                        device.ChargeLevel = rawValue;
                        break;
                    case PeripheralHealthCodes.ChargeCapacity:
                        if (device == null)
                        {
                            LogUnexpectedHealthCode(code, rawValue);
                            break;
                        }
                        device.ChargeCapacity = rawValue;
                        break;
                    case PeripheralHealthCodes.ManufactureDate:
                        if (device == null)
                        {
                            LogUnexpectedHealthCode(code, rawValue);
                            break;
                        }
                        // The value packs the day into bits 0 to 4, the month into bits 5 to 8,
                        // and the years since 1980 into bits 9 to 15.
                        int batteryDay = rawValue %  32;
                        int batteryMonth = ((rawValue >> 5) % 16);
                        int batteryYear = (rawValue >> 9) + 1980;
                        try
                        {
                            // An impossible field makes the constructor throw, and the fixed
                            // default is used with a warning. For example, raw 0 gives month 0 and
                            // day 0.
                            device.ManufacturingDate = new DateTime(batteryYear, batteryMonth, batteryDay);
                        }
                        catch(ArgumentOutOfRangeException)
                        {
                            // log the out of range exception and set it to the default value
                            device.ManufacturingDate = new DateTime(1999, 12, 31);
                            Log.Write(Log.Type.WARNING, String.Format("Invalid battery date recorded {0} year {1} month {2} day {3}", rawValue, batteryYear, batteryMonth, batteryDay));
                        }
                        break;
                    case PeripheralHealthCodes.SerialNumber:
                        if (device == null)
                        {
                            LogUnexpectedHealthCode(code, rawValue);
                            break;
                        }
                        // The serial is built from whatever ManufacturingDate the record already
                        // holds, so a ManufactureDate code must come first to be reflected. The
                        // value is zero-padded to five digits, so 42 becomes 00042.
                        device.SerialNumber = device.ManufacturingDate.ToString("yyyyMMdd") + "xx" + rawValue.ToString("D5");
                        break;
                }
            }

            // One or two leftover bytes are only logged in hex; fields already decoded are kept.
            if (i != payload.Length)
            {
                Log.Write( Log.Type.WARNING, String.Format("Unexpected end of payload, index was {0} payload length was {1} remainder was {2}", i, payload.Length,
                    String.Join("-", (from p in payload.Skip(i) select p.ToString("X2")))) );
            }

            // indicate if it was the full report, which is the only thing we're connected to
            if (deviceId == PeripheralIds.BatteryControlBoard)
                fullBatteryStatusUpdate = true;
            else
                fullBatteryStatusUpdate = false;

            // Reports from single batteries still update this state but return false, so listeners
            // hear about them only with the next board report.
            return fullBatteryStatusUpdate;
        }

        private void LogUnexpectedHealthCode(PeripheralHealthCodes code, ushort value)
        {
            Log.Write(
                Log.Type.WARNING,
                String.Format("Unexpected health code {0} value {1}", code, value)
            );
        }
        /// <summary>
        /// Bit 0 is the connected flag and takes precedence: with it clear, the state is
        /// Disconnected even if bit 8, the error flag, is set.
        /// </summary>
        private BatteryState HealthValueLsbitsToBatteryState(ushort healthValue)
        {
            if ((healthValue & 0b1) == 0)
                return BatteryState.Disconnected;
            else if ((healthValue & 0b100000000) != 0)
                return BatteryState.ErrorReading;
            else
                return BatteryState.Connected;
        }
        /// <summary>
        /// Produces one of three layouts: only the header for NoBatteriesOrUPS, one line for a UPS
        /// without external batteries, or otherwise a table with one column per slot and one row
        /// per field.
        /// </summary>
        public string LogInfo(string eventDescription = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(String.Format("Battery Configuration: {0} {1}", Config, eventDescription));

            if (Config != BatteryControlConfig.NoBatteriesOrUPS)
            {
                sb.AppendLine("Firmware Version: " + (String.Format("{0:X4}", FirmwareVersion)));
                sb.AppendLine("ClockSpeed: " + ClockSpeed());
                sb.Append(String.Format("{0}: {1}", "AC_Present", this.AC_Present));
                if (this.HasUps && !this.HasExternalBatteries)
                {
                    WcfBattery status = this.UPS_Battery;
                    sb.Append(String.Format("\nBattery UPS: State={0}", status.BatteryState));
                    if (status.BatteryState != BatteryState.Disconnected)
                    {
                        sb.Append(String.Format(", {0}/{1}={2}/{3}", "ChargeLevel", "ChargeCapacity", status.ChargeLevel, status.ChargeCapacity));
                        sb.Append(", ManufacturingDate=" + status.ManufacturingDate.ToString(DATE_FORMAT));
                        sb.Append(", SerialNumber=" + status.SerialNumber);
                        sb.Append(String.Format(", {0}={1:0.0}", "TemperatureDegF", status.TemperatureDegF));
                        sb.Append(", LastUpdatedTime=" + status.LastUpdatedTime.ToString(TIME_FORMAT));
                    }
                }
                else
                {
                    // Without a UPS the table skips slot 0, so the six data columns line up under
                    // the header numbers 1 to 6.
                    int startingBattery = this.HasUps ? 0 : 1;
                    AppendFirstColumnStringFormat(sb, "Battery");
                    if (this.HasUps)
                        sb.Append(String.Format("{0," + COLUMN_SPACING.ToString() + "}\t", "UPS"));

                    for(int bi=1; bi <= 6; bi++)
                    {
                        sb.Append(String.Format("{0," + COLUMN_SPACING.ToString() + "}\t", bi));
                    }
                    AppendFirstColumnStringFormat(sb, "BatteryState");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => String.Format("{0," + COLUMN_SPACING.ToString() + "}\t", x.BatteryState))));
                    AppendFirstColumnStringFormat(sb, "ChargeCapacity");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, x.ChargeCapacity.ToString()))));
                    AppendFirstColumnStringFormat(sb, "ChargeLevel");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, x.ChargeLevel.ToString()))));
                    AppendFirstColumnStringFormat(sb, "ManufacturingDate");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, x.ManufacturingDate.ToString(DATE_FORMAT)))));
                    AppendFirstColumnStringFormat(sb, "SerialNumber");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, x.SerialNumber))));
                    AppendFirstColumnStringFormat(sb, "TemperatureDegF");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, String.Format(TEMP_FORMAT, x.TemperatureDegF)))));
                    AppendFirstColumnStringFormat(sb, "LastUpdatedTime");
                    sb.Append(String.Join("", this.BatteryStatuses.Skip(startingBattery).Select(x => StatusToStringIfConnected(x.BatteryState, x.LastUpdatedTime.ToString(TIME_FORMAT)))));

                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The leading newline starts each row, which is why the rows are built with Append rather
        /// than AppendLine.
        /// </summary>
        private void AppendFirstColumnStringFormat(StringBuilder sb, string rowName)
        {
            sb.Append(String.Format("\n{0," + column_1_size.ToString() + "}\t", rowName));
        }
        /// <summary>
        /// Disconnected slots print a blank cell of the same width, so the later columns stay
        /// aligned.
        /// </summary>
        private string StatusToStringIfConnected(BatteryState state, string statusString)
        {
            return String.Format("{0," + COLUMN_SPACING.ToString() + "}\t",
                state == BatteryState.Disconnected ? String.Empty : statusString);
        }

        // 2^n is the Multiplier to the DCOCLK value.  For details see MSP430F2xx user guide,
        // "Clock Distribution System, and Frequency Integrator section
        private string ClockSpeed()
        {
            // This uses a non-conventional multiply as this is a 16 bit value
            int n_shift = (int)Math.Pow(2, 12);
            // 4096 splits the register in two. The integer quotient, its top four bits, becomes a
            // power of two, and the remainder, its low twelve bits, multiplies 32768.
            double multiplier =Math.Pow(2,(SystemClockRegister /n_shift));
            int decimalMultiplier = SystemClockRegister % n_shift;
            long x = 32768L * decimalMultiplier;
            // For a register of 4127, the quotient 1 gives a multiplier of 2 and the remainder 31
            // gives 1015808, so the result is 2031616 Hz.
            long ActualHzValue = (long)multiplier * x;

            return string.Format("DCOCLK = {0} Hz, DCOCLKDIV = {1}, UCSCTL2 = {2}", ActualHzValue, x, SystemClockRegister);

        }

        /// <summary>
        /// Largest ChargeLevel among all slots that are not Disconnected, including the UPS slot; 0
        /// when every slot is disconnected.
        /// </summary>
        public int ExternalBatteryChargeMax
        {
            get
            {
                return (from s in BatteryStatuses
                        where s.BatteryState != BatteryState.Disconnected
                        select s.ChargeLevel).ToList().DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>
        /// Only AC presence, each slot's BatteryState and the charger flags count, so charge
        /// levels, temperatures and timestamps can differ without a change being reported. Both
        /// instances size their arrays from the same constants, so the indexes match.
        /// </summary>
        public bool HasLoggableChange(BatteryControlStatus otherStatus)
        {
            if (otherStatus.AC_Present != AC_Present)
                return true;

            // the loop below was added to avoid creating lots of garbage objects through the
            // lambda and enumerable expressions
            for (int j = 0; j < BatteryStatuses.Length; j++)
                if (otherStatus.BatteryStatuses[j].BatteryState != BatteryStatuses[j].BatteryState)
                    return true;

            for (int j = 0; j < ChargerDisabled.Length; j++)
                if (otherStatus.ChargerDisabled[j] != ChargerDisabled[j])
                    return true;

            return false;
        }
    }
}
