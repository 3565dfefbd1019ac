/*
 * Drives a calibration loop for one camera and presents it as an image-overlay view model with
 * buttons. The constructor flags a pending config send and calls TakeImage. After that, each
 * device response calls TakeImage again. TakeImage sends mAlteredConfigData when an adjustment is
 * pending; otherwise it requests an image, and the image's response is run through ProcessImage
 * and DetermineNextStep. The loop runs until the mode is Waiting, Verified or Disposed, and
 * ChangeMode restarts it when a button or public call leaves such a mode. UI handlers and response
 * handlers change the mode, config data and callbacks under mLockObject.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Subclasses implement GetFinder and may hook SpecificImageProcessing, SpecificLogInfo and
    /// IsValid.
    /// </summary>
    public abstract class CameraController : AbstractImageOverlayVM
    {
        /// <summary>
        /// Waiting, Verified and Disposed stop image capture (see ImagesStopped); the other modes
        /// keep the capture loop running.
        /// </summary>
        public enum Modes { AutoBrightness=0, DecreasingBrightness, IncreasingBrightness, ValidSearchStarting, VerificationStarting, FullCameraView, FullCameraViewCancel, Analyzing, Waiting, Verified, Disposed }

        /// <summary>
        /// Starting config shared by all instances; each constructor builds its own mConfigOverride
        /// from it instead of changing it.
        /// </summary>
        protected static readonly CameraChipConfigData mConfigDefaults = new()
        {
            RowSize = 288,
            RowStartImageSpace = -1228,
            ColumnStart = 672,
            ColumnSize = 1280,
            ShutterWidth = 48
        };

        /// <summary>
        /// Guards the mode, the pending-adjustment flag and the config data across UI command
        /// handlers and device response handlers.
        /// </summary>
        private readonly object mLockObject = new();
        private readonly Action<CameraController>? mOverlayFinishedCallback;
        protected IDisplayManagerInfo mInfo;
        private bool mIsExpanded = false;
        private Action<int>? mDisposedCallback;
        private Modes mCurrentMode;
        private string? mUserInstructions;
        protected string? mUserInstructionsOverride;
        private bool mDisplayRawImage = false;
        private readonly CameraHW mCamera;
        /// <summary>
        /// SendConfigData wraps shutter widths above this limit to 0 and negative widths to this
        /// limit.
        /// </summary>
        private const int SHUTTER_WIDTH_MAX = 768;
        private const int SHUTTER_WIDTH_MIN = 16;
        private const int SHUTTER_WIDTH_STEP = 16;
        /// <summary>
        /// When set, the next TakeImage sends mAlteredConfigData instead of requesting an image,
        /// and an image response arriving meanwhile is dropped unprocessed.
        /// </summary>
        private bool mPendingConfigDataAdjustment = false;
        /// <summary>
        /// Floor for auto brightness: StartAutoBrightness resets the shutter width to this value.
        /// </summary>
        private readonly int mShutterWidthMin;
        /// <summary>
        /// Shutter width of the last processed image; auto brightness steps up from it.
        /// </summary>
        private int? mShutterWidthLower = null;
        /// <summary>
        /// Baseline settings: the defaults updated with the constructor's override.
        /// FullCameraViewCancel restores the window from it.
        /// </summary>
        private readonly CameraChipConfigData mConfigOverride;
        /// <summary>
        /// Settings actually sent to the camera; brightness, full-view and dispose changes edit
        /// this and set mPendingConfigDataAdjustment.
        /// </summary>
        protected CameraChipConfigData mAlteredConfigData;
        private IFinder? mValidFinder;
        private Action<int>? mValidCallback;
        private Action<int>? mVerifiedCallback;
        /// <summary>
        /// Counts down invalid images before the verified callback fires; see DetermineNextStep.
        /// </summary>
        private int mVerifyCount;

        /// <summary>
        /// Builds the settings and registers the seven buttons in display order. It then starts the
        /// loop in Analyzing mode with a config send pending, so the first device command is the
        /// config rather than an image request.
        /// </summary>
        protected CameraController(CameraHW camera, IDisplayManagerInfo info, CameraChipConfigData? configOverride = null, int minimumShutterWidth = 0, Action<CameraController>? overlayFinishedCallback = null) : base("", info)
        {
            Common.Log.Write($"Staring for camera {camera.CameraId} (one-indexed)");
            mInfo = info;
            mOverlayFinishedCallback = overlayFinishedCallback;
            mConfigOverride = new(mConfigDefaults);
            if (configOverride != null)
            {
                mConfigOverride.Update(configOverride);
            }
            // The minimum shutter width is never below 16: passing 0 gives 16, passing 64 gives
            // 64.
            mShutterWidthMin = Math.Max(SHUTTER_WIDTH_MIN, minimumShutterWidth);
            mCamera = camera;

            StartAnalyzingCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => StartAnalyzingCommandCanExecute(),
                ExecuteDelegate = _ => StartAnalyzingCommandExecute()
            };
            // Each button pairs a command with a glyph and localized labels; buttons appear in
            // mButtonChoices in the order they are added here.
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "▶️"), StartAnalyzingCommand, null, true, " ", ToolControlSystem.LocalizedText.GUIStrings.Start));

            PauseCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => PauseCommandCanExecute(),
                ExecuteDelegate = _ => PauseCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "⏸️"), PauseCommand, null, true, " ", ToolControlSystem.LocalizedText.GUIStrings.Pause));

            StartAutoBrightnessCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => StartAutoBrightnessCommandCanExecute(),
                ExecuteDelegate = _ => StartAutoBrightnessCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "🔆"), StartAutoBrightnessCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness + ": " + ToolControlSystem.LocalizedText.GUIStrings.AutomaticAbbrev));

            IncreaseBrightnessCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => IncreaseBrightnessCommandCanExecute(),
                ExecuteDelegate = _ => IncreaseBrightnessCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "▲"), IncreaseBrightnessCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness + ": " + ToolControlSystem.LocalizedText.GUIStrings.Increase));

            DecreaseBrightnessCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => DecreaseBrightnessCommandCanExecute(),
                ExecuteDelegate = _ => DecreaseBrightnessCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "▼"), DecreaseBrightnessCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness, ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness + ": " + ToolControlSystem.LocalizedText.GUIStrings.Decrease));

            ExpandedWindowCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => ExpandedWindowCommandCanExecute(),
                ExecuteDelegate = _ => ExpandedWindowCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "⛶"), ExpandedWindowCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.Options, ToolControlSystem.LocalizedText.GUIStrings.CameraViewFullToggleButton));

            DisplayRawImageToggleCommand = new SimpleCommand()
            {
                CanExecuteDelegate = _ => DisplayRawImageToggleCommandCanExecute(),
                ExecuteDelegate = _ => DisplayRawImageToggleCommandExecute()
            };
            mButtonChoices.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(-1, "🎨"), DisplayRawImageToggleCommand, null, true, ToolControlSystem.LocalizedText.GUIStrings.Options, ToolControlSystem.LocalizedText.GUIStrings.CameraViewEnhancedToggleButton));

            // Set directly rather than through ChangeMode, so no restart check runs; TakeImage
            // below starts the loop.
            CurrentMode = Modes.Analyzing;
            mAlteredConfigData = new(mConfigOverride);
            mPendingConfigDataAdjustment = true;
            // With the adjustment pending, this call sends the config first; the response to that
            // config then requests the first image.
            TakeImage();
        }

        protected void WriteToLog(string message)
        {
            Common.Log.Write($"CameraID {CameraId}: {message}");
        }

        /// <summary>
        /// Disposal completes asynchronously: the callback receives CameraId only after a
        /// default-constructed config has been sent and TakeImage finds the mode is Disposed.
        /// </summary>
        public void Dispose(Action<int> callback)
        {
            mDisposedCallback = callback;
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_Dispose_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.Disposed);
            });
        }

        /// <summary>
        /// Notifies the owner given to the constructor before the base class finishing logic runs.
        /// </summary>
        protected override void OnFinished()
        {
            mOverlayFinishedCallback?.Invoke(this);
            base.OnFinished();
        }

        public ICommand StartAutoBrightnessCommand { get; }
        /// <summary>
        /// Like the other mode-changing commands, logs the input and runs ChangeMode through
        /// ThreadHelper.BackgroundTaskWithDisplayHandler.
        /// </summary>
        private void StartAutoBrightnessCommandExecute()
        {
            WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_StartAutoBrightnessCommandExecute_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.AutoBrightness);
            });
        }

        private bool StartAutoBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand PauseCommand { get; }
        private void PauseCommandExecute()
        {
            WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_PauseCommandExecute_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.Waiting);
            });
        }

        private bool PauseCommandCanExecute()
        {
            return true;
        }

        public ICommand IncreaseBrightnessCommand { get; }
        private void IncreaseBrightnessCommandExecute()
        {
            WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_IncreaseBrightnessCommandExecute_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.IncreasingBrightness);
            });
        }

        private bool IncreaseBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand DecreaseBrightnessCommand { get; }
        private void DecreaseBrightnessCommandExecute()
        {
            WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_DecreaseBrightnessCommandExecute_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.DecreasingBrightness);
            });
        }

        private bool DecreaseBrightnessCommandCanExecute()
        {
            return true;
        }

        public ICommand ExpandedWindowCommand { get; }

        /// <summary>
        /// Alternates between requesting the full sensor view and restoring the configured window;
        /// mIsExpanded records which request was made last.
        /// </summary>
        private void ExpandedWindowCommandExecute()
        {
            WriteToLog ("User input");

            ToolControlGUI.ThreadHelper.BackgroundTaskWithDisplayHandler (ToolControlSystem.Enums.ConditionLocations.CameraController_ExpandedWindowCommandExecute_Line_1_of_5, mInfo,
                () => 
            {
                if (mIsExpanded)
                {
                    ChangeMode (Modes.FullCameraViewCancel);
                }
                else
                {
                    ChangeMode (Modes.FullCameraView);
                }
                // The flag flips after ChangeMode, so the next press issues the opposite request.
                mIsExpanded = !mIsExpanded;
            });
        }

        private bool ExpandedWindowCommandCanExecute ()
        {
            return true;
        }


        public ICommand StartAnalyzingCommand { get; }
        private void StartAnalyzingCommandExecute()
        {
            WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_StartAnalyzingCommandExecute_Line_1_of_2, mInfo, () =>
            {
                ChangeMode(Modes.Analyzing);
            });
        }

        private bool StartAnalyzingCommandCanExecute()
        {
            return true;
        }

        public ICommand DisplayRawImageToggleCommand { get; }

        /// <summary>
        /// Runs without the lock and without a mode change; it only affects how ProcessImage
        /// displays the next processed image.
        /// </summary>
        private void DisplayRawImageToggleCommandExecute()
        {
            WriteToLog("User input");
            mDisplayRawImage = !mDisplayRawImage;
        }

        private bool DisplayRawImageToggleCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// True only when capture is stopped (but not already disposed) and the new mode needs the
        /// loop. That happens when the new mode captures images, or when it is Disposed and must
        /// still send its reset config. Example: Waiting to Analyzing restarts; Waiting to Verified
        /// does not; from Analyzing nothing restarts, because the loop is already running.
        /// </summary>
        private bool NeedToRestart(Modes? mode)
        {
            return
                CurrentMode != Modes.Disposed &&
                ImagesStopped(CurrentMode) && 
                (!ImagesStopped(mode) || mode == Modes.Disposed);
        }

        /// <summary>
        /// A null argument means the current mode.
        /// </summary>
        private bool ImagesStopped(Modes? mode = null)
        {
            mode ??= CurrentMode;
            return mode == Modes.Waiting
                || mode == Modes.Verified
                || mode == Modes.Disposed;
        }

        private Modes CurrentMode
        {
            get => mCurrentMode;
            set
            {
                mCurrentMode = value;
                UpdateUserInstructions();
            }
        }

        /// <summary>
        /// The setter prefixes every value with the localized camera label and the id, then raises
        /// PropertyChanged.
        /// </summary>
        public override string? UserInstructions
        {
            get => mUserInstructions;
            protected set
            {
                mUserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.Camera} - {CameraId} - {value}";
                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        /// <summary>
        /// A pending mUserInstructionsOverride is shown once and then cleared, so the next update
        /// falls back to the mode text.
        /// </summary>
        private void UpdateUserInstructions()
        {
            if (mUserInstructionsOverride != null)
            {
                base.UserInstructions = mUserInstructionsOverride;
                mUserInstructionsOverride = null;
            }
            else
            {
                // These assignments call the base class setter directly, not the prefixing
                // override above.
                switch (CurrentMode)
                {
                    case Modes.Analyzing:
                        // The Analyzing text gains a valid marker while a valid finder is held,
                        // which is why ValidFinder's setter also refreshes this text.
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.Analyzing}{(ValidFinder != null ? $" ({ToolControlSystem.LocalizedText.GUIStrings.Valid})" : string.Empty)}";
                        break;
                    case Modes.AutoBrightness:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness}: {ToolControlSystem.LocalizedText.GUIStrings.AutomaticAbbrev}";
                        break;
                    case Modes.IncreasingBrightness:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness}: {ToolControlSystem.LocalizedText.GUIStrings.Increasing}";
                        break;
                    case Modes.DecreasingBrightness:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.ImageBrightness}: {ToolControlSystem.LocalizedText.GUIStrings.Decreasing}";
                        break;
                    case Modes.ValidSearchStarting:
                        base.UserInstructions = ToolControlSystem.LocalizedText.GUIStrings.Validating;
                        break;
                    case Modes.VerificationStarting:
                        base.UserInstructions = ToolControlSystem.LocalizedText.GUIStrings.Verifying;
                        break;
                    case Modes.FullCameraView:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.CameraViewFull}: {ToolControlSystem.LocalizedText.GUIStrings.Requested}";
                        break;
                    case Modes.FullCameraViewCancel:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.CameraViewFull}: {ToolControlSystem.LocalizedText.GUIStrings.Cancelled}";
                        break;
                    case Modes.Verified:
                        base.UserInstructions = ToolControlSystem.LocalizedText.GUIStrings.Verified;
                        break;
                    case Modes.Waiting:
                        base.UserInstructions = $"{ToolControlSystem.LocalizedText.GUIStrings.Waiting}{(IsValid ? $" ({ToolControlSystem.LocalizedText.GUIStrings.Valid})" : string.Empty)}";
                        break;
                    case Modes.Disposed:
                        base.UserInstructions = ToolControlSystem.LocalizedText.GUIStrings.Exit;
                        break;
                }
            }
        }

        /// <summary>
        /// Applies a requested mode under the lock in three steps. First it adjusts
        /// mAlteredConfigData or the callbacks for that mode. Then it restarts capture if needed.
        /// Last, it records the mode. Once the mode is Disposed, every later request is ignored.
        /// </summary>
        private void ChangeMode(Modes mode)
        {
            lock (mLockObject)
            {
                if (CurrentMode == Modes.Disposed)
                {
                    return;
                }
                switch (mode)
                {
                    case Modes.AutoBrightness:
                        StartAutoBrightness();
                        break;
                    case Modes.IncreasingBrightness:
                        // No range check here; SendConfigData wraps the result. Example: from 768,
                        // increasing gives 784, which is sent as 0; from 0, decreasing gives -16,
                        // which is sent as 768.
                        mAlteredConfigData.ShutterWidth = mAlteredConfigData.ShutterWidth + SHUTTER_WIDTH_STEP;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.DecreasingBrightness:
                        mAlteredConfigData.ShutterWidth = mAlteredConfigData.ShutterWidth - SHUTTER_WIDTH_STEP;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.FullCameraView:
                        // Sets the window to the full-view values used here: 2006 rows and 2752
                        // columns, starting at row and column 0.
                        mAlteredConfigData.RowSize = 100 * 20 + 6;
                        mAlteredConfigData.RowStartImageSpace = 0;
                        mAlteredConfigData.ColumnStart = 0;
                        mAlteredConfigData.ColumnSize = 2752;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.FullCameraViewCancel:
                        // Restores row start, row size, column start and column size from
                        // mConfigOverride; the shutter width keeps its current value.
                        mAlteredConfigData.RowStart = mConfigOverride.RowStart;
                        mAlteredConfigData.RowSize = mConfigOverride.RowSize;
                        mAlteredConfigData.ColumnStart = mConfigOverride.ColumnStart;
                        mAlteredConfigData.ColumnSize = mConfigOverride.ColumnSize;
                        mPendingConfigDataAdjustment = true;
                        break;
                    case Modes.ValidSearchStarting:
                        // A fresh valid search clears any pending verification, so
                        // DetermineNextStep reports only to the valid callback.
                        mVerifiedCallback = null;
                        break;
                    case Modes.Disposed:
                        // Resets the config so the camera receives default-constructed settings
                        // before the disposed callback fires.
                        mAlteredConfigData = new();
                        mPendingConfigDataAdjustment = true;
                        break;
                }

                // Modes that keep capturing need no restart, because the running loop picks up the
                // pending adjustment on its next TakeImage.
                if (NeedToRestart(mode))
                {
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_ChangeMode_Line_1_of_2, mInfo, () =>
                    {
                        TakeImage();
                    });
                }
                // Set last, so the restart check above compares against the old mode.
                CurrentMode = mode;
            }
        }

        /// <summary>
        /// Called under the lock after each processed image. It first moves the transient modes on,
        /// then reports to the valid or verified callback. Mode changes here assign CurrentMode
        /// directly and never restart the loop.
        /// </summary>
        private void DetermineNextStep(IFinder? finder)
        {
            switch (CurrentMode)
            {
                case Modes.AutoBrightness:
                    // Auto brightness stops at the first valid image; otherwise it asks for a
                    // shutter 16 wider than the image just taken. Example: an invalid image at 16
                    // leads to 32, then 48, and so on, until one image is valid or the width
                    // passes 768 and wraps to 0.
                    if (finder?.IsValid ?? false)
                    {
                        CurrentMode = Modes.Analyzing;
                    }
                    else
                    {
                        mAlteredConfigData.ShutterWidth = mShutterWidthLower + SHUTTER_WIDTH_STEP;
                        mPendingConfigDataAdjustment = true;
                    }
                    break;
                case Modes.DecreasingBrightness:
                // These modes last for one processed image taken with the new settings, then
                // return to Analyzing.
                case Modes.IncreasingBrightness:
                case Modes.FullCameraView:
                case Modes.FullCameraViewCancel:
                    CurrentMode = Modes.Analyzing;
                    break;
                case Modes.ValidSearchStarting:
                    // Already valid: continue analyzing. No valid finder: search brightness from
                    // the minimum. If an overridden IsValid is false while ValidFinder is set, the
                    // mode stays unchanged.
                    if (IsValid)
                    {
                        CurrentMode = Modes.Analyzing;
                    }
                    else if (ValidFinder == null)
                    {
                        StartAutoBrightness();
                        CurrentMode = Modes.AutoBrightness;
                    }
                    break;
            }

            // Logs finder and subclass details only while some scan callback is waiting.
            if (mValidCallback != null || mVerifiedCallback != null)
            {
                WriteToLog((finder?.LogInfo() ?? string.Empty) + " " + SpecificLogInfo());
            }

            // The valid callback takes priority; while it is set, verification counting is paused.
            if (mValidCallback != null)
            {
                if (IsValid)
                {
                    mValidCallback(CameraId);
                    mValidCallback = null;
                }
            }
            else if (mVerifiedCallback != null)
            {
                // A valid image sets the count to 0 and so fires the callback at once; invalid
                // images count down. Example with the default 3: three invalid images in a row
                // give 2, 1, 0, then the callback fires and the mode becomes Waiting. A starting
                // count of 0 or less never reaches 0 through invalid images.
                if (IsValid)
                {
                    mVerifyCount = 0;
                }
                else
                {
                    mVerifyCount--;
                }

                if (mVerifyCount == 0)
                {
                    mVerifiedCallback(CameraId);
                    mVerifiedCallback = null;
                    // Both results stop the capture loop, since Verified and Waiting are stopped
                    // modes.
                    CurrentMode = IsValid ? Modes.Verified : Modes.Waiting;
                }
            }
        }

        protected virtual string SpecificLogInfo() => string.Empty;

        /// <summary>
        /// Only sets the starting width; while the mode is AutoBrightness, DetermineNextStep steps
        /// it up after each image.
        /// </summary>
        private void StartAutoBrightness()
        {
            mAlteredConfigData.ShutterWidth = mShutterWidthMin;
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// Returns -1 when no camera is held.
        /// </summary>
        public int CameraId => mCamera?.CameraId ?? -1;

        /// <summary>
        /// One step of the capture loop. A pending adjustment comes first and sends config.
        /// Otherwise, while capture runs, an image is requested. In Disposed mode the disposed
        /// callback fires and the loop ends. In Waiting or Verified nothing is sent, so the loop
        /// stays idle until ChangeMode restarts it.
        /// </summary>
        private void TakeImage()
        {
            lock (mLockObject)
            {
                if (mPendingConfigDataAdjustment)
                {
                    SendConfigData();
                    return;
                }

                if (!ImagesStopped())
                {
                    mCamera.SendCommandToDevice(new TakeImageCommand(OnTakeImageCommandResponse));
                }
                else if (CurrentMode == Modes.Disposed)
                {
                    mDisposedCallback?.Invoke(CameraId);
                }
            }
        }

        /// <summary>
        /// Passes the result to the command's own callback first, then processes the image on
        /// ThreadHelper's background task under the lock.
        /// </summary>
        private void OnTakeImageCommandResponse(CommandResults result, CalibrationImage calImage, Action<CommandResults>? callback)
        {
            callback?.Invoke(result);
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_OnTakeImageCommandResponse_Line_1_of_1, mInfo, () =>
            {
                lock (mLockObject)
                {
                    // Images that arrive after capture has stopped, or while new settings are
                    // pending, are dropped without processing.
                    if (!ImagesStopped() && !mPendingConfigDataAdjustment)
                    {
                        IFinder? finder = ProcessImage(calImage);
                        DetermineNextStep(finder);
                    }
                    // Always continues the loop; TakeImage decides whether that means sending
                    // config, requesting another image, completing disposal or idling.
                    TakeImage();
                }
            });
        }

        /// <summary>
        /// Clears the pending flag before sending, so a later adjustment request sets it again and
        /// is sent on a following TakeImage.
        /// </summary>
        private void SendConfigData()
        {
            lock (mLockObject)
            {
                mPendingConfigDataAdjustment = false;

                // Wraps out-of-range widths: below 0 becomes 768, above 768 becomes 0.
                if (mAlteredConfigData.ShutterWidth < 0)
                {
                    mAlteredConfigData.ShutterWidth = SHUTTER_WIDTH_MAX;
                }
                else if (mAlteredConfigData.ShutterWidth > SHUTTER_WIDTH_MAX)
                {
                    mAlteredConfigData.ShutterWidth = 0;
                }

                WriteToLog(mAlteredConfigData.LogInfo());
                mCamera.SendCommandToDevice(new SendCalDataCommand(mAlteredConfigData, OnSendCalDataCommandResponse));
            }
        }

        /// <summary>
        /// Continues the loop through TakeImage, which then requests an image with the new settings
        /// or, when disposing, fires the disposed callback.
        /// </summary>
        private void OnSendCalDataCommandResponse(CommandResults result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.CameraController_OnSendCalDataCommandResponse_Line_1_of_1, mInfo, () =>
            {
                TakeImage();
            });
        }

        public int[]? ImageData { get; private set; }

        public IFinder? ValidFinder
        {
            get => mValidFinder;
            private set
            {
                mValidFinder = value;
                UpdateUserInstructions();
            }
        }

        /// <summary>
        /// Keeps ValidFinder only when the finder reports valid and lets the subclass request
        /// settings changes. It then displays either the debayered raw image or the finder's image.
        /// </summary>
        private IFinder? ProcessImage(CalibrationImage calImage)
        {
            // Stored before finding, so auto brightness steps from the width this image was taken
            // at.
            mShutterWidthLower = calImage.ShutterWidth;
            IFinder? finder = GetFinder(calImage);

            ValidFinder = (finder != null && finder.IsValid) ? finder : null;
            // The OR keeps an adjustment that is already pending; subclass changes are allowed
            // only while a valid-search callback is waiting.
            mPendingConfigDataAdjustment |= SpecificImageProcessing(finder, mValidCallback != null);

            // Shows the raw debayered image when no finder was produced, as well as when the user
            // has toggled raw display on.
            if (mDisplayRawImage || finder == null)
            {
                ImageData = (new CalibrationImageDebayered(calImage)).ImageData;
                LoadImageSource(ImageData, calImage.Resolution);
            }
            else
            {
                ImageData = finder.ImageData!.ToArray();
                LoadImageSource(finder.ImageData, finder.Resolution);
            }

            return finder;
        }

        /// <summary>
        /// A null result is treated as invalid.
        /// </summary>
        protected abstract IFinder? GetFinder(CalibrationImage calImage);

        /// <summary>
        /// Returning true requests that mAlteredConfigData be sent before the next image.
        /// </summary>
        protected virtual bool SpecificImageProcessing(IFinder? finder, bool adjustmentsAllowed) => false;

        /// <summary>
        /// Subclasses may override this; DetermineNextStep and the Waiting text both use it.
        /// </summary>
        public virtual bool IsValid => ValidFinder != null;

        /// <summary>
        /// The callback fires with CameraId on the first valid processed image and is then cleared.
        /// If capture was stopped, ChangeMode restarts it.
        /// </summary>
        public void StartValidSearch(Action<int> validCallback)
        {
            mValidCallback = validCallback;
            ChangeMode(Modes.ValidSearchStarting);
        }

        /// <summary>
        /// Fires the callback with CameraId on the first valid image, or after verifyCount invalid
        /// images in a row, then leaves the mode Verified or Waiting.
        /// </summary>
        public void VerifyScan(Action<int> verifiedCallback, int verifyCount = 3)
        {
            mVerifiedCallback = verifiedCallback;
            mVerifyCount = verifyCount;
            ChangeMode(Modes.VerificationStarting);
        }

        /// <summary>
        /// Only drops the callbacks; the capture loop and the current mode continue unchanged.
        /// </summary>
        public void StopScan()
        {
            mValidCallback = null;
            mVerifiedCallback = null;
        }
    }
}
