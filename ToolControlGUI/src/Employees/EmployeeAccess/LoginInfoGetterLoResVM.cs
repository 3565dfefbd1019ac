/*
 * Collects a user name, a current password and optionally a new password on small displays,
 * through a chain of overlay dialogs driven by a private state machine. Activate starts at
 * ShowFeedback, and each overlay's response handler stores its value and calls AdvanceState.
 * AdvanceState picks the next state from the stored values and runs its action, so control passes
 * overlay, handler, AdvanceState, next overlay until Finish. Finish sends the tuple (user name,
 * old password, new password) to the callback, where a null user name signals that the flow was
 * abandoned. In password change mode the user name step is skipped and the new password is entered
 * twice.
 */
using System;
using System.Security;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    internal class LoginInfoGetterLoResVM : AbstractOverlayVM
    {
        private enum VmStates
        {
            ShowFeedback,
            EnterUserName,
            EnterCurrentPassword,
            EnterNewPassword,
            ConfirmNewPassword,
            ShowNewPasswordMisMatchWarning,
            Finish,
        }

        public string WaitMessage { get; } = ToolControlSystem.LocalizedText.GUIStrings.PleaseWait;

        /// <summary>
        /// Receives (username, current password, new password); the new password stays null outside
        /// change mode.
        /// </summary>
        private readonly Action<(string username, string password, string newpassword)> mCallback;

        private readonly bool mUserNameCanEdit;
        private readonly string mFeedbackText;

        private readonly bool mIsPasswordChangeMode;
        private string mPasswordPromptText;

        /// <summary>
        /// Set by the feedback dialog; true when the user picked the cancel button instead of Retry
        /// or Change password.
        /// </summary>
        private bool mUserCancelled;

        private string mUserName;

        private VmStates mCurrentState;
        private string mOldPassword;
        private string mNewPassword;
        private string mConfirmedPassword;

        public LoginInfoGetterLoResVM(IDisplayManagerInfo info,
            Action<(string, string, string)> callback,
            string initialUsername = null,
            bool userNameCanEdit = true,
            string feedbackText = null,
            bool isChangePasswordMode = false)
            : base(info)
        {
            mFeedbackText = feedbackText;
            mCallback = callback;
            mUserName = initialUsername ?? string.Empty;
            mUserNameCanEdit = userNameCanEdit;
            mIsPasswordChangeMode = isChangePasswordMode;
        }
        
        public override void Activate()
        {
            // Each activation restarts from ShowFeedback; the stored user name and passwords are
            // not cleared here.
            mCurrentState = VmStates.ShowFeedback;
            ExecuteCurrentStateAction();

            base.Activate();
        }

        private void ExecuteCurrentStateAction()
        {
            switch(mCurrentState)
            {
                case VmStates.ShowFeedback:
                    ShowUserFeedback();
                    break;

                case VmStates.EnterUserName:
                    PromptForUserName();
                    break;

                case VmStates.EnterCurrentPassword:
                    // One password prompt serves three states and only its text differs;
                    // OnPasswordResponse uses mCurrentState to decide which field gets the answer.
                    mPasswordPromptText = mIsPasswordChangeMode
                        ? ToolControlSystem.LocalizedText.GUIStrings.EnterPreviousPasswordPrompt
                        : ToolControlSystem.LocalizedText.GUIStrings.PasswordEnter;
                    PromptForPassword();
                    break;

                case VmStates.EnterNewPassword:
                    mPasswordPromptText = ToolControlSystem.LocalizedText.GUIStrings.NewPassword;
                    PromptForPassword();
                    break;

                case VmStates.ConfirmNewPassword:
                    mPasswordPromptText = ToolControlSystem.LocalizedText.GUIStrings.ReEnterNewPassword;
                    PromptForPassword();
                    break;

                case VmStates.ShowNewPasswordMisMatchWarning:
                    ShowPasswordMismatchFeedback();
                    break;

                case VmStates.Finish:
                    Finish();
                    break;

                default:
                    // A state without a case here throws, so any new state needs an action.
                    throw new NotImplementedException(mCurrentState.ToString());
            }
        }

        private void AdvanceState()
        {
            switch (mCurrentState)
            {
                case VmStates.ShowFeedback:
                    if (mUserCancelled)
                    {
                        // Quit flow, abandoning login process
                        mUserName = null;
                        mOldPassword = null;
                        mNewPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else if (mIsPasswordChangeMode || !mUserNameCanEdit)
                    {
                        // If we are in password change mode or if we have a confirmed username
                        // by an external authorization method (i.e. Windows)
                        // current <whatever the username is > /> previous password -> new password -> confirm new
                        mCurrentState = VmStates.EnterCurrentPassword;
                    }
                    else
                    {
                        // Username, current password -> new password -> confirm new
                        mCurrentState = VmStates.EnterUserName;
                    }
                    break;

                case VmStates.EnterUserName:
                    // A null name from the keyboard ends the flow with every value null; blank
                    // names are rejected earlier by CannotBeBlankValidator.
                    if (mUserName != null)
                        mCurrentState = VmStates.EnterCurrentPassword;
                    else
                        mCurrentState = VmStates.Finish;
                    break;

                case VmStates.EnterCurrentPassword:
                    // Cancelling the current password clears the user name so the caller sees a
                    // cancel. Outside change mode a normal login ends here, e.g. with ("bob",
                    // "pw", null).
                    if (mOldPassword == null)
                    {
                        mUserName = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else
                    {
                        if (mIsPasswordChangeMode)
                        {
                            mCurrentState = VmStates.EnterNewPassword;
                        }
                        else
                        {
                            mCurrentState = VmStates.Finish;
                        }
                    }
                    break;

                case VmStates.EnterNewPassword:
                    if(mNewPassword == null)
                    {
                        // If we end up with no password, it's because the user clicked cancel in enter new password state
                        mUserName = null;
                        mOldPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else
                    {
                        mCurrentState = VmStates.ConfirmNewPassword;
                    }
                    break;

                // The comparison is ordinal and case-sensitive. On a mismatch both new entries are
                // cleared and a warning is shown, while the current password is kept.
                case VmStates.ConfirmNewPassword:
                    if(mConfirmedPassword == null)
                    {
                        // User clicked cancel
                        mUserName = null;
                        mOldPassword = null;
                        mNewPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else if(string.Equals(mNewPassword, mConfirmedPassword))
                    {
                        // Signal that we are done
                        mCurrentState = VmStates.Finish;
                    }
                    else
                    {
                        // New passwords didn't match
                        // Make them enter again
                        mNewPassword = null;
                        mConfirmedPassword = null;
                        mCurrentState = VmStates.ShowNewPasswordMisMatchWarning;
                    }
                    break;

                case VmStates.ShowNewPasswordMisMatchWarning:
                    // Once the mismatch warning is dismissed, the flow loops back so that both
                    // new-password fields are entered again.
                    mCurrentState = VmStates.EnterNewPassword;
                    break;

                default:
                    break;
            }

            // The new state's action runs at once, so each handler call either launches the next
            // overlay or finishes.
            ExecuteCurrentStateAction();
        }

        private void ShowUserFeedback()
        {
            if(string.IsNullOrEmpty(mFeedbackText))
            {
                // Don't bother with an overlay if there's no feedback text to display
                AdvanceState();
                return;
            }

            // In change mode the caller's feedback text is replaced by a fixed prompt and the OK
            // button reads Change password. Otherwise the feedback, such as a login failure, is
            // shown with Retry. Either way the dialog only appears when mFeedbackText is
            // non-empty.
            var feedback = mIsPasswordChangeMode
                ? ToolControlSystem.LocalizedText.GUIStrings.PasswordChangeRequiredToContinuePrompt
                : mFeedbackText;
            string okText = mIsPasswordChangeMode ?
                                ToolControlSystem.LocalizedText.GUIStrings.ChangePassword
                                : ToolControlSystem.LocalizedText.GUIStrings.Retry;
            string cancelText = ToolControlSystem.LocalizedText.GUIStrings.Cancel;

            new DialogOverlayVM(feedback, Info, OnUserFeedbackResponse, okText, cancelText).Launch();
        }
        private void OnUserFeedbackResponse(bool retry)
        {
            // Cancel (false) sets mUserCancelled, and AdvanceState turns that into an abandoned
            // flow.
            mUserCancelled = !retry;
            AdvanceState();
        }

        private void PromptForUserName()
        {
            // User name entry starts prefilled with the current name and is capped at 15
            // characters.
            new TouchScreenKeyboardOverlayVM(
                Info,
                TouchScreenKeyboardKeySets.FullKeyboard,
                ToolControlSystem.LocalizedText.GUIStrings.EnterAdminLoginUserName,
                mUserName,
                OnUserNameResponse,
                validator: CannotBeBlankValidator,
                maxLength: 15)
            .Launch();
        }
        private bool CannotBeBlankValidator(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
        private void OnUserNameResponse(string result)
        {
            mUserName = result;
            AdvanceState();
        }

        private void PromptForPassword()
        {
            // Password entry starts empty, hides what is typed and allows up to 256 characters. No
            // validator is passed, so an empty string is accepted.
            new TouchScreenKeyboardOverlayVM(
                Info,
                TouchScreenKeyboardKeySets.FullKeyboard,
                mPasswordPromptText,
                String.Empty,
                OnPasswordResponse,
                hideText: true,
                maxLength: 256)
            .Launch();
        }
        private void OnPasswordResponse(string result)
        {
            // The current state tells which field this answer belongs to; any other state stores
            // nothing and only advances.
            if(mCurrentState == VmStates.EnterCurrentPassword)
            {
                mOldPassword = result;
            }
            else if(mCurrentState == VmStates.EnterNewPassword)
            {
                mNewPassword = result;
            }
            else if(mCurrentState == VmStates.ConfirmNewPassword)
            {
                mConfirmedPassword = result;
            }

            AdvanceState();
        }

        private void ShowPasswordMismatchFeedback()
        {
            string feedback = ToolControlSystem.LocalizedText.GUIStrings.PasswordsDoNotMatch;

            new MessageOverlayVM(feedback, Info, OnShowPasswordMismatchFeedbackResponse).Launch();
        }
        private void OnShowPasswordMismatchFeedbackResponse()
        {
            AdvanceState();
        }

        private void Finish()
        {
            // OnFinished is called before the callback receives the collected values.
            OnFinished();
            mCallback?.Invoke((mUserName, mOldPassword, mNewPassword));
        }
    }
}
