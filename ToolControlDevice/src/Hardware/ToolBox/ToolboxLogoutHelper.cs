/*
 * Runs a toolbox logout. It asks the hardware layer to switch to Idle or Powerdown mode, may wait
 * for a stitched drawer image set, and then reports one ToolboxLogoutData through the callback.
 * Three waiting flags gate completion. The mode-result and image-set handlers clear their flag
 * under a shared lock and then call CheckForCompletion. Success is reported only once every flag
 * is clear, while any failure is reported at once. mResultsSent makes sure the callback fires at
 * most once.
 */
using System.Collections.Generic;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxLogoutHelper
    {
        private IToolboxHAL mHAL;
        private System.Action<ToolboxLogoutData> mResultCallback;

        private bool mWaitingForImages = false;
        private bool mWaitingForFinalToolDetect = false;
        private bool mWaitingForSetModeResponse = false;

        /// <summary>
        /// Once this is true, any later mode result or image set is ignored.
        /// </summary>
        private bool mResultsSent = false;
        private readonly object mCompletionLock = new object();

        IEnumerable<DrawerImageData> mImageSet = null;

        public ToolboxLogoutHelper(IToolboxHAL hal, IDisplayManagerInfo info, bool useLowPowerLogout, bool wasLoggedInWithErrorState, System.Action<ToolboxLogoutData> resultCallback)
        {
            mHAL = hal;
            mResultCallback = resultCallback;

            if (mHAL.SupportsSetSystemMode)
            {
                if (mHAL.StichedImageProvider != null)
                {
                    // Images are awaited only when the hardware supports mode changes and exposes
                    // a stitched image provider.
                    mWaitingForImages = true;
                    mHAL.StichedImageProvider.ImageSetCompleted += OnStitchedImageSetCompleted;
                }

                mWaitingForSetModeResponse = true;

                // After an error-state login, images no longer hold up completion. The handler
                // stays subscribed, so a set that arrives before completion is still stored.
                if (wasLoggedInWithErrorState)
                {
                    mWaitingForImages = false;
                }

                // The lambda routes the mode-change result into OnBoxLockerResult.
                var logoutHelper = new ToolBoxSecureHelper(info, useLowPowerLogout ? SystemModes.Powerdown : SystemModes.Idle, (ConditionCodes x) => OnBoxLockerResult(x), false, true);
                mHAL.SetSystemModeManaged(logoutHelper);
            }
            else
            {
                Log.Write("HardwareLayer does not support set system mode, invoking callback");

                // Every flag is still false here, so the callback fires during construction with
                // Success and a null image set.
                CheckForCompletion(ConditionCodes.Success);
            }
        }

        private void OnBoxLockerResult(ConditionCodes result)
        {
            lock (mCompletionLock)
            {
                mWaitingForSetModeResponse = false;
                CheckForCompletion(result);
            }
        }

        private void OnStitchedImageSetCompleted(IEnumerable<DrawerImageData> imageSet)
        {
            lock (mCompletionLock)
            {
                Log.Write("Debug - image set complete");

                mImageSet = imageSet;
                mWaitingForImages = false;

                CheckForCompletion(ConditionCodes.Success);
            }
        }

        private void CheckForCompletion(ConditionCodes result)
        {
            lock (mCompletionLock)
            {
                if (mResultsSent == false)
                {
                    // A failure skips the flag checks, so it is reported even while images are
                    // still pending; the image set is then whatever has arrived so far, possibly
                    // null.
                    if (result == ConditionCodes.Success)
                    {
                        if (mWaitingForImages == false &&
                            mWaitingForSetModeResponse == false &&
                            mWaitingForFinalToolDetect == false)
                        {
                            CompleteProcess(ConditionCodes.Success);
                        }
                    }
                    else
                    {
                        // Something went wrong
                        CompleteProcess(result);
                    }
                }
            }
        }

        private void CompleteProcess(ConditionCodes result)
        {
            // This is set before the callback runs, so a reentrant call under the same lock cannot
            // report a second time.
            mResultsSent = true;

            if (mHAL.StichedImageProvider != null)
            {
                mHAL.StichedImageProvider.ImageSetCompleted -= OnStitchedImageSetCompleted;
            }

            // This runs inside mCompletionLock, so the callback executes while the lock is held.
            mResultCallback?.Invoke(new ToolboxLogoutData(result, mImageSet));
        }
    }
}
