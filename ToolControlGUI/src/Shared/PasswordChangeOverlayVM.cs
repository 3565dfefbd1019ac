using System;
using System.Security;
using System.Windows.Input;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Asks for a password (typed twice when confirmPassword is set) and, when askUserName is set,
    /// a user name, and hands them to the callback. A user name that was not asked comes back
    /// null; a cancel hands back (null, null). A blank password is refused unless allowBlankPassword.
    /// </summary>
    public class PasswordChangeOverlayVM : AbstractOverlayVM
    {
        private readonly Action<SecureString, string> mCallback;
        private readonly bool mAllowBlankPassword;
        private SecureString mResultPassword;
        private string mResultUserName;
        private string mUserName = string.Empty;
        private string mFeedbackText = string.Empty;

        public PasswordChangeOverlayVM(IDisplayManagerInfo info, string promptText, bool askUserName, Action<SecureString, string> callback, bool confirmPassword, bool allowBlankPassword = false)
            : base(info)
        {
            PromptText = promptText;
            AskUserName = askUserName;
            ConfirmPassword = confirmPassword;
            mCallback = callback;
            mAllowBlankPassword = allowBlankPassword;
            CancelCommand = new SimpleCommand { ExecuteDelegate = x => CancelCommandExecute() };
        }

        public string PromptText { get; }

        public bool AskUserName { get; }

        public bool ConfirmPassword { get; }

        public string UserName
        {
            get => mUserName;
            set
            {
                mUserName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string FeedbackText
        {
            get => mFeedbackText;
            private set
            {
                mFeedbackText = value;
                OnPropertyChanged(nameof(FeedbackText));
            }
        }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The view calls this with what its password boxes hold; the confirmation is only read
        /// when ConfirmPassword is set. Refused input leaves the overlay open with the reason shown.
        /// </summary>
        public void Finish(SecureString password, SecureString confirmation)
        {
            if (AskUserName && string.IsNullOrWhiteSpace(UserName))
            {
                FeedbackText = GUIStrings.EnterUserName;
                return;
            }
            if (!mAllowBlankPassword && password.Length == 0)
            {
                FeedbackText = GUIStrings.PasswordBlank;
                return;
            }
            if (ConfirmPassword && !string.Equals(SecureStringConverter.SecureStringToString(password), SecureStringConverter.SecureStringToString(confirmation), StringComparison.Ordinal))
            {
                FeedbackText = GUIStrings.PasswordsDoNotMatch;
                return;
            }

            Log.Write("User input: password entered");
            mResultPassword = password.Copy();
            mResultUserName = AskUserName ? UserName.Trim() : null;
            OnFinished();
        }

        private void CancelCommandExecute()
        {
            Log.Write("User input: cancel");
            FinishType = OverlayFinishTypes.Canceled;
            OnFinished();
        }

        protected override void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            mCallback?.Invoke(mResultPassword, mResultUserName);
        }
    }
}
