/*
 * Drives a group of camera controllers through a validate-then-verify sequence and reports one
 * overall result. Starting resets the per-camera flags and asks each controller to search. Results
 * arrive on background tasks, and a shared lock guards the flag arrays. Once all cameras are
 * valid, each is asked to verify with a count of 3. When every verification has reported, any
 * invalid camera restarts the whole sequence; otherwise the controllers' finders are collected and
 * the callback receives Success. Disposal fans out to all controllers and fires its callback only
 * after the last one confirms.
 */
namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Common;
    using ToolControlGUI;
    using ToolControlGUI.Shared.Images;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;

    public class MultiCameraControllerVM : MultiImageOverlayVM
    {
        /// <summary>
        /// Serialises the result and disposal handlers, which run on background tasks and update
        /// the shared status arrays.
        /// </summary>
        private object mLockObject = new object();
        /// <summary>
        /// Wraps the caller's two-argument callback so the handlers need only pass a condition
        /// code; a null caller callback makes it a no-op.
        /// </summary>
        private Action<ConditionCodes> mVerifiedCallback;
        private string mInitialInstructions;
        private Action mDisposedCallback;
        private bool[] mDisposedCameras;
        private bool mStarted = false;
        /// <summary>
        /// Per-camera flags indexed like CameraControllers, replaced with fresh all-false arrays on
        /// each start.
        /// </summary>
        private bool[] mValidatedCameras;
        private bool[] mVerifiedCamerasReported;

        /// <summary>
        /// Set only after every camera verifies valid, and null until then.
        /// </summary>
        public IFinder[] ValidFinders { get; private set; }

        public List<CameraController> CameraControllers { get; } = new List<CameraController>();

        public MultiCameraControllerVM(List<CameraController> controllers, IDisplayManagerInfo info, string localizedTitle, Action<ConditionCodes, MultiCameraControllerVM> verifiedCallback = null)
            : base(controllers.Cast<AbstractImageOverlayVM>().ToList(), info, localizedTitle)
        {
            // The base class keeps the controllers as its attachments, so the list order matches
            // the controllers given and the status arrays index into it the same way.
            this.CameraControllers.AddRange(this.BindableAttachments.Cast<CameraController>());

            // Set our class members
            this.mVerifiedCallback = (verified) => verifiedCallback?.Invoke(verified, this);
            this.mInitialInstructions = localizedTitle;
            this.StartCommand = new SimpleCommand { ExecuteDelegate = x => this.StartCommandExecute(), CanExecuteDelegate = x => this.StartCommandCanExecute() };

            // Start validation before returning
            this.StartCommandExecute();
        }

        private void WriteToLog(string message)
        {
            Log.Write(this.mInitialInstructions + ": " + message);
        }

        protected override void CancelCommandExecute()
        {
            this.WriteToLog("User Cancelled");
            // Cancelling reports ProcessCancelled through the same callback used for success.
            this.mVerifiedCallback?.Invoke(ConditionCodes.ProcessCancelled);
            base.CancelCommandExecute();
        }

        public void Dispose(Action callback)
        {
            // A null array marks that disposal has not begun, so repeat calls, including the one
            // from OnFinished, are ignored and the first callback is kept.
            if (this.mDisposedCameras == null)
            {
                this.mDisposedCallback = callback;
                this.mDisposedCameras = new bool[this.CameraControllers.Count];
                this.CameraControllers.ForEach(c => c.Dispose(ControllerDisposed));
            }
        }

        private void ControllerDisposed(int cameraId)
        {
            lock (this.mLockObject)
            {
                // The id must match a controller; otherwise FindIndex returns -1 and the array
                // write throws.
                int cameraIndex = this.CameraControllers.FindIndex(c => c.CameraId == cameraId);
                this.mDisposedCameras[cameraIndex] = true;
                
                // Fires once the last controller reports; with no controllers no report arrives,
                // so the callback is never invoked.
                if (this.mDisposedCameras.All(dc => dc))
                {
                    this.mDisposedCallback?.Invoke();
                }
            }
        }

        protected override void OnFinished()
        {
            this.Dispose(null);
            base.OnFinished();
        }

        public ICommand StartCommand { get; }

        protected virtual void StartCommandExecute()
        {
            this.WriteToLog("User input");
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Hardware_Toolbox_Camera_Calibration_MultiCameraControllerVM_0185, this.mInfo, () =>
            {
                // On the first run mValidatedCameras is still null, so only the restart branch
                // reads its length.
                if (this.mStarted)
                {
                    this.UserInstructions = $"{GUIStrings.Validating}: 0 / {this.mValidatedCameras.Count()}";
                    this.WriteToLog("Restarting validation search");
                }
                else
                {
                    this.UserInstructions = GUIStrings.Validating;
                    this.WriteToLog("Starting validation search");
                }
                this.mStarted = true;

                // Resetting both arrays before starting the searches means a restart counts from
                // zero.
                this.mValidatedCameras = this.CameraControllers.Select(c => false).ToArray();
                this.mVerifiedCamerasReported = this.CameraControllers.Select(c => false).ToArray();
                this.CameraControllers.ForEach(c => c.StartValidSearch(OnValidSearchResult));
            });
        }

        protected virtual bool StartCommandCanExecute()
        {
            return true;
        }

        private void OnValidSearchResult(int cameraId)
        {
            // Runs on a background task and takes the lock, since controllers may report
            // concurrently.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Hardware_Toolbox_Camera_Calibration_MultiCameraControllerVM_0298, this.mInfo, () =>
            {
                lock (this.mLockObject)
                {
                    int cameraIndex = this.CameraControllers.FindIndex(c => c.CameraId == cameraId);
                    // A repeated report for the same camera leaves the count unchanged.
                    this.mValidatedCameras[cameraIndex] = true;
                    this.UserInstructions = $"{GUIStrings.Validating}: ({this.mValidatedCameras.Count(c => c)} / {this.mValidatedCameras.Count()})";
                    this.WriteToLog($"CameraID {cameraId} reported valid; Current status = {string.Join(",", this.mValidatedCameras)}");
                    
                    if (this.mValidatedCameras.All(c => c))
                    {
                        this.UserInstructions = GUIStrings.Verifying;
                        this.WriteToLog("All cameras valid. Starting verification.");

                        // Verification starts only when every camera has reported valid; the 3 is
                        // passed through to each controller.
                        this.CameraControllers.ForEach(c => c.VerifyScan(OnVerifyScanResult, 3));
                    }
                }
            });
        }

        private void OnVerifyScanResult(int cameraId)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Hardware_Toolbox_Camera_Calibration_MultiCameraControllerVM_0338, this.mInfo, () =>
             {
                 lock (this.mLockObject)
                 {
                     int cameraIndex = this.CameraControllers.FindIndex(c => c.CameraId == cameraId);
                     this.mVerifiedCamerasReported[cameraIndex] = true;

                     // Lists the 1-based positions of cameras that have reported and are invalid;
                     // with three cameras and the second invalid it yields "2", and an empty
                     // string means none so far.
                     var invalidCamIndexes = string.Join(",", this.mVerifiedCamerasReported
                        .Select((reported, idx) => new { Reported = reported, Idx = idx })
                        .Where(s => s.Reported && !this.CameraControllers[s.Idx].IsValid)
                        .Select(s => s.Idx + 1));
                     if (invalidCamIndexes.Length == 0)
                     {
                         this.UserInstructions = $"{GUIStrings.Verifying}: ({this.mVerifiedCamerasReported.Count(c => c)} / {this.mVerifiedCamerasReported.Count()})";
                     }
                     else
                     {
                         this.UserInstructions = $"{GUIStrings.Verifying}: ({this.mVerifiedCamerasReported.Count(c => c)} / {this.mVerifiedCamerasReported.Count()}); {GUIStrings.Invalid}: {invalidCamIndexes}";
                     }
                     this.WriteToLog($"CameraID {cameraId} reported IsValid = {this.CameraControllers[cameraIndex].IsValid}; Current status = {string.Join(",", this.mVerifiedCamerasReported)}");

                     if (this.mVerifiedCamerasReported.All(c => c))
                     {
                         // IsValid is read again from every controller here, not taken from the
                         // reported flags.
                         if (this.CameraControllers.Any(c => !c.IsValid))
                         {
                             this.WriteToLog("All cameras completed verification check, but we are restarting becauase the following cameras are invalid: " + invalidCamIndexes);
                             // Restarting resets both flag arrays and searches again from the
                             // validation stage.
                             this.StartCommandExecute();
                         }
                         else
                         {
                             this.UserInstructions = GUIStrings.Verified;
                             this.WriteToLog("All cameras successfully verified!");
                             // Clearing mStarted makes a later start show the first-run message
                             // again.
                             this.mStarted = false;
                             this.ValidFinders = this.CameraControllers.Select(c => c.ValidFinder).ToArray();
                             this.mVerifiedCallback?.Invoke(ConditionCodes.Success);
                         }
                     }
                 }
             });
        }
    }
}
