using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Local device settings and state. This is not a DataContract, so it is not sent over WCF as a
    /// data contract.
    /// </summary>
    public class WcfDeviceParameters
    {
        #region public properties

        public string SerialNumber { get; set; }

        public DeviceHardwareTypes HardwareConfig { get; set; }

        public BatteryControlConfig RechargeableHardwareConfig { get; set; }

        public bool Locked { get; set; }

        public bool ProperShutdown { get; set; }

        public int? LoggedInEmployeeId { get; set; }

        public DateTime HeartbeatTime { get; set; }

        public DateTime? FileSyncTimeStamp { get; set; }

        public int ServiceLockoutFailedAttempts { get; set; }

        public string LastEmployeeAccessName { get; set; }

        public bool InitialServiceConnectionCompleted { get; set; }

        /// <summary>
        /// A getter with no setter, so it always reports true and cannot be turned off.
        /// </summary>
        public bool ZoomIDEnabled { get { return true; } }

        /// <summary>
        /// Whether the licence enables the advanced features; kept up to date from the licence
        /// check, and false until it has run.
        /// </summary>
        public bool AdvancedFeaturesLicenseEnabled { get; set; }

        /// <summary>
        /// Will be non-null if the device UX was backgrounded while [Badge Credential + 5 Digit Pin Number] was validated by the service.
        /// This token is used to rejoin the service without requiring the user to login. 
        /// </summary>
        public string ResumeJoinServiceToken { get; set; }

        /// <summary>
        /// Contains the credential type that backgrounded the device UX [In Process].
        /// Will be non-null if <see cref="ResumeJoinServiceToken"/> is non-null and the ResumeJoinServiceCredentialType was specified.
        /// </summary>
        public int? ResumeJoinServiceCredentialType { get; set; }

        /// <summary>
        /// Token2 is independent of the first token. The log reports only whether it is set.
        /// </summary>
        public string ResumeJoinServiceToken2 { get; set; }

        #region service connection info

        /// <summary>
        /// Contains the URL/IP with which to discover the service using DNS.
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Contains the port number to connect to the service.
        /// </summary>
        public int ServicePort { get; set; }

        /// <summary>
        /// Contains whether or not to use HTTPS to connect to the service.
        /// </summary>
        public bool ServiceUseHttps { get; set; }

        #endregion

        #region Audit Door Control

        /// <summary>
        /// Contains the number of consecutive ticks required without motion detection to lock the device automatically.
        /// </summary>
        public int LockDelayCount { get; set; }

        /// <summary>
        /// Contains the number of consecutive ticks required with motion detection to unlock the device automatically.
        /// </summary>
        public int UnlockDelayCount { get; set; }

        #endregion

        /// <summary>
        /// Contains a tag for diagnostic purposes - RF Entry F3
        /// </summary>
        public string RfidDiagnosticTag { get; set; }

        /// <summary>
        /// Contains the length of time the CV4000 Reader Module should read.
        /// </summary>
        public int RfidReadTimeMilliSecs { get; set; }

        /// <summary>
        /// Configuration string sent to RFID reader control board.
        /// </summary>
        public string RfidReaderConfig { get; set; }

        public WcfServiceParameters ServiceParameters { get; set; }

        public NameId PrinterLabel { get; set; }

        public NameId PrinterReceipt { get; set; }

        /// <summary>
        /// Contains the device id for the secondary badge reader.
        /// </summary>
        public int? SecondaryBadgeReaderDeviceID { get; set; }

        /// <summary>
        /// Contains whether or not to use RGB lock during the image verification during warehouse action confirmation
        /// </summary>
        public bool CameraRgbLock { get; set; }

        #endregion

        /// <summary>
        /// Clears both printer selections, so GetPrinters then returns an empty list.
        /// </summary>
        public void ClearPrinters()
        {
            PrinterLabel = null;
            PrinterReceipt = null;
        }

        /// <summary>
        /// Returns the label printer before the receipt printer and skips nulls, so the list holds
        /// 0 to 2 entries.
        /// </summary>
        public List<NameId> GetPrinters()
        {
            return (new List<NameId> { PrinterLabel, PrinterReceipt }).Where(p => p != null).ToList();
        }

        #region ILoggable Members

        /// <summary>
        /// Class-level log description. The resume token values are never written, only whether
        /// each is present.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // The resume block prints only when a credential type is set. A token with no
            // credential type is not reported.
            if (ResumeJoinServiceCredentialType != null)
            {
                sb.Append(@"-- Resume join service entry detected -- ");
                sb.Append($"{nameof(ResumeJoinServiceCredentialType)} {ResumeJoinServiceCredentialType.Value}; ");
                if (ResumeJoinServiceToken != null)
                {
                    sb.Append(@"ResumeJoinServiceToken is not null; ");
                }
                if (ResumeJoinServiceToken2 != null)
                {
                    sb.Append(@"ResumeJoinServiceToken2 is not null; ");
                }
                sb.AppendLine();
            }

            // A banner for the case where the device has not yet completed its first service
            // connection.
            if (!InitialServiceConnectionCompleted)
            {
                sb.AppendLine(@"*** InitialServiceConnectionCompleted : FALSE ***");
            }

            sb.Append(@"SerialNumber = " + SerialNumber + "; ");
            sb.Append($"{nameof(HardwareConfig)} = {HardwareConfig}; ");
            sb.Append($"{nameof(Locked)} = {Locked}; ");
            sb.Append($"{nameof(ProperShutdown)} = {ProperShutdown}; ");
            sb.Append($"{nameof(HeartbeatTime)} = {HeartbeatTime}; ");
            // A null employee ID is logged as empty, not as a number.
            sb.Append(@"LoggedInEmployeeId = " + (!LoggedInEmployeeId.HasValue ? string.Empty : LoggedInEmployeeId.Value.ToString()) + "; ");
            sb.Append(@"ServiceUrl = " + ServiceUrl + "; ");
            sb.Append($"{nameof(ServicePort)} = {ServicePort}; ");
            sb.Append($"{nameof(ServiceUseHttps)} = {ServiceUseHttps}; ");
            if (FileSyncTimeStamp != null)
            {
                sb.Append($"{nameof(FileSyncTimeStamp)} = {FileSyncTimeStamp.Value}; ");
            }
            sb.Append(@"LastEmployeeAccessName = " + LastEmployeeAccessName + "; ");
            sb.Append($"{nameof(LockDelayCount)} = {LockDelayCount}; ");
            sb.Append($"{nameof(RechargeableHardwareConfig)} = {RechargeableHardwareConfig}; ");
            sb.Append(@"RfidDiagnosticTag = " + RfidDiagnosticTag + "; ");
            sb.Append($"{nameof(ServiceLockoutFailedAttempts)} = {ServiceLockoutFailedAttempts}; ");
            sb.Append($"{nameof(UnlockDelayCount)} = {UnlockDelayCount}; ");
            // A null printer logs as " / " because both parts are null-conditional.
            sb.Append($"{nameof(PrinterLabel)} = {PrinterLabel?.Id} / {PrinterLabel?.DisplayName}; ");
            sb.Append($"{nameof(PrinterReceipt)} = {PrinterReceipt?.Id} / {PrinterReceipt?.DisplayName}; ");
            if (SecondaryBadgeReaderDeviceID != null)
            {
                sb.Append($"{nameof(SecondaryBadgeReaderDeviceID)} = {SecondaryBadgeReaderDeviceID.Value}; ");
            }
            // ServiceParameters may be null, which logs an empty value. The leading newlines here
            // split long output into separate lines.
            sb.Append("\nServiceParameters = " + ServiceParameters?.LogInfo() + @"; ");
            sb.Append($"\n{nameof(RfidReadTimeMilliSecs)} = {RfidReadTimeMilliSecs}; ");
            if (RfidReaderConfig != null)
            {
                sb.Append("\nRfidReaderConfig = " + RfidReaderConfig + @"; ");
            }
            sb.Append($"\n{nameof(ZoomIDEnabled)} = {ZoomIDEnabled}; ");
            sb.Append($"\n{nameof(CameraRgbLock)} = {CameraRgbLock}; ");
            return sb.ToString();
        }


        #endregion

    }
}
