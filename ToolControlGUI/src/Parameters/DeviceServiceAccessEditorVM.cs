/*
 * Edits the device service lockout settings: whether lockout is on, the allowed attempts, the
 * lockout duration in minutes, and a new access code. Attempts and duration are held as the text
 * the user typed so ValidateProperty can report non-numeric input, and GetUpdate refuses to build
 * an update while validation errors are recorded. The access code is entered through a password
 * overlay, must parse as an unsigned integer, and is kept only as the hash from
 * DeviceServiceAccessHelper. Updates without DeviceServiceParams are ignored.
 */
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceServiceAccessEditorVM : AbstractServiceParametersEditorVM
    {
        private bool mServiceLockoutEnabled;
        /// <summary>
        /// Kept as a string rather than an int so that an invalid entry stays visible while
        /// validation reports it.
        /// </summary>
        private string mAllowedAttempts;
        /// <summary>
        /// Null means no new access code; GetUpdate sends it as Access in both cases, and
        /// RefreshDisplay resets it.
        /// </summary>
        private string mAccessHashed;
        private string mLockoutDurationMinutes;
        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get { return ToolControlSystem.Enums.Permissions.GUI_EditDeviceInfo; }
        }

        public DeviceServiceAccessEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            ChangePasswordCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GUI_DeviceServiceAccessEditorUnexpectedExceptionWhileChangingPassword, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangePasswordCanExecute(),
                ExecuteDelegate = x => ChangePasswordExecute()
            };
            RefreshDisplay();
        }

        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            // Only updates that carry lockout parameters are passed on, since
            // RefreshDisplay(serviceParams) reads DeviceServiceParams without a null check.
            if (update.DeviceServiceParams != null)
            {
                base.OnSettingsUpdate(update);
            }
        }

        protected override bool DiscardUserEditsOnUpdate
        {
            get { return true; }
        }

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            DeviceServiceLockoutParameters lockoutParms = serviceParams.DeviceServiceParams;
            mServiceLockoutEnabled = lockoutParms.Enabled;
            mAllowedAttempts = lockoutParms.AllowedAttempts.ToString();
            mLockoutDurationMinutes = lockoutParms.LockoutDuration.ToString();
            // Reloading drops any pending access code and clears errors, so the fresh values start
            // without stale messages.
            mAccessHashed = null;
            ClearValidationErrors();
        }

        public bool ServiceLockoutEnabled
        {
            get { return mServiceLockoutEnabled; }
            set { mServiceLockoutEnabled = value; IsChanged = true; OnPropertyChanged("ServiceLockoutEnabled"); }
        }
        public string AllowedAttempts
        {
            get { return mAllowedAttempts; }
            // The property name must equal the case label in ValidateProperty, which uses it to
            // pick the check for this field.
            set { mAllowedAttempts = value; IsChanged = true; OnPropertyChanged(/*do not EVER change*/"AllowedAttempts"); }
        }

        public string LockoutDurationMinutes
        {
            get { return mLockoutDurationMinutes; }
            set { mLockoutDurationMinutes = value; IsChanged = true; OnPropertyChanged(/*do not EVER change*/"LockoutDurationMinutes"); }
        }

        public ICommand ChangePasswordCommand { get; }

        private bool ChangePasswordCanExecute()
        {
            return CanEditInfo;
        }
        private void ChangePasswordExecute()
        {
            // The overlay reports back through OnPasswordChanged; the user name it passes is not
            // used there.
            new PasswordChangeOverlayVM(Info, ToolControlSystem.LocalizedText.GUIStrings.NewPassword, false, OnPasswordChanged, true).Launch();
        }
        private void OnPasswordChanged(System.Security.SecureString result, string userName)
        {
            if(result != null)
            {
                string unencryptedPassword = SecureStringConverter.SecureStringToString(result);
                uint tempUintForValidation;

                // Example: "4821" parses and is hashed, while "12a4", "-5" or an empty entry
                // fails, clears mAccessHashed and shows the positive-number message without
                // marking the editor changed.
                if (uint.TryParse(unencryptedPassword, out tempUintForValidation))
                {
                    mAccessHashed = DeviceServiceAccessHelper.GetSaltAndHash(unencryptedPassword);
                    IsChanged = true;
                }
                else
                {
                    mAccessHashed = null;
                    new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.DeviceServiceAccess + ": " +
                        ToolControlSystem.LocalizedText.GUIStrings.ValueMustBePositiveNumber, Info).Launch();
                }
            }
            else
            {
                // A null result means no code was given; the stored hash and IsChanged stay as
                // they were.
                Common.Log.Write("Null password");
            }
        }

        protected override WcfServiceParameters GetUpdate()
        {
            // The exception carries the recorded errors so they can be shown instead of an update
            // being sent.
            if (HasValidationErrors())
            {
                throw new ToolControlValidationException(ToolControlSystem.Enums.ConditionLocations.GUI_DeviceServiceAccessEditorExceptionWhileMakingUpdate, GetValidationErrors());
            }
            return new WcfServiceParameters()
            {
                DeviceServiceParams = new DeviceServiceLockoutParameters()
                {
                    Access = mAccessHashed,
                    Enabled = ServiceLockoutEnabled,
                    AllowedAttempts = Int32.Parse(AllowedAttempts),
                    LockoutDuration = Int32.Parse(LockoutDurationMinutes),
                }
            };
        }
        /// <summary>
        /// Maps a property name to an error, or null when valid; any name other than the two cases
        /// gets no check. Text that is not an int gets an Invalid error carrying the raw text, and
        /// numbers go to DeviceServiceLockoutParametersValidator, which sets the error through its
        /// out parameter.
        /// </summary>
        protected override ValidationError ValidateProperty(string propertyName)
        {
            ValidationError error = null;
            switch(propertyName)
            {
                case "AllowedAttempts":
                    int attempts;
                    if (int.TryParse(AllowedAttempts, out attempts))
                    {
                        ToolControlDatabase.Validators.DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutAttempts(attempts, out error);
                    }
                    else
                    {
                        // Field is not a number
                        error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DeviceServiceAccessAllowedAttempts,
                                                          AllowedAttempts);
                    }
                    break;
                case "LockoutDurationMinutes":
                    int duration;
                    if (int.TryParse(LockoutDurationMinutes, out duration))
                    {
                        ToolControlDatabase.Validators.DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutDuration(duration, out error);
                    }
                    else
                    {
                        // Field is not a number
                        error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DeviceServiceAccessLockoutDuration,
                                                          LockoutDurationMinutes);
                    }
                    break;
            }
            return error;
        }
    }
}
