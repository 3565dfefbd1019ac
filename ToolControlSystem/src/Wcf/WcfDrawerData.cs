/*
 * Holds the training and scan state of one drawer for transfer over WCF, and enforces the order of
 * the training steps. Camera training must come first, and redoing it clears both signature flags,
 * so signature training has to be repeated afterwards. The signature methods do nothing while
 * camera training is not valid. LogInfo writes every field, with each timestamp in one fixed
 * invariant format.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [System.Serializable]
    public class WcfDrawerData : ILoggable
    {
        /// <summary>
        /// Month/day/year with 24-hour time, applied with the invariant culture so the log text
        /// does not vary with the machine's regional settings.
        /// </summary>
        private const string DateTimeLogFormatString = "MM/dd/yyyy HH:mm";
        [DataMember]
        [ExcludeFromUpdateTest]
        public int DrawerNumber { get; set; }
        [DataMember]
        public bool ValidCameraTraining { get; set; }
        [DataMember]
        public DateTime CameraTrainingDateTime { get; set; }
        [DataMember]
        public bool ValidSignatureTraining { get; set; }
        [DataMember]
        public DateTime FullSignatureTrainingDateTime { get; set; }
        [DataMember]
        public bool HasIndividualSignatureTraining { get; set; }
        [DataMember]
        public DateTime IndividualSignatureTrainingDateTime { get; set; }
        [DataMember]
        public bool BadScan { get; set; }
        [DataMember]
        public DateTime BadScanDateTime { get; set; }

        /// <summary>
        /// Leaves every flag false and every timestamp at default(DateTime), unlike the
        /// drawer-number constructor, which marks the drawer as a bad scan.
        /// </summary>
        public WcfDrawerData()
        {
        }

        /// <summary>
        /// Starts a drawer as untrained and flagged as a bad scan, with all four timestamps set to
        /// the same fixed early date instead of default(DateTime).
        /// </summary>
        public WcfDrawerData(int drawerNumber)
        {
            DrawerNumber = drawerNumber;
            ValidCameraTraining = false;
            ValidSignatureTraining = false;
            HasIndividualSignatureTraining = false;
            BadScan = true;
            DateTime dateTime = new DateTime(2000, 1, 1, 1, 1, 1);
            CameraTrainingDateTime = dateTime;
            FullSignatureTrainingDateTime = dateTime;
            IndividualSignatureTrainingDateTime = dateTime;
            BadScanDateTime = dateTime;
        }

        /// <summary>
        /// Mark the camera as camera SI is valid 
        /// </summary>
        public void CameraTrainingCompleted()
        {
            CameraTrainingDateTime = DateTime.UtcNow;
            ValidCameraTraining = true;
            // Clearing both signature flags forces signature training to be redone against the new
            // camera training. The old signature timestamps are left as they were.
            ValidSignatureTraining = false;
            HasIndividualSignatureTraining = false;
        }

        /// <summary>
        /// Mark the entire drawer as tools accurately signatured
        /// </summary>
        public void FullSignatureTrainingCompleted()
        {
            // Silently ignored without valid camera training, so the flag and the timestamp keep
            // their previous values.
            if (ValidCameraTraining)
            {
                ValidSignatureTraining = true;
                FullSignatureTrainingDateTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Mark individual tools as accurately signatured
        /// </summary>
        public void IndividualSignatureTrainingCompleted()
        {
            // Same gate as full signature training: without valid camera training nothing changes.
            if (ValidCameraTraining)
            {
                HasIndividualSignatureTraining = true;
                IndividualSignatureTrainingDateTime = DateTime.UtcNow;
            }
        }

        public string LogInfo()
        {
            StringBuilder logOutput = new StringBuilder();
            logOutput.Append($"{nameof(DrawerNumber)}: {DrawerNumber}; ");
            logOutput.Append($"{nameof(ValidCameraTraining)}: {ValidCameraTraining}; ");
            // The UTC suffix matches the training methods, which stamp their times with
            // DateTime.UtcNow.
            logOutput.Append($"{nameof(CameraTrainingDateTime)}: {CameraTrainingDateTime.ToString(DateTimeLogFormatString, System.Globalization.CultureInfo.InvariantCulture)} UTC; ");
            logOutput.Append($"{nameof(ValidSignatureTraining)}: {ValidSignatureTraining}; ");
            logOutput.Append($"{nameof(FullSignatureTrainingDateTime)}: {FullSignatureTrainingDateTime.ToString(DateTimeLogFormatString, System.Globalization.CultureInfo.InvariantCulture)} UTC; ");
            logOutput.Append($"{nameof(HasIndividualSignatureTraining)}: {HasIndividualSignatureTraining}; ");
            logOutput.Append($"{nameof(IndividualSignatureTrainingDateTime)}: {IndividualSignatureTrainingDateTime.ToString(DateTimeLogFormatString, System.Globalization.CultureInfo.InvariantCulture)} UTC; ");
            logOutput.Append($"{nameof(BadScan)}: {BadScan}; ");
            logOutput.Append($"{nameof(BadScanDateTime)}: {BadScanDateTime.ToString(DateTimeLogFormatString, System.Globalization.CultureInfo.InvariantCulture)} UTC; ");
            return logOutput.ToString();
        }
    }
}
