/*
 * Decodes a camera's health report into plain fields, prints a set of cameras as a text table, and
 * turns that set into one setup condition. ExtractFromHealthPayload fills an instance from a
 * payload made of an index byte followed by 3-byte code/value records. LogInfo and
 * CheckForInitializeFailures then read the filled instances, and both take system-wide status from
 * the camera whose CameraId is 1. CheckForInitializeFailures applies the per-camera test
 * IndicatesCalibrationRequired to every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class CameraHealthInfo
    {
        /// <summary>
        /// Each count is 2 / 65536 V, so a raw 0x6000 (24576) reads 0.75 V, or 1.5 V on a channel
        /// that ExtractFromHealthPayload also multiplies by 2.
        /// </summary>
        private readonly double CAM_ADC_COUNTS_TO_VOLTS = (2 /*Full Scale Voltage Range*/) / (Math.Pow(2, 16)); //2^16 = 16 bit resolution

        #region  Flags

        #region  New in FX3

        /// <summary>
        /// Bits come from the OptionEnableFlags record; LogInfo prints them once when every camera
        /// agrees.
        /// </summary>
        [Flags]
        public enum CameraOperationalOptions
        {
            None = 0,
            ZoomID = 0x01,
        }

        /// <summary>
        /// Per-camera bits come from the CameraStatusLow record. Four of them (NoCameraSettings,
        /// NoDewarpTable, NoDrawerRcpData, NoFrameCutIns) mean calibration is required. The others
        /// are printed by LogInfo but do not affect CheckForInitializeFailures.
        /// </summary>
        [Flags]
        public enum CameraSelfStatusFlags
        {
            None = 0,
            NoIdDefined = 0x0001,
            NoSystemConfig = 0x0002,
            NoCameraSettings = 0x0004,
            NoDewarpTable = 0x0008,
            NoDrawerRcpData = 0x0010,
            NoRoiDefined = 0x0020,
            CameraInitFailed = 0x0040,
            PcConnectFailed = 0x0080,
            TemperatureHigh = 0x0100,
            BadCameraVoltage = 0x0200,
            NoAuditOptions = 0x0400,
            NoOffsets = 0x0800,
            SyncTestFailure = 0x1000,
            NoFrameCutIns = 0x2000
        }

        /// <summary>
        /// Bits come from the CameraStatusHigh record. Only the value from CameraId 1 is printed
        /// and checked, and any set bit fails setup with a communication condition.
        /// </summary>
        [Flags]
        public enum CameraSystemStatusFlags
        {
            None = 0,
            CommFailedSlave1 = 0x0001,
            CommFailedSlave2 = 0x0002,
            CommFailedSlave3 = 0x0004,
            CommFailedSlave4 = 0x0008,
            CommFailedCaboose = 0x0010,
            CommFailedLockBoard = 0x0020
        }

        /// <summary>
        /// One bit per drawer comes from the DrawerTrainingStatus record, D1 at bit 0 through D14
        /// at bit 13; for example, 0x0005 decodes as D1 and D3.
        /// </summary>
        [Flags]
        public enum UntrainedDrawerStatusFlags
        {
            None = 0,
            D1 = 0x0001,
            D2 = 0x0002,
            D3 = 0x0004,
            D4 = 0x0008,
            D5 = 0x0010,
            D6 = 0x0020,
            D7 = 0x0040,
            D8 = 0x0080,
            D9 = 0x0100,
            D10 = 0x0200,
            D11 = 0x0400,
            D12 = 0x0800,
            D13 = 0x1000,
            D14 = 0x2000
        }

        #endregion //New in FX3

        #endregion //Flags

        /// <summary>
        /// One-based: ExtractFromHealthPayload adds 1 to the payload's first byte, so index byte 0
        /// gives 1, the value that LogInfo and CheckForInitializeFailures treat as the master.
        /// </summary>
        public int CameraId;
        /// <summary>
        /// Built from two 16-bit records by OR only, so it relies on starting at 0; for example,
        /// LSB 0x5678 and MSB 0x0012 give 0x00125678.
        /// </summary>
        public int SerialNumber;
        public int BoardVersion;
        public double Voltage_3_3;
        public double Voltage_1_8;
        public double Voltage_1_2;
        public double Voltage_Vdd_1_8;
        public double Voltage_Vaa_2_8;
        public double Voltage_Vccto_2_8;
        public double V3_3CurrentMonitorHi;
        public double V1_2VdspMonitor;
        public double Temperature_DegC;
        public SyncTestFailureFlags SyncTestFlags;
        public CameraOperationalOptions OptionsEnabled;
        public UntrainedDrawerStatusFlags UntrainedDrawers;
        public CameraSelfStatusFlags SelfStatus;
        public CameraSystemStatusFlags SystemStatus;


        /// <summary>
        /// Reads the payload in one pass. Byte 0 is the camera index, and each following record is
        /// a code byte plus a little-endian 16-bit value, so the payload must be 1 + 3n bytes. A
        /// short last record reads past the end and throws, as does an empty payload. Fields whose
        /// code is absent keep their previous values, and a repeated code overwrites, except
        /// SerialNumber, which accumulates.
        /// </summary>
        public void ExtractFromHealthPayload(byte[] payload)
        {
            int i = 0;

            CameraId = payload[i++] + 1;

            while (i < payload.Length)
            {
                var statusCode = (CameraHealthCodes)payload[i++];
                // Low byte first: bytes 0x34, 0x12 give 0x1234. C# evaluates the operands left to
                // right, so the first byte read becomes the low one.
                var rawData = (ushort)(payload[i++] | (payload[i++] << 8));

                switch (statusCode)
                {
                    case CameraHealthCodes.BoardVersion:
                        BoardVersion = rawData;
                        break;
                    case CameraHealthCodes.C3_3VMonitor:
                        // Channels scaled by an extra 2 read double the plain conversion; for
                        // example, raw 32768 gives 32768 × 2 × 2/65536 = 2.0 V.
                        Voltage_3_3 = rawData * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C3_3VCurrentMonitorHigh:
                        V3_3CurrentMonitorHi = rawData * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C1_8VMonitor:
                        Voltage_1_8 = rawData * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C1_2VMonitor:
                        Voltage_1_2 = rawData * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraVDDMonitor:
                        Voltage_Vdd_1_8 = rawData * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraVAAMonitor:
                        Voltage_Vaa_2_8 = rawData * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraVCCTOMonitor:
                        Voltage_Vccto_2_8 = rawData * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C1_2VDSPMonitor:
                        V1_2VdspMonitor = rawData * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.Temperature:
                        // The value is in 1/256 °C steps: raw 0x2A80 (10880) gives 42.5 °C.
                        Temperature_DegC = rawData / 256.0;
                        break;
                    case CameraHealthCodes.SyncTestFlags:
                        SyncTestFlags = (SyncTestFailureFlags)rawData;
                        break;
                    case CameraHealthCodes.CameraStatusLow:
                        SelfStatus = (CameraSelfStatusFlags)rawData;
                        break;
                    case CameraHealthCodes.CameraStatusHigh:
                        SystemStatus = (CameraSystemStatusFlags)rawData;
                        break;
                    case CameraHealthCodes.OptionEnableFlags:
                        OptionsEnabled = (CameraOperationalOptions)rawData;
                        break;
                    case CameraHealthCodes.DrawerTrainingStatus:
                        UntrainedDrawers = (UntrainedDrawerStatusFlags)rawData;
                        break;
                    case CameraHealthCodes.SerialNumberLSB:
                        // The two halves are merged with OR rather than assigned, so their order
                        // in the payload does not matter. Reusing an instance for another payload
                        // merges the old and new bits.
                        SerialNumber |= rawData;
                        break;
                    case CameraHealthCodes.SerialNumberMSB:
                        // rawData is promoted to int before the shift, so the MSB record lands in
                        // bits 16–31.
                        SerialNumber |= rawData << 16;
                        break;
                    case CameraHealthCodes.FirmwareVersion:
                        // These codes are recognized but carry nothing this class stores; they are
                        // skipped without logging.
                        break;
                    case CameraHealthCodes.Reserved:
                        break;
                    default:
                        // Unrecognized codes are logged and skipped. Their two value bytes were
                        // already consumed, so the next record still starts at the right offset.
                        Common.Log.Write(Common.Log.Type.ERROR, $"Unknown health status from camera {CameraId} code {statusCode.ToString()} value {rawData}");
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a fixed-width table: each row has a 24-character right-aligned label, then one
        /// 12-character column per camera in the sequence's order. Temperatures show one decimal
        /// and voltages three. Flag rows follow the table, and a null or empty sequence yields only
        /// the heading and a notice. The sequence is enumerated again for every row.
        /// </summary>
        public static string LogInfo(IEnumerable<CameraHealthInfo> allHealthInfo)
        {
            var sb = new StringBuilder();

            sb.AppendLine("Camera Health Info Summary:");

            // This guard also makes the later First() calls safe.
            if ((allHealthInfo == null) || (allHealthInfo.Count() == 0))
            {
                sb.AppendLine("No information provided for logging");
                return sb.ToString();
            }

            sb.Append($"{"CameraId", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12}", x.CameraId); })));

            sb.Append($"\n{"BoardVersion", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12}", x.BoardVersion); })));

            sb.Append($"\n{"SerialNumber", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12}", x.SerialNumber); })));

            sb.Append($"\n{"Temperature_DegC", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.0}", x.Temperature_DegC); })));

            sb.Append($"\n{"Voltage_3_3", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_3_3); })));

            sb.Append($"\n{"Voltage_1_8", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_1_8); })));

            sb.Append($"\n{"Voltage_1_2", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_1_2); })));

            sb.Append($"\n{"Voltage_Vdd_1_8", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_Vdd_1_8); })));

            sb.Append($"\n{"Voltage_Vaa_2_8", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_Vaa_2_8); })));

            sb.Append($"\n{"Voltage_Vccto_2_8", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.Voltage_Vccto_2_8); })));

            sb.Append($"\n{"V3_3CurrentMonitorHi", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.V3_3CurrentMonitorHi); })));

            sb.Append($"\n{"V1_2VdspMonitor", 24}");
            sb.Append(
                String.Join("", allHealthInfo.Select((x) => { return string.Format("{0,12:0.000}", x.V1_2VdspMonitor); })));

            // Printed one line per camera because self-status differs per camera. A [Flags] value
            // prints as comma-separated names, or None when zero.
            sb.Append($"\n{"--SelfStatus--", 24}");
            foreach (CameraHealthInfo h in allHealthInfo)
            {
                sb.Append($"\n{"Camera " + h.CameraId.ToString(), 24}");
                sb.Append($"    {h.SelfStatus}");
            }

            // System status and sync-test flags are read only from the camera with CameraId 1;
            // without that camera, both rows are left out.
            var master = allHealthInfo.Where((h) => (h.CameraId == 1)).FirstOrDefault();
            if (master != null)
            {
                sb.Append($"\n{"--SystemStatus--", 24}");
                sb.Append($"    {master.SystemStatus}");

                sb.Append($"\n{"SyncTestFlags", 24}");
                sb.Append($"    {master.SyncTestFlags}");
            }

            sb.Append($"\n{"OptionsEnabled", 24}");
            var firstOptions = allHealthInfo.First().OptionsEnabled;
            // When every camera reports the same options, one value is printed; otherwise each
            // camera gets its own line.
            if (allHealthInfo.All(x => (x.OptionsEnabled == firstOptions)))
            {
                sb.Append($"    {firstOptions}");
            }
            else
            {
                foreach (CameraHealthInfo h in allHealthInfo)
                {
                    sb.Append($"\n{"Camera " + h.CameraId.ToString(), 24}");
                    sb.Append($"    {h.OptionsEnabled}");
                }
            }

            sb.Append($"\n{"UntrainedDrawers", 24}");
            var firstTraining = allHealthInfo.First().UntrainedDrawers;
            // Same collapse as OptionsEnabled: identical drawer-training masks print once,
            // differing ones print per camera.
            if (allHealthInfo.All(x => (x.UntrainedDrawers == firstTraining)))
            {
                sb.Append($"    {firstTraining}");
            }
            else
            {
                foreach (CameraHealthInfo h in allHealthInfo)
                {
                    sb.Append($"\n{"Camera " + h.CameraId.ToString(), 24}");
                    sb.Append($"    {h.UntrainedDrawers}");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first failure in priority order: master sync test, then master system
        /// status, then any camera needing calibration; otherwise Success. Without a CameraId 1 the
        /// first two checks are skipped, and an empty sequence returns Success. Unlike LogInfo, a
        /// null sequence is not checked for.
        /// </summary>
        public static ToolControlSystem.ConditionInfo CheckForInitializeFailures(IEnumerable<CameraHealthInfo> allHealthInfo)
        {
            var master = allHealthInfo.FirstOrDefault((i) => (i.CameraId == 1));
            if (master != null)
            {
                if (master.SyncTestFlags != SyncTestFailureFlags.None)
                {
                    // The flag names become the condition's detail text.
                    return new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.CameraSyncTestFailed, ToolControlSystem.Enums.ConditionLocations.CameraSetup, master.SyncTestFlags.ToString());
                }
                if (master.SystemStatus != CameraSystemStatusFlags.None)
                {
                    return new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.CameraHardwareCommunicationFailed, ToolControlSystem.Enums.ConditionLocations.CameraSetup, master.SystemStatus.ToString());
                }
            }

            // One camera with missing calibration data is enough, and no detail text says which
            // camera it was.
            if (allHealthInfo.Any((i) =>(i.IndicatesCalibrationRequired())))
            {
                return new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.CameraCalibrationRequired, ToolControlSystem.Enums.ConditionLocations.CameraSetup, null);
            }

            return new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.Success, ToolControlSystem.Enums.ConditionLocations.CameraSetup, null);
        }

        /// <summary>
        /// Returns true when any of the four calibration-data bits is set in SelfStatus. For
        /// example, NoIdDefined | TemperatureHigh gives false, while adding NoDewarpTable gives
        /// true.
        /// </summary>
        bool IndicatesCalibrationRequired()
        {
            CameraSelfStatusFlags calibDatamask = (CameraSelfStatusFlags.NoCameraSettings |
                                                        CameraSelfStatusFlags.NoDewarpTable |
                                                        CameraSelfStatusFlags.NoDrawerRcpData |
                                                        CameraSelfStatusFlags.NoFrameCutIns);

            if ((this.SelfStatus & calibDatamask) != CameraSelfStatusFlags.None)
            {
                return true;
            }

            return false;
        }
    }
}
