/*
 * Holds one location's settings as a WCF data contract: archive image flags and quality, several
 * timeouts in seconds, language, audio and lock-out modes, and a set of prompt switches. The two
 * ways of creating it differ. The constructor sets only the image quality to 75 and leaves every
 * other member at its type default. GetDefault fills every setting except Delete explicitly for a
 * given location. GetImageStorageOptions folds the two archive flags into one enum value, and
 * LogInfo writes the settings as name = value pairs.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Linq;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfConfig : ILoggable
    {
        /// <summary>
        /// GetDefault sets this to -1 when the caller gives no location.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public int LocationId { get; set; }

        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// Null is a distinct state here: GetDefault sets it to null, and LogInfo omits it entirely
        /// rather than printing an empty value.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public int? LocalFileServerId { get; set; }

        [DataMember]
        public bool ArchiveImageOpenSaved { get; set; }

        [DataMember]
        public bool ArchiveImageCloseSaved { get; set; }

        [DataMember]
        public bool ReturnOthersToolPrompt { get; set; }

        [DataMember]
        public int InactivityTimeoutSeconds { get; set; }

        [DataMember]
        public int DrawerOpenTimeoutSeconds { get; set; }

        [DataMember]
        public int CribSessionTimeoutSeconds { get; set; }

        [DataMember]
        public int AdminSessionTimeoutSeconds { get; set; }

        [DataMember]
        public int PortalSessionTimeoutSeconds { get; set; }

        [DataMember]
        public bool LockAtDrawerOpenTimeout { get; set; }

        /// <summary>
        /// Indicates whether the Simulated BPE knob sequence should be simulated at drawer open timeout.
        /// </summary>
        [DataMember]
        public bool CompleteDrawerOpenForce { get; set; }

        [DataMember]
        public Languages Language { get; set; }

        [DataMember]
        public bool WorkOrderEntryEnabled { get; set; }

        [DataMember]
        public bool VerifyRequires2ndBadge { get; set; }

        [DataMember]
        public int ArchiveImageQuality { get; set; }

        [DataMember]
        public int LogOutAlertWarning { get; set; }

        [DataMember]
        public AudioAlertLevel AudioAlertLevel { get; set; }

        [DataMember]
        public bool RequireEmployeeSignature { get; set; }

        [DataMember]
        public IssuedToolLockOutMode IssuedToolLockOut { get; set; }

        [DataMember]
        public bool CompleteCribSessionOnBadgeScan { get; set; }

        [DataMember]
        public bool RequireKitLocationInspection { get; set; }

        [DataMember]
        public bool SuppressWorkLocationsPrompt { get; set; }

        [DataMember]
        public bool ToolCribNoAttendantSessions { get; set; }

        public WcfConfig()
        {
            // A new instance gets quality 75 and type defaults for everything else: false flags,
            // zero timeouts and enum value 0. DataContractSerializer does not run constructors, so
            // a deserialized instance takes its quality from the message, not from here.
            ArchiveImageQuality = 75;
        }

        public static WcfConfig GetDefault(int locationId = -1)
        {
            // Repeats the constructor's quality of 75 and sets every other data member explicitly,
            // except Delete, which stays false. locationId falls back to -1 when omitted. Both
            // archive flags are true, so GetImageStorageOptions returns Both for this result.
            var ret = new WcfConfig()
            {
                LocationId = locationId,
                ArchiveImageCloseSaved = true,
                ArchiveImageOpenSaved = true,
                ArchiveImageQuality = 75,
                AudioAlertLevel = AudioAlertLevel.SinglePlay,
                CompleteDrawerOpenForce = false,
                DrawerOpenTimeoutSeconds = 0,
                InactivityTimeoutSeconds = 0,
                CribSessionTimeoutSeconds = 0,
                AdminSessionTimeoutSeconds = 0,
                PortalSessionTimeoutSeconds = 0,
                Language = Languages.English,
                LocalFileServerId = null,
                LockAtDrawerOpenTimeout = false,
                LogOutAlertWarning = 0,
                RequireEmployeeSignature = false,
                ReturnOthersToolPrompt = false,
                VerifyRequires2ndBadge = false,
                WorkOrderEntryEnabled = false,
                IssuedToolLockOut = IssuedToolLockOutMode.Off,
                CompleteCribSessionOnBadgeScan = false,
                RequireKitLocationInspection = false,
                SuppressWorkLocationsPrompt = false,
                ToolCribNoAttendantSessions = false
            };
            return ret;
        }

        /// <summary>
        /// Gets the image storage options.
        /// </summary>
        public ImageStorageOptions GetImageStorageOptions()
        {
            // The two flags map to four values. Open and close both set give Both, open only gives
            // Open, close only gives Close, and neither gives Neither. Each new combination would
            // need its own branch in this nesting.
            if (ArchiveImageOpenSaved)
            {
                if (ArchiveImageCloseSaved)
                {
                    return ImageStorageOptions.Both;
                }
                else
                {
                    return ImageStorageOptions.Open;
                }
            }
            else if (ArchiveImageCloseSaved)
            {
                return ImageStorageOptions.Close;
            }
            else
            {
                return ImageStorageOptions.Neither;
            }
        }

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // The first pair carries an extra "inherits from" prefix before LocationId. The rest
            // use the plain "name = value; " form.
            sb.Append(string.Format("inherits from {0} = {1}; ", nameof(LocationId), LocationId));
            sb.Append(string.Format("{0} = {1}; ", nameof(Delete), Delete));
            // LocalFileServerId is skipped when null, so its absence from the log means null, not
            // zero.
            if (LocalFileServerId.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(LocalFileServerId), LocalFileServerId.Value));
            sb.Append(string.Format("{0} = {1}; ", nameof(ArchiveImageOpenSaved), ArchiveImageOpenSaved));
            sb.Append(string.Format("{0} = {1}; ", nameof(ArchiveImageCloseSaved), ArchiveImageCloseSaved));
            sb.Append(string.Format("{0} = {1}; ", nameof(ReturnOthersToolPrompt), ReturnOthersToolPrompt));
            sb.Append(string.Format("{0} = {1}; ", nameof(InactivityTimeoutSeconds), InactivityTimeoutSeconds));
            sb.Append(string.Format("{0} = {1}; ", nameof(DrawerOpenTimeoutSeconds), DrawerOpenTimeoutSeconds));
            sb.Append(string.Format("{0} = {1}; ", nameof(CribSessionTimeoutSeconds), CribSessionTimeoutSeconds));
            sb.Append(string.Format("{0} = {1}; ", nameof(AdminSessionTimeoutSeconds), AdminSessionTimeoutSeconds));
            sb.Append(string.Format("{0} = {1}; ", nameof(PortalSessionTimeoutSeconds), PortalSessionTimeoutSeconds));
            sb.Append(string.Format("{0} = {1}; ", nameof(LockAtDrawerOpenTimeout), LockAtDrawerOpenTimeout));
            sb.Append(string.Format("{0} = {1}; ", nameof(CompleteDrawerOpenForce), CompleteDrawerOpenForce));
            // string.Format prints enums by member name and booleans as True or False.
            sb.Append(string.Format("{0} = {1}; ", nameof(Language), Language));
            sb.Append(string.Format("{0} = {1}; ", nameof(WorkOrderEntryEnabled), WorkOrderEntryEnabled));
            sb.Append(string.Format("{0} = {1}; ", nameof(VerifyRequires2ndBadge), VerifyRequires2ndBadge));
            sb.Append(string.Format("{0} = {1}; ", nameof(ArchiveImageQuality), ArchiveImageQuality));
            sb.Append(string.Format("{0} = {1}; ", nameof(LogOutAlertWarning), LogOutAlertWarning));
            sb.Append(string.Format("{0} = {1}; ", nameof(AudioAlertLevel), AudioAlertLevel));
            sb.Append(string.Format("{0} = {1}; ", nameof(RequireEmployeeSignature), RequireEmployeeSignature));
            sb.Append(string.Format("{0} = {1}; ", nameof(IssuedToolLockOut), IssuedToolLockOut));
            sb.Append(string.Format("{0} = {1}; ", nameof(CompleteCribSessionOnBadgeScan), CompleteCribSessionOnBadgeScan));
            sb.Append(string.Format("{0} = {1}; ", nameof(RequireKitLocationInspection), RequireKitLocationInspection));
            sb.Append(string.Format("{0} = {1}; ", nameof(SuppressWorkLocationsPrompt), SuppressWorkLocationsPrompt));
            sb.Append(string.Format("{0} = {1}; ", nameof(ToolCribNoAttendantSessions), ToolCribNoAttendantSessions));
            return sb.ToString();
        }
    }
}
