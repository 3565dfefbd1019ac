/*
 * Runs a lock-board diagnostics overlay that lets the user adjust the lock and unlock delays, save
 * them, send lock or unlock requests and hear the lock state. No button sends anything directly:
 * commands set pending flags or store mPendingSetStateCommand. DetermineNextCommand is called from
 * the constructor and from each hardware response, and it either closes the window or issues one
 * next command. Its priority runs error close, saved delays, the queued lock or unlock (preceded
 * by any unsent delays), pending close, and otherwise a lock state query, so an idle board is
 * polled continuously. While audio feedback is on, a timer plays a locked or unlocked sound every
 * two seconds.
 */
using System.Timers;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;
using ToolControlGUI;
using Microsoft.Practices.Composite.Presentation.Events;

namespace ToolControlDevice.Hardware.Toolbox.LockDiagnostics
{
    public class LockDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        // member variables

        const int DELAY_TIME_CHANGE_INCREMENT = 500;
        const int AUDIO_INTERVAL_MILLISECONDS = 2000;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread. The timer is created only
        /// after the interface check passes, so it stays null if the constructor aborts.
        /// </summary>
        Timer mAudioRefreshTimer;
        int mLockDelayTime;
        int mUnlockDelayTime;
        bool mLockStateIsLocked;
        /// <summary>
        /// Decides whether the set-mode response is reported against Unlock or Lock.
        /// </summary>
        bool mLastCommandWasUnlock = false;
        /// <summary>
        /// True while delay edits are not yet saved to the database; it enables Save and Clear and
        /// brings up the unsaved-changes dialog on cancel.
        /// </summary>
        bool mIsChanged = false;
        /// <summary>
        /// Set by any delay edit or clear, and cleared only by a successful SetLockDelay response.
        /// </summary>
        bool mUnsentChanges = false;
        /// <summary>
        /// Disables both send buttons from the time a lock or unlock is queued until its response
        /// arrives.
        /// </summary>
        bool mLockStateCommandInProcess = false;
        string mStatus;
        bool mIsStatusError = false;
        ConditionInfo mStatusInfo;
        bool mAudioFeedbackIsEnabled = false;
        IHardwareCommandExecuter mLockInterface;
        ToolboxHardware mBoxHardware;
        /// <summary>
        /// Holds the queued lock or unlock request until DetermineNextCommand sends it and clears
        /// it.
        /// </summary>
        IHardwareCommandProvider mPendingSetStateCommand = null;
        /// <summary>
        /// Set by Save so that the saved delays go out on the next pass, ahead of any queued lock
        /// or unlock.
        /// </summary>
        bool mIsPendingSendDelayCommand = false;
        /// <summary>
        /// Holds a close request until DetermineNextCommand runs after the current hardware
        /// response.
        /// </summary>
        bool mIsPendingClose = false;

        /// <summary>
        /// Read by UpdateStatus and CreateFailure for logging and for the board's response code.
        /// </summary>
        IHardwareCommandProvider mLastCommandSent = null;

        public ICommand LockDelayIncreaseCommand { get; }
        public ICommand LockDelayDecreaseCommand { get; }
        public ICommand UnlockDelayIncreaseCommand { get; }
        public ICommand UnlockDelayDecreaseCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }

        public ICommand SendUnlockRequestCommand { get; }
        public ICommand SendLockRequestCommand { get; }

        public ICommand ToggleAudioFeedbackCommand { get; }

        /// <summary>
        /// Invoked with null once the overlay finishes.
        /// </summary>
        Action<object> mCallback;

        public int LockDelayTime { get => mLockDelayTime; set { mLockDelayTime = value; OnPropertyChanged(nameof(LockDelayTime)); } }

        public int UnlockDelayTime { get => mUnlockDelayTime; set { mUnlockDelayTime = value; OnPropertyChanged(nameof(UnlockDelayTime)); } }

        public override bool IsChanged { get => mIsChanged; set { if (mIsChanged != value) { mIsChanged = value; OnPropertyChanged(nameof(IsChanged)); } } }

        public bool UnsentChanges { get => mUnsentChanges; set { mUnsentChanges = value; OnPropertyChanged(nameof(UnsentChanges)); } }

        public bool LockStateCommandInProcess
        {
            get => mLockStateCommandInProcess;

            set
            {
                mLockStateCommandInProcess = value;
                OnPropertyChanged(nameof(LockStateCommandInProcess));
                // Runs on the application dispatcher so WPF re-queries CanExecute and the send
                // buttons enable or disable without waiting for other input.
                System.Windows.Application.Current.Dispatcher.Invoke(() => { CommandManager.InvalidateRequerySuggested(); });
            }
        }

        public bool LockStateIsLocked { get => mLockStateIsLocked; set { mLockStateIsLocked = value; OnPropertyChanged(nameof(LockStateIsLocked)); } }

        public string Status { get => mStatus; set { mStatus = value; OnPropertyChanged(nameof(Status)); } }
        public ConditionInfo StatusInfo { get => mStatusInfo; set { mStatusInfo = value; OnPropertyChanged(nameof(StatusInfo)); OnPropertyChanged(nameof(StatusDevInfo)); } }
        /// <summary>
        /// Null until a status has been set.
        /// </summary>
        public string StatusDevInfo => mStatusInfo?.DevInfo();
        public bool IsStatusError { get => mIsStatusError; set { mIsStatusError = value; OnPropertyChanged(nameof(IsStatusError)); } }

        public bool AudioFeedbackIsEnabled
        {
            get
            {
                return mAudioFeedbackIsEnabled;
            }

            set
            {
                mAudioFeedbackIsEnabled = value;
                OnPropertyChanged(nameof(AudioFeedbackIsEnabled));
                // The timer must already exist when this setter runs; the toggle command is
                // created after it in the constructor.
                if (value)
                {
                    mAudioRefreshTimer.Start();
                }
                else
                {
                    mAudioRefreshTimer.Stop();
                }
            }
        }

        // Command Callbacks
        bool LockDelayIncreaseCommandCanExecute()
        {
            // Enabled only when the new value stays within DelayIsValid and the lock interface
            // exists.
            return DelayIsValid(LockDelayTime + DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }



        void LockDelayIncreaseCommandExecute()
        {
            Common.Log.Write("User input");
            // Edits change only the shown value and the flags; nothing reaches the board until
            // Save, a queued request or a close sends the delays.
            LockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        bool UnlockDelayIncreaseCommandCanExecute()
        {
            return DelayIsValid(UnlockDelayTime + DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        bool DelayIsValid(int delay)
        {
            // The accepted range is 100 to 32767, the largest 16-bit signed value. From 32500 an
            // increase to 33000 is refused, and from 500 a decrease to 0 is refused.
            return delay <= 32767 && delay >= 100;
        }

        void UnlockDelayIncreaseCommandExecute()
        {
            Common.Log.Write("User input");
            UnlockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        bool LockDelayDecreaseCommandCanExecute()
        {
            return DelayIsValid(LockDelayTime - DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        void LockDelayDecreaseCommandExecute()
        {
            Common.Log.Write("User input");
            LockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        bool UnlockDelayDecreaseCommandCanExecute()
        {
            return DelayIsValid(UnlockDelayTime - DELAY_TIME_CHANGE_INCREMENT) && mLockInterface != null;
        }

        void UnlockDelayDecreaseCommandExecute()
        {
            Common.Log.Write("User input");
            UnlockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        bool SaveCommandCanExecute()
        {
            return IsChanged && mLockInterface != null;
        }

        void SaveCommandExecute()
        {
            Common.Log.Write("User input");
            try
            {
                // If the database write throws, IsChanged stays true and nothing is queued for the
                // board.
                SaveDelayTimes();
                mIsPendingSendDelayCommand = true; // allows user to send other commands without unsent delay changes
                IsChanged = false;
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                StatusInfo = new ConditionInfo(ConditionCodes.DatabaseFailure, ConditionLocations.SaveLockDelay);
                IsStatusError = true;
            }
        }

        bool ClearCommandCanExecute()
        {
            return IsChanged && mLockInterface != null;
        }

        void ClearCommandExecute()
        {
            Common.Log.Write("User input");
            // Restores the last saved values from DeviceParameters and marks them unsent, because
            // a queued request may already have pushed the unsaved values to the board.
            ReloadDelayTimes();
            UnsentChanges = true;
            IsChanged = false;
        }

        bool SendUnlockRequestCommandCanExecute()
        {
            return !LockStateCommandInProcess && mLockInterface != null;
        }

        void SendUnlockRequestCommandExecute()
        {
            Common.Log.Write("User input");
            QueueSystemModeToHardware(true);
        }

        bool SendLockRequestCommandCanExecute()
        {
            return !LockStateCommandInProcess && mLockInterface != null;
        }

        void SendLockRequestCommandExecute()
        {
            Common.Log.Write("User input");
            QueueSystemModeToHardware(false);

        }

        void QueueSystemModeToHardware(bool unlock)
        {
            // Remembered so the response is reported against the right location.
            mLastCommandWasUnlock = unlock;
            LockStateCommandInProcess = true;
            // Only queued here; it goes out when the current command's response reaches
            // DetermineNextCommand.
            mPendingSetStateCommand = new SetSystemModeCommand(unlock ? SystemModes.ToolBoxUnlockRequest : SystemModes.ToolBoxLockRequest, OnSetSystemModeCommandResponse);
        }

        protected override void CancelCommandExecute()
        {
            Common.Log.Write("User input");
            // With unsaved edits the user is asked first; otherwise the close is queued and takes
            // effect after the command in flight returns.
            if (IsChanged)
            {
                mBoxHardware.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(

                    new DialogUnsavedChangesVM(mBoxHardware.Info, OnCancelResponse)
                );
            }
            else
            {
                mIsPendingClose = true;
            }
        }

        void OnCancelResponse(bool? toSave)
        {
            // Null keeps the overlay open, true saves and then closes, false discards and then
            // closes. In both closing cases the delays are sent before CloseWindow runs.
            if (toSave == null)
            {
                Common.Log.Write("User canceled close");
            }
            else if (toSave == true)
            {
                SaveCommandExecute();
                mIsPendingClose = true;
            }
            else
            {
                ClearCommandExecute();
                mIsPendingClose = true;
            }
        }

        bool ToggleAudioFeedbackCommandCanExecute()
        {
            return true;
        }

        void ToggleAudioFeedbackCommandExecute()
        {
            AudioFeedbackIsEnabled = !AudioFeedbackIsEnabled;
            Common.Log.Write($"User input: {nameof(AudioFeedbackIsEnabled)} set to {AudioFeedbackIsEnabled}");
        }

        void ReloadDelayTimes()
        {
            // DeviceParameters is the in-memory copy of the saved delays, and SaveDelayTimes
            // updates it after the database write.
            LockDelayTime = mBoxHardware.DeviceParameters.LockDelayCount;
            UnlockDelayTime = mBoxHardware.DeviceParameters.UnlockDelayCount;
        }

        void SaveDelayTimes()
        {
            Common.Log.Write("Saving delay times to database");
            // Both parameters are written on one connection, and the in-memory copy is updated
            // only after both writes return, so an exception leaves it unchanged.
            using (var connection = DalFactory.GetDbConnection(mBoxHardware.Info.DbConnectionString))
            {
                connection.Open();
                DeviceParametersDb paramWriter = new DeviceParametersDb(connection);

                Common.Log.Write($"Saving {nameof(LockDelayTime)} of {LockDelayTime} to database");
                paramWriter.UpdateSingleParameter(ParameterNamesDevice.LockDelayCount, valueLong: LockDelayTime);
                Common.Log.Write($"Saving {nameof(UnlockDelayTime)} of {UnlockDelayTime} to database");
                paramWriter.UpdateSingleParameter(ParameterNamesDevice.UnlockDelayCount, valueLong: UnlockDelayTime);

            }
            mBoxHardware.DeviceParameters.LockDelayCount = LockDelayTime;
            mBoxHardware.DeviceParameters.UnlockDelayCount = UnlockDelayTime;
            Common.Log.Write("Save succeeded");
        }

        public LockDiagnosticsVM(IDeviceInfo info, ToolboxHardware boxHardware, Action<object> callback) :
            base(GUIStrings.Diagnostics + ": " + GUIStrings.LockBoard, info, HelpMenuKey.DeviceLockDiagnostics)
        {

            Common.Log.Write("Launching lock diagnostics");

            mCallback = callback;
            // The device switches to Diagnostics mode before the interface check; OnFinished
            // switches it back to Normal.
            Info.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);

            // When the interface is missing, the user is told and the VM is not published, so the
            // commands and the timer stay null.
            if (boxHardware?.HardwareLayer?.SetSystemModeInterface == null)
            {
                Common.Log.Write(Common.Log.Type.ERROR, "SetSystemModeInterface is null, alerting user and aborting vm");
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Lock diagnostics hardware is not properly initialized", Info));
                return;
            }

            mBoxHardware = boxHardware;
            mLockInterface = boxHardware.HardwareLayer.SetSystemModeInterface;

            // Starts from the saved delays, so IsChanged and UnsentChanges begin false.
            ReloadDelayTimes();

            // COMMAND INIT
            SaveCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => SaveCommandCanExecute(),
                ExecuteDelegate = x => SaveCommandExecute()
            };

            ClearCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => ClearCommandCanExecute(),
                ExecuteDelegate = x => ClearCommandExecute()
            };

            UnlockDelayIncreaseCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => UnlockDelayIncreaseCommandCanExecute(),
                ExecuteDelegate = x => UnlockDelayIncreaseCommandExecute()
            };

            LockDelayIncreaseCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => LockDelayIncreaseCommandCanExecute(),
                ExecuteDelegate = x => LockDelayIncreaseCommandExecute()
            };

            UnlockDelayDecreaseCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => UnlockDelayDecreaseCommandCanExecute(),
                ExecuteDelegate = x => UnlockDelayDecreaseCommandExecute()
            };

            LockDelayDecreaseCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => LockDelayDecreaseCommandCanExecute(),
                ExecuteDelegate = x => LockDelayDecreaseCommandExecute()
            };

            SendUnlockRequestCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => SendUnlockRequestCommandCanExecute(),
                ExecuteDelegate = x => SendUnlockRequestCommandExecute()
            };

            SendLockRequestCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => SendLockRequestCommandCanExecute(),
                ExecuteDelegate = x => SendLockRequestCommandExecute()
            };

            ToggleAudioFeedbackCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => ToggleAudioFeedbackCommandCanExecute(),
                ExecuteDelegate = x => ToggleAudioFeedbackCommandExecute()
            };


            mAudioRefreshTimer = new Timer(AUDIO_INTERVAL_MILLISECONDS);
            // AutoReset keeps the timer firing every 2000 ms, not just once.
            mAudioRefreshTimer.AutoReset = true;
            mAudioRefreshTimer.Elapsed += OnAudioRefreshTimerElapsed;

            mBoxHardware.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);

            // With no flags set, this sends the first lock state query and starts the polling
            // loop.
            DetermineNextCommand();
        }

        private void OnAudioRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Checked again because an Elapsed event can still arrive after Stop.
            if (AudioFeedbackIsEnabled)
            {
                // Plays the last state that was read successfully, so a failed query repeats the
                // previous sound.
                if (LockStateIsLocked)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LockStatusLocked, "Locked"));
                }
                else
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.LockStatusUnlocked, "Unlocked"));
                }
            }
        }

        void DetermineNextCommand()
        {
            // Pauses the calling thread for 250 ms between each response and the next command, so
            // an idle board is queried at most about four times a second.
            System.Threading.Thread.Sleep(250);

            // An error with a close pending closes once any saved delay times have been sent,
            // without retrying unsent delay times that failed.
            if (IsStatusError && mIsPendingClose && !mIsPendingSendDelayCommand)
            {
                if (UnsentChanges)
                {
                    Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*You have unsaved changes that were not sent due to an error.", Info));
                }
                Common.Log.Write(Common.Log.Type.NORMAL, "Closing window with status error");
                CloseWindow();
            }
            else if (mIsPendingSendDelayCommand)
            {
                // The flag is cleared before sending, so this branch does not resend the delays if
                // that send fails.
                mIsPendingSendDelayCommand = false;
                SendDelayTimesToHardware();
            }
            else if (mPendingSetStateCommand != null)
            {
                // Unsent edits go out first, and the queued request stays pending until a
                // successful SetLockDelay response clears UnsentChanges.
                if (UnsentChanges)
                {
                    SendDelayTimesToHardware();
                }
                else
                {
                    var cmd = mPendingSetStateCommand;
                    mPendingSetStateCommand = null;
                    SendCommandToHardware(cmd);
                }
            }
            else if (mIsPendingClose)
            {
                // A close waits for unsent delays in the same way.
                if (UnsentChanges)
                {
                    SendDelayTimesToHardware();
                }
                else
                {
                    Common.Log.Write("Closing window");
                    CloseWindow();
                }
            }
            else
            {
                // In the idle case the board is polled so LockStateIsLocked and any errors stay
                // current.
                SendLockQueryRequest();
            }

        }

        void CloseWindow()
        {
            // The sound timer is stopped and released before OnFinished runs.
            Dispose();
            OnFinished();
        }

        void Dispose()
        {
            if (mAudioRefreshTimer != null)
            {
                mAudioRefreshTimer.Stop();
                mAudioRefreshTimer.Elapsed -= OnAudioRefreshTimerElapsed;
                mAudioRefreshTimer.Dispose();
                mAudioRefreshTimer = null;
            }
        }

        void SendCommandToHardware(IHardwareCommandProvider command)
        {
            // Without an interface nothing is sent and mLastCommandSent is left unchanged.
            if (mLockInterface != null)
            {
                mLastCommandSent = command;
                mLockInterface.SendCommandToDevice(command);
            }
        }

        void SendDelayTimesToHardware()
        {
            Common.Log.Write($"Sending {nameof(UnlockDelayTime)} {UnlockDelayTime} and {nameof(LockDelayTime)} {LockDelayTime} to hardware");
            SendCommandToHardware(new SetLockDelayCommand(UnlockDelayTime, LockDelayTime, OnSetLockDelayCommandResponse));
        }

        void SendLockQueryRequest()
        {
            SendCommandToHardware(new GetLockStateCommand(OnLockStateCommandResponse));
        }

        void OnLockStateCommandResponse(CommandResults result, bool lockStateIsLocked, Action<CommandResults> callback)
        {
            // The command's own callback receives the result before this VM updates its state.
            callback?.Invoke(result);

            if (result == CommandResults.Success)
            {
                LockStateIsLocked = lockStateIsLocked;
            }

            // Because updateOnSuccess is false, a successful poll keeps the last lock, unlock or
            // delay status on screen, while a failed poll replaces it with an error.
            UpdateStatus(result, ConditionLocations.LockDiagnosticsCheck, false);
            DetermineNextCommand();
        }

        void UpdateStatus(CommandResults result, ConditionLocations operationAttempted, bool updateOnSuccess = true)
        {
            if (updateOnSuccess || result != CommandResults.Success)
            {
                Common.Log.Write($"Command {mLastCommandSent.GetHardwareCommand()} result {result.ToString()} ({mLastCommandSent.Response.ToString()})");
            }

            // Result values not listed here leave the status unchanged.
            switch (result)
            {
                case CommandResults.Success:
                    if (updateOnSuccess)
                    {
                        IsStatusError = false;
                        StatusInfo = new ConditionInfo(ConditionCodes.Success, operationAttempted);
                    }
                    break;
                case CommandResults.Timeout:
                    IsStatusError = true;
                    StatusInfo = new ConditionInfo(ConditionCodes.HardwareCommandTimeout, operationAttempted);
                    break;
                case CommandResults.Error:
                case CommandResults.FatalError:
                    IsStatusError = true;
                    StatusInfo = CreateFailure(result, operationAttempted);
                    break;
            }
        }

        ConditionInfo CreateFailure(CommandResults result, ConditionLocations operationAttempted)
        {
            ConditionCodes commandResult;
            // Maps the board's door-state and system-mode-state errors to specific codes; any
            // other response becomes a generic command failure.
            switch (mLastCommandSent.Response)
            {
                case HardwareResponseCodes.LockBoardResponseDeviceInDoorStateError:
                    commandResult = ConditionCodes.LockDeviceInDoorStateError;
                    break;
                case HardwareResponseCodes.LockBoardResponseSystemModeStateError:
                    commandResult = ConditionCodes.LockBadSystemModeState;
                    break;
                default:
                    commandResult = ConditionCodes.HardwareCommandFailed;
                    break;
            }
            return new ConditionInfo(commandResult, operationAttempted);
        }

        void OnSetSystemModeCommandResponse(CommandResults result)
        {
            UpdateStatus(result, mLastCommandWasUnlock ? ConditionLocations.Unlock : ConditionLocations.Lock);
            // Cleared after the status update; through the setter this re-enables both send
            // buttons.
            LockStateCommandInProcess = false;
            DetermineNextCommand();
        }

        void OnSetLockDelayCommandResponse(CommandResults result)
        {
            UpdateStatus(result, ConditionLocations.ManualLockDelay);
            // On failure UnsentChanges stays true, so the delays are sent again before a queued
            // request or a close.
            if (result == CommandResults.Success)
            {
                UnsentChanges = false;
            }
            DetermineNextCommand();
        }

        protected override void OnFinished()
        {
            // Restores Normal mode before the base class finishes and before the caller's callback
            // runs.
            Info.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);

            base.OnFinished();

            mCallback?.Invoke(null);
        }
    }
}
