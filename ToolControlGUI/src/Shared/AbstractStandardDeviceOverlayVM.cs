/*
 * Builds the seven standard overlay buttons as commands whose enablement and actions route to
 * protected virtual hooks, so subclasses change behaviour by overriding hooks rather than
 * replacing commands. QR and help enablement are fixed at construction, while the other buttons
 * ask their CanExecute hook on each query. Cancel and the inactivity timeout both end in
 * OnFinished through CancelCommandExecute, which sets FinishType to Canceled; finish calls
 * OnFinished without touching FinishType. Activation can publish a sound request carrying the
 * instructions text before base activation runs.
 */
using System;
using System.Windows.Input;

using Common;

using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Base class for the standard button set. Subclasses enable a button by overriding its
    /// CanExecute; most are disabled by default.
    /// </summary>
    public abstract class AbstractStandardDeviceOverlayVM : AbstractOverlayVM, IStandardDeviceOverlay
    {
        /// <summary>
        /// Undefined means there is no help page: HelpCommand's CanExecute compares against it, so
        /// keeping the default disables the help button.
        /// </summary>
        private readonly HelpMenuKey mHelpMenuKey;
        /// <summary>
        /// Read only in Activate, so instructions are spoken at most once per activation.
        /// </summary>
        private readonly bool mSpeakUserInstructions;
        private string mUserInstructions;

        protected AbstractStandardDeviceOverlayVM(
            string userInstructions,
            IDisplayManagerInfo info,
            HelpMenuKey helpMenuKey = HelpMenuKey.Undefined,
            bool supportsQr = false,
            int inactivityTimeoutSecs = 0,
            bool speakUserInstructions = false,
            Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(info, inactivityTimeoutSecs, onFinishedCallback)
        {
            this.UserInstructions = userInstructions;
            mHelpMenuKey = helpMenuKey;
            mSpeakUserInstructions = speakUserInstructions;

            // Finish, QR and help skip the generic log line because their Execute methods write a
            // line naming the overlay type.
            this.FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FinishClick, writeToLog: false)
            {
                CanExecuteDelegate = x => this.FinishCommandCanExecute(),
                ExecuteDelegate = x => this.FinishCommandExecute(),
            };
            // supportsQr is captured by the lambda, so QR enablement cannot change after
            // construction; subclasses can only override what QR does.
            this.QrCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.QrClick, writeToLog: false)
            {
                CanExecuteDelegate = x => supportsQr,
                ExecuteDelegate = x => this.QrCommandExecute(),
            };
            // Help enablement is likewise fixed, because mHelpMenuKey is readonly.
            this.HelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HelpClick, writeToLog: false)
            {
                CanExecuteDelegate = x => mHelpMenuKey != HelpMenuKey.Undefined,
                ExecuteDelegate = x => this.HelpCommandExecute(),
            };
            // Cancel is the only hook-based button enabled by default, since
            // CancelCommandCanExecute returns true; diagnostics, settings and advance return false
            // until overridden.
            this.CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelClick)
            {
                CanExecuteDelegate = x => this.CancelCommandCanExecute(),
                ExecuteDelegate = x => this.CancelCommandExecute(),
            };
            this.DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsClick)
            {
                CanExecuteDelegate = x => this.DiagnosticsCommandCanExecute(),
                ExecuteDelegate = x => this.DiagnosticsCommandExecute(),
            };
            this.SettingsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SettingsClick)
            {
                CanExecuteDelegate = x => this.SettingsCommandCanExecute(),
                ExecuteDelegate = x => this.SettingsCommandExecute(),
            };
            this.AdvanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdvanceClick)
            {
                CanExecuteDelegate = x => this.AdvanceCommandCanExecute(),
                ExecuteDelegate = x => this.AdvanceCommandExecute(),
            };
        }

        public override void Activate()
        {
            // The instructions are spoken before base activation and only when requested.
            if (mSpeakUserInstructions)
            {
                // The request has no sound file, carries the current instructions text and plays
                // once. Text set after activation is not re-published.
                this.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, this.UserInstructions, SoundInfo.PlayOptions.Once));
            }
            base.Activate();
        }

        public virtual string UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                // Raises change notification so derived overlays can replace the instructions at
                // runtime.
                mUserInstructions = value;
                OnPropertyChanged(nameof(this.UserInstructions));
            }
        }

        public ICommand FinishCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AdvanceCommand { get; }

        protected virtual void QrCommandExecute()
        {
            Log.Write($"User input {this.GetType().Name}");
            // The QR payload is the id and timestamp line, a newline, then GetQrString; with the
            // default empty string it is the id line plus a trailing newline.
            new QROverlayVM(ToolControlSystem.LocalizedText.GUIStrings.QrScreenInstructions, this.Info.IdAndTimeStamp() + "\n" + this.GetQrString(), this.Info).Launch();
        }

        /// <summary>
        /// Override to add overlay-specific data below the id line of the QR payload.
        /// </summary>
        protected virtual string GetQrString() => String.Empty;

        protected virtual void HelpCommandExecute()
        {
            Log.Write($"User input {this.GetType().Name}");
            new HelpOverlayVM(this.Info, mHelpMenuKey).Launch();
        }

        protected virtual bool CancelCommandCanExecute() => true;

        protected virtual void CancelCommandExecute()
        {
            Log.Write($"User input {this.GetType().Name}");
            // FinishType is set before OnFinished so the outcome is already recorded when finish
            // handling runs; this also replaces InactivityTimeOut when the timeout path calls
            // here.
            this.FinishType = OverlayFinishTypes.Canceled;
            OnFinished();
        }

        protected virtual void FinishCommandExecute()
        {
            Log.Write($"User input {this.GetType().Name}");
            // FinishType is left at whatever value it already had.
            OnFinished();
        }

        /// <summary>
        /// Finish stays disabled unless a subclass opts in.
        /// </summary>
        protected virtual bool FinishCommandCanExecute() => false;

        protected virtual bool DiagnosticsCommandCanExecute() => false;
        protected virtual void DiagnosticsCommandExecute() { }

        protected virtual bool SettingsCommandCanExecute() => false;

        protected virtual void AdvanceCommandExecute() { }
        protected virtual bool AdvanceCommandCanExecute() => false;

        protected virtual void SettingsCommandExecute() { }

        /// <summary>
        /// A timeout goes through the cancel path, so subclass cancel logic runs. Its FinishType is
        /// set first and then overwritten to Canceled inside the base CancelCommandExecute.
        /// </summary>
        protected override void OnInactivityTimerExpired()
        {
            Log.Write("Inactivity timeout");
            this.FinishType = OverlayFinishTypes.InactivityTimeOut;
            // This is a virtual call, so an override runs instead. If that override returns
            // without calling the base, the overlay stays open with FinishType InactivityTimeOut.
            this.CancelCommandExecute();
        }
    }
}
