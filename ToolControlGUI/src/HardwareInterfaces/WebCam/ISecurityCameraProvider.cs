using System;
using System.Windows.Media.Imaging;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// Requirements connecting camera to feature set
    /// </summary>
    public interface ISecurityCameraProvider : IDisposable
    {
        /// <summary>
        /// Called when new image is available
        /// </summary>
        event Action DebugImageUpdatedEvent;

        // when false, we don't bother generating the bitmapsource (WPF MAIN THREAD CENSUS!), saving time
        bool DebugImageOutEnabled { get; set; }

        /// <summary>
        /// Do not generate until requested
        /// </summary>
        BitmapSource DebugImage { get; }
        /// <summary>
        /// How many cameras are active (and for which debug image is available)
        /// </summary>
        int ActiveCameraCount { get; }

        /// <summary>
        /// For multi camera installation, select which will act as primary
        /// </summary>
        int TargetImageIndex { get; set; }

        /// <summary>
        /// Set callback invoked when DebugImage is created and ready.  Callback will only be invoked once after callback has been set.  
        /// Callback must be reset to invoke more than once.
        /// Callbacks are only processed if either DebugImageOutEnabled is True or if this callback has been created.
        /// </summary>
        void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback);
        /// <summary>
        /// Rescan for cameras in case user plugged one in
        /// </summary>
        void RescanCameras();
    }
}
