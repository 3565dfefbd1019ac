using System;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ToolCrib.Signatures
{
    /// <summary>
    /// Overlay that either captures a new signature or shows one loaded from the database,
    /// depending on which constructor built it.
    /// </summary>
    public class SignaturePadVM : AbstractStandardDeviceOverlayVM
    {
        Action<OverlayFinishTypes, string> mOnFinishedCallback;
        /// <summary>
        /// Stays null unless SignatureAccepted ran, so blank or cancelled finishes pass null to the
        /// callback.
        /// </summary>
        string mSigString; //After the user accepts their signature, store it instead of injecting it until OnFinished is called. This is so the VM can pass the signature back via the callback.

        //Only set if being loaded from the database - otherwise it will always be null
        #region Shared
        public string ImportedSignature { get; }
        #endregion

        #region "(1) Capture Mode, Signature Capture and The User Enters in a Signature"
        public bool CaptureMode { get; } //Capture mode means we are on the signature and displaying a blank box for the user or employee to actually provide a signature
        /// <summary>
        /// Capture constructor. The callback receives the finish type and the signature string
        /// exactly once.
        /// </summary>
        public SignaturePadVM(IDisplayManagerInfo info, Action<OverlayFinishTypes, string> onFinishedCallback) : base(GUIStrings.EmployeeSignature, info, HelpMenuKey.Help_Signature)
        {
            mOnFinishedCallback = onFinishedCallback;
            CaptureMode = true;
        }
        public override void Activate()
        {
            if (CaptureMode)
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SignatureRequired));
            }
            base.Activate();
        }
        /// <summary>
        /// Shows the "cannot be blank" message and closes this overlay, then opens a fresh capture
        /// overlay with the same callback when the message is dismissed. The callback moves to the
        /// new overlay, so the caller hears only the eventual real result.
        /// </summary>
        public void SignatureIsBlank()
        {
            Action<OverlayFinishTypes, string> tempCallback = mOnFinishedCallback;
            mOnFinishedCallback = null; //Do not invoke the callback because we want to present a message overlay message before the finish event is fired.
            new MessageOverlayVM(GUIStrings.EmployeeSignature + ": " + GUIStrings.CannotBeBlank, Info, new SignaturePadVM(Info, tempCallback).Launch).Launch();
            // The callback is already null here, so finishing this instance reports nothing to the
            // caller.
            OnFinished();
        }
        public void SignatureAccepted(string sigString) //When the user accepts their signature
        {
            mSigString = sigString;
            FinishType = OverlayFinishTypes.Accepted;
            OnFinished();
        }
        #endregion

        #region "(2) Method Mode, Signature Retrieval From The Database and Display via Signature Pad Library"
        /// <summary>
        /// Display constructor. Retrieval errors are shown to the user through
        /// ExceptionDisplayHandler, and ImportedSignature falls back to null.
        /// </summary>
        public SignaturePadVM(IDisplayManagerInfo info, int deviceLocationId, int sessionId) : base(GUIStrings.EmployeeSignature, info, HelpMenuKey.Help_Signature)
        {
            ImportedSignature = ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Gui_SignatureRetrieval_InjectSignature, info, () => new EmployeeSignatureGetter(info.StreamInterface, deviceLocationId, sessionId, info.DbConnectionString).SignatureString, null);
            CaptureMode = false; //Default to false, but setting it explicitly should make the code more readable
        }
        #endregion

        #region Overrides
        protected override void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            // Cleared after invoking so a second finish cannot report twice. The base callback
            // parameter is ignored in favour of the two-argument one.
            mOnFinishedCallback?.Invoke(FinishType, mSigString);
            mOnFinishedCallback = null;
        }
        #endregion
    }
}
