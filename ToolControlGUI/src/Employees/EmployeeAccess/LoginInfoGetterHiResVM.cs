/*
 * Overlay view model that collects a username and the current password, and in change-password
 * mode a new password typed twice. It holds no password properties: the view passes its
 * PasswordBox controls to Finish, which checks them, reads them and clears them. Finish then hands
 * a (username, oldPassword, newPassword) tuple to the callback on a background task. Cancel
 * instead invokes the callback with three nulls. An accepted entry always has a non-empty
 * username, so a null username marks a cancel.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    class LoginInfoGetterHiResVM : AbstractOverlayVM
    {
        /// <summary>
        /// Invoked with (null, null, null) on cancel, or with the entered values on accept, where
        /// newPassword stays null unless IsChangingPassword is set.
        /// </summary>
        private readonly Action<(string username, string oldPassword, string newPassword)> mCallback;
        private string mFeedbackText;
        private string mUserName;

        public string PromptText { get; }

        public string FeedbackText
        {
            get => mFeedbackText;
            set
            {
                mFeedbackText = value;
                this.OnPropertyChanged(nameof(this.FeedbackText));
            }
        }

        public string UserName
        {
            get => mUserName;
            set
            {
                mUserName = value;
                this.OnPropertyChanged(nameof(this.UserName));
            }
        }

        public bool UserNameCanEdit { get; }
        public bool IsChangingPassword { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Null feedback text and a null username become empty strings, so the EndsWith and
        /// IsNullOrEmpty checks in Finish start from non-null values. promptTextOverride replaces
        /// the default login prompt.
        /// </summary>
        public LoginInfoGetterHiResVM(IDisplayManagerInfo info, Action<(string username, string oldPassword, string newPassword)> callback,
            string initialUsername = null, bool userNameCanEdit = true, string feedbackText = null, string promptTextOverride = null,
            bool isChangePasswordMode = false) : base(info, 0)
        {
            this.PromptText = promptTextOverride ?? GUIStrings.EnterLoginCredentials;
            this.FeedbackText = feedbackText ?? string.Empty;
            this.mCallback = callback;
            this.UserName = initialUsername ?? string.Empty;
            this.UserNameCanEdit = userNameCanEdit;
            this.IsChangingPassword = isChangePasswordMode;

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LoginInfoGetterHiResVM_1, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.CancelCommandExecute()
            };
        }

        private void CancelCommandExecute()
        {
            mCallback?.Invoke((null, null, null));
            FinishType = OverlayFinishTypes.Cancel;
            this.OnFinished();
        }

        public void Finish(List<PasswordBox> pwBoxes)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LoginInfoGetterHiResVMFinish, this.Info, () => 
            {
                // An empty username stops here with a prompt, and any typed passwords are cleared.
                if (string.IsNullOrEmpty(this.mUserName))
                {
                    this.FeedbackText = GUIStrings.EnterUserName;
                    ClearPwBoxes();
                    return;
                }

                string newPassword = null;
                if (IsChangingPassword)
                {
                    //we have 3 pwBoxes -> pwBoxes[1] contains the new password, [2] contains a 'retype, to ensure that no typos are done' value
                    newPassword = pwBoxes[1].Password; 
                    string newPasswordConfirm = pwBoxes[2].Password;
                    // The ordinal comparison needs an exact match, including case. On a mismatch
                    // the message is appended only if the feedback does not already end with it,
                    // so pressing finish twice still shows a single PasswordsDoNotMatch line.
                    if (!string.Equals(newPassword, newPasswordConfirm, StringComparison.Ordinal))
                    {
                        Log.Write(Log.Type.Verbose, "New passwords do not match, returning");
                        if (!FeedbackText.EndsWith(GUIStrings.PasswordsDoNotMatch))
                        {
                            this.FeedbackText += "\n" + GUIStrings.PasswordsDoNotMatch;
                        }

                        ClearPwBoxes();
                        return;
                    }
                }

                // pwBoxes[0] is read in both modes, so the view must pass at least one box, and
                // three in change-password mode.
                var oldPassword = pwBoxes[0].Password;

                //clear all pw boxes before handing the credentials to the background task, so the user gets visual feedback
                ClearPwBoxes();
                FinishType = OverlayFinishTypes.Accept;

                // Inside the background task, OnFinished is raised before the callback receives
                // the credentials.
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LoginInfoGetterHiResVMFinish_2, this.Info, () =>
                {
                    this.OnFinished();
                    this.mCallback?.Invoke((this.UserName, oldPassword, newPassword));
                });
            }, null);

            // This local helper is called on each of the three return paths shown, so no typed
            // password stays in a box after a rejected or accepted attempt.
            void ClearPwBoxes()
            {
                foreach (var pw in pwBoxes)
                {
                    pw.Clear();
                }
            }
        }
    }
}
