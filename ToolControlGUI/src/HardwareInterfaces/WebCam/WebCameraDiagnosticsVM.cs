/*
 * View model for the camera diagnostics overlay: it shows the live camera image, the number of
 * active cameras and which camera is the target. A camera may be passed in. Otherwise Activate
 * creates a WebCamCVS, subscribes to its DebugImageUpdatedEvent and enables debug output, and only
 * in that case does Dispose later tear it down. OnCameraDebugImageReady copies the image and count
 * into bindable properties while holding mCameraLock. Dispose takes the same lock, so the camera
 * cannot be released in the middle of an update. Setting CameraCount also updates the status text,
 * the target-camera text and whether commands can run.
 */
using Common;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public class WebCameraDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        #region Private Fields
        /// <summary>
        /// Either the injected camera or the one created in Activate; Dispose sets it to null once
        /// a camera created here is released.
        /// </summary>
        private ISecurityCameraProvider mWebCam;
        /// <summary>
        /// Invoked with null after the overlay finishes and the camera has been disposed.
        /// </summary>
        private readonly Action<object> mCallback;
        private readonly bool mCombineAllCameraImages;
        private readonly bool mUseHighResolution;
        /// <summary>
        /// True only after Activate has created and subscribed to a camera; a failed creation
        /// leaves it false, so Dispose does nothing.
        /// </summary>
        private bool mWebCamWasCreatedHere;
        private string mCameraStatus;
        private string mTargetCameraStatus;
        /// <summary>
        /// Backing field read directly by RefreshTargetCameraStatus; change it only through
        /// CameraCount so that status and commands stay in step.
        /// </summary>
        private int mCameraCount;
        /// <summary>
        /// True from a rescan request until the next image event, which blocks a second rescan.
        /// </summary>
        private bool mRescanActive;
        // camera interface is asynchronous so lock when checking camera image updates on multi threaded service
        private readonly object mCameraLock = new object();
        #endregion
        #region Commands
        public ICommand ChangeTargetCameraCommand { get; }
        public ICommand RescanForCamerasCommand { get; }
        #endregion
        #region Public Python Interface Properties 
        /// <summary>
        /// Required by python interface methods; do not delete without updating python
        /// </summary>
        public string TestInfo { get; private set; }
        #endregion Python Interface & Updated Data
        /// <summary>
        /// Required by Python interface methods; do not delete without updating python.
        /// </summary>
        public WebCameraDiagnosticsVM(IDisplayManagerInfo info, Action<object> callback, ISecurityCameraProvider cameraInterface, bool combineAllCameraImages, bool useHighResolution)
            : base(GUIStrings.Camera + " " + GUIStrings.Diagnostics, info)
        {
            mCallback = callback;
            mCombineAllCameraImages = combineAllCameraImages;
            mUseHighResolution = useHighResolution;
            // Switches the target between camera 0 and camera 1: 0 becomes 1, and 1 or any other
            // index becomes 0. It is enabled only when images are not combined and more than one
            // camera has been counted.
            ChangeTargetCameraCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.WebCameraDiagnosticsVM_TargetImageIndexChangeCommand,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = o => !combineAllCameraImages && CameraCount > 1,  // can toggle target only if more than one, must not be combined
                ExecuteDelegate = o =>
                {
                    if (mWebCam != null)
                    {
                        var index = mWebCam.TargetImageIndex == 0 ? 1 : 0;
                        mWebCam.TargetImageIndex = index;
                        RefreshTargetCameraStatus();
                    }
                }
            };
            // Asks the camera to reconnect and waits half a second. It sets CameraCount to 0
            // before setting the status, because a change to 0 writes NoInputDetected and Scanning
            // must overwrite it, not the other way round.
            RescanForCamerasCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.WebCameraDiagnosticsVM_RescanCommand,
                HandlerType.DisplayOverlay_Background,
                true)
            {
                CanExecuteDelegate = o => mWebCam != null && !RescanActive,
                ExecuteDelegate = o =>
                {
                    mWebCam?.RescanCameras();
                    System.Threading.Thread.Sleep(500);
                    CameraCount = 0;
                    RescanActive = true;
                    CameraStatus = GUIStrings.Scanning;
                }
            };
            // Assigned after the commands are built; their delegates read the field when they run,
            // not when they are created.
            mWebCam = cameraInterface;
            TestInfo = info.IdAndTimeStamp(true);
        }
        /// <summary>
        /// Connects a camera only when none was injected. A ToolControlException, such as missing
        /// camera support files, shows its condition both in the status and in an error overlay.
        /// </summary>
        public override void Activate()
        {
            if (mWebCam == null)
            {
                try
                {
                    CameraStatus = GUIStrings.Connecting;
                    mWebCam = WebCamCVS.CreateWebCam(mCombineAllCameraImages, mUseHighResolution);
                    System.Threading.Thread.Sleep(1000); // wait a second for cam to connect.

                    // Image updates reach this view model only through this subscription, so a
                    // camera passed in from outside is not subscribed here.
                    mWebCam.DebugImageUpdatedEvent += OnCameraDebugImageReady;
                    mWebCam.DebugImageOutEnabled = true;
                    mWebCamWasCreatedHere = true;
                }
                catch(ToolControlException controlEx)
                {
                    CameraStatus = controlEx.Condition.ToString();
                    new ErrorMessageOverlayVM(controlEx.Condition, Info)
                        .Launch();
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    var condition = new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.WebCameraDiagnosticsVM_CameraActivate);
                    CameraStatus = condition.ToString();
                    new ErrorMessageOverlayVM(condition,Info)
                        .Launch();

                }
            }
            base.Activate();
        }
        /// <summary>
        /// Clears the text when no cameras are counted. Otherwise it shows the 1-based camera
        /// number, so target index 0 is displayed as camera 1.
        /// </summary>
        private void RefreshTargetCameraStatus()
        {
            if (mCameraCount == 0)
            {
                TargetCameraStatus = null;
                return;
            }
            if (mCombineAllCameraImages)
            {
                TargetCameraStatus = $"{GUIStrings.Showing} {GUIStrings.AllCameras}";
            }
            else
            {
                var index = mWebCam?.TargetImageIndex;
                if (index is null)
                {
                    TargetCameraStatus = null;
                }
                else
                {
                    TargetCameraStatus = $"{GUIStrings.Showing}: {GUIStrings.Camera} {index.Value + 1}";
                }
            }
        }
        /// <summary>
        /// Disposes the camera before notifying the caller, so capture has stopped by the time the
        /// callback runs.
        /// </summary>
        protected override void OnFinished()
        {            
            Dispose();
            base.OnFinished();
            mCallback?.Invoke(null);
        }
        /// <summary>
        /// A camera passed in from outside is left for its owner to dispose.
        /// </summary>
        public void Dispose()
        {
            // only dispose of it if we created it here
            if (mWebCamWasCreatedHere)
            {
                // when asynchronously checking update from a multi threaded service, must dispose in critical section for thread safety
                lock (mCameraLock)
                {
                    if (mWebCam != null)
                    {
                        // Unsubscribes before disabling output and disposing, so no further image
                        // events reach this view model.
                        mWebCam.DebugImageUpdatedEvent -= OnCameraDebugImageReady;
                        mWebCam.DebugImageOutEnabled = false;
                        mWebCam.Dispose();
                        mWebCam = null;
                    }
                }
            }
        }

        /// <summary>
        /// Has no change notification of its own; OnCameraDebugImageReady raises it by hand after
        /// setting the image.
        /// </summary>
        public BitmapSource CameraImage { get; private set; }
        public string CameraStatus
        {
            get => mCameraStatus;
            set
            {
                mCameraStatus = value;
                OnPropertyChanged(nameof(CameraStatus));
            }
        }

        public string TargetCameraStatus
        {
            get => mTargetCameraStatus;
            set
            {
                mTargetCameraStatus = value;
                OnPropertyChanged(nameof(TargetCameraStatus));
            }
        }

        /// <summary>
        /// Acts only on a real change. For example, going from 0 to 2 sets the status to the camera
        /// count text with 2 and re-evaluates both commands.
        /// </summary>
        public int CameraCount
        {
            get => mCameraCount;
            set
            {
                if (mCameraCount != value)
                {
                    mCameraCount = value;
                    OnPropertyChanged(nameof(CameraCount));

                    if (mCameraCount == 0)
                    {
                        CameraStatus = GUIStrings.NoInputDetected;
                    }
                    else
                    {
                        CameraStatus = $"{GUIStrings.Camera} {GUIStrings.Count}: {value}";
                    }
                    RefreshTargetCameraStatus();
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }
        public bool RescanActive
        {
            get => mRescanActive;
            set
            {
                if (mRescanActive != value)
                {
                    mRescanActive = value;
                    OnPropertyChanged(nameof(RescanActive));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        /// <summary>
        /// Raised from the camera's capture loop. Any frame ends an active rescan. When
        /// ActiveCameraCount is 0 or the camera is null, the comparison is false, so the image and
        /// count are cleared.
        /// </summary>
        private void OnCameraDebugImageReady()
        {
            // sometimes Dispose can occur while executing this method.  Wait for lock before attempting to update.
            lock (mCameraLock)
            {
                RescanActive = false;
                if (mWebCam?.ActiveCameraCount > 0)
                {
                    CameraImage = mWebCam?.DebugImage;
                    CameraCount = mWebCam?.ActiveCameraCount ?? 0;
                    OnPropertyChanged(nameof(CameraImage));
                }
                else
                {
                    CameraImage = null;
                    CameraCount = 0;
                    CameraStatus = GUIStrings.NoInputDetected;
                }
            }
            
        }
    }
}
