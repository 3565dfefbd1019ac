/*
 * Prompt overlay asking a user to confirm a verification on a tool display, optionally requiring a
 * second person's badge. Activate loads the verification by id, adds a dual-user note when needed,
 * then activates the base prompt and plays the verification's audio prompt. Badge scans arrive
 * through UserScanHandler: the signed-in employee's own scan accepts at once unless dual
 * verification applies. In that case the overlay waits for a different employee holding
 * StationVerify, or, if the first user holds StationVerifyBypass, lets Accept finish without a
 * second badge. On finish, issue and return event logs are written according to the two flags.
 */
using System;
using System.Data.Common;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Microsoft.Practices.Composite.Events;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationOverlayVM : AbstractToolDisplayAcceptancePromptVM
    {
        /// <summary>
        /// Verification is null until Activate loads it, so this must not be read earlier.
        /// </summary>
        public override string UserInstructions => Verification.CustomText.ToString();

        public WcfVerification Verification { get; private set; }

        private readonly int mVerificationID;

        private readonly bool mIsIssueVerification;
        private readonly bool mIsReturnVerification;

        /// <summary>
        /// Id of the second employee whose scan accepted a dual verification; it stays null for
        /// single-user accepts.
        /// </summary>
        private int? mSecondEmployeeId;

        /// <summary>
        /// True once the signed-in employee has scanned for a dual-user verification; later scans
        /// are then treated as the second badge.
        /// </summary>
        private bool mPrimaryBadgeReceived;

        /// <summary>
        /// Taken from the first user's bypass permission; while true, Accept finishes without a
        /// second badge.
        /// </summary>
        private bool mSecondaryBadgeBypassEnabled;

        protected override System.Windows.Media.ImageSource GetImage()
        {
            return new VerificationImageGetter(Verification, Info.StreamInterface).ImageSource;
        }

        public VerificationOverlayVM(IDisplayManagerInfo info, ToolDisplay toolDisplay, int verificationID, bool isIssueVerification, bool isReturnVerification, Action<OverlayFinishTypes> postVerificationCallback = null, Action statusExecute = null, string declineTextOverride = null, int inactivityTimeoutSecs = 0)
            : base(info, toolDisplay, postVerificationCallback, statusExecute, GUIStrings.VerifyPrompt, declineTextOverride, inactivityTimeoutSecs: inactivityTimeoutSecs)
        {
            mVerificationID = verificationID;
            mIsIssueVerification = isIssueVerification;
            mIsReturnVerification = isReturnVerification;
        }

        public override void Activate()
        {
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();

                Verification = new WcfVerificationGetter(conn).GetByPrimaryKey(mVerificationID);
            }

            // Set before base.Activate so the dual-user note is in place when the base prompt
            // activates.
            if (Verification.DualUserVerify)
            {
                AdditionalInfo = GUIStrings.DualUserVerify;
            }

            base.Activate();

            Verification.PlayAudioPrompt(Info);
        }

        private void Finish(OverlayFinishTypes finishType, int? secondEmployeeId = null)
        {
            // FinishType must be set before OnFinished, which reads it to choose between the
            // confirmed and declined logs.
            FinishType = finishType;
            mSecondEmployeeId = secondEmployeeId;

            OnFinished();
        }

        protected override void OnFinished()
        {
            // Only output a message if verification is required.
            if (mIsReturnVerification)
            {
                // Any finish type other than Accept is logged as declined.
                if (FinishType == OverlayFinishTypes.Accept)
                {
                    ToolDisplay.AddToolReturnVerificationConfirmedEventLog(Info.EventInfo, mSecondEmployeeId);
                }
                else
                {
                    ToolDisplay.AddToolReturnVerificationDeclinedEventLog(Info.EventInfo);
                }
            }

            // Only output a message if verification is required.
            if (mIsIssueVerification)
            {
                // The issue and return checks are independent, so with both flags set both logs
                // are written.
                if (FinishType == OverlayFinishTypes.Accept)
                {
                    ToolDisplay.AddToolIssueVerificationConfirmedEventLog(Info.EventInfo, mSecondEmployeeId);
                }
                else
                {
                    ToolDisplay.AddToolIssueVerificationDeclinedEventLog(Info.EventInfo);
                }
            }

            base.OnFinished();
        }
        protected override void AcceptCommandExecute()
        {
            // This flag is only set after the first user's scan on a dual-user verification;
            // otherwise the base accept behaviour applies.
            if (mSecondaryBadgeBypassEnabled)
            {
                Finish(OverlayFinishTypes.Accept);
            }
            else
            {
                base.AcceptCommandExecute();
            }
        }

        protected override ConditionLocations ConditionLocation_OnUserScanReceived => ConditionLocations.VerificationOverlay_UserScanReceived_DbQuery;

        protected override void UserScanHandler(DbConnection dbConnection, WcfEmployee employee)
        {
            // First stage accepts only a scan from the signed-in employee; second stage accepts
            // only a different employee with StationVerify.
            if (!mPrimaryBadgeReceived)
            {
                // Ignore an additional scan from the same person.
                if (Info.CurrentEmployee?.Id == employee.Id)
                {
                    // Single-user verifications, or GUI types that never show dual verification,
                    // accept on the first scan with no second employee recorded.
                    if (!Verification.DualUserVerify || Info.GuiType.NeverShowDualUserVerify())
                    {
                        Finish(OverlayFinishTypes.Accept);
                        return;
                    }

                    // From here on the next valid scan must come from someone else.
                    mPrimaryBadgeReceived = true;

                    // Do permissions check now otherwise this user interface would have to be implemented
                    // on each screen that uses overlays.
                    mSecondaryBadgeBypassEnabled = new LocationTreeDb(dbConnection).PermissionCheck(employee.Id, Info.EventInfo.DeviceLocationId, Permissions.StationVerifyBypass);

                    // Play a verbal message to get the attention of a second user.
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanSecondBadge));

                    // Shows the bypass prompt when the bypass is allowed, otherwise the
                    // scan-second-badge text.
                    Instructions = mSecondaryBadgeBypassEnabled ? GUIStrings.BypassBadgePrompt : EnumStrings.SoundFiles_ScanSecondBadge;
                }
                else
                {
                    Log.Write("Ignoring non-primary badge scan " + employee.DisplayName);
                }
            }
            else
            {
                // The second scan must come from someone other than the signed-in employee and
                // pass a StationVerify check at the device location; that employee's id goes to
                // the event log.
                if (Info.CurrentEmployee?.Id != employee.Id && new LocationTreeDb(dbConnection).PermissionCheck(employee.Id, Info.EventInfo.DeviceLocationId, Permissions.StationVerify))
                {
                    Finish(OverlayFinishTypes.Accept, employee.Id);
                }
                else
                {
                    // Invalid second scans are only logged, and the overlay does not finish.
                    Log.Write("Ignoring invalid second employee badge scan " + employee.DisplayName);
                }
            }
        }
    }
}
