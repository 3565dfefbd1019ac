using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using Common;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System.Threading;
using System.Windows.Media.Imaging;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// Documentation: https://github.com/shimat/opencvsharp/wiki
    /// this class returns the video feed from a web camera as a bitmap source. 
    /// This runs as a thread, and uses a callback to notify when it has new image
    /// </summary>
    public class WebCamCVS : ISecurityCameraProvider
    {
        /// <summary>
        /// Checks the support files before starting the capture thread, so a missing install throws
        /// here instead of failing inside the thread.
        /// </summary>
        public static WebCamCVS CreateWebCam(bool combineAllCameraImages, bool useHighResolution  )
        {
            ThrowIfExpectedFilesMissing();
            return new WebCamCVS(combineAllCameraImages, useHighResolution);
        }

        /// <summary>
        /// Throws if the OpenCVS camera support files are missing
        /// </summary>
        public static void ThrowIfExpectedFilesMissing()
        {
            // Every listed file must exist; an empty list counts as present.
            bool HasExpectedFiles(string folder, List<string> expectedFiles)
            {
                foreach (var file in expectedFiles)
                {
                    var path = Path.Combine(folder, file);
                    if (!File.Exists(path))
                    {
                        return false;
                    }
                }
                return true;
            }
            bool missing = false;
            string executableDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            List<string> execDirExpectedFiles = new List<string> { "OpenCvSharp.dll", "OpenCvSharp.WpfExtensions.dll" };
            if (!HasExpectedFiles(executableDir, execDirExpectedFiles)) { missing = true; }
            var dllFolder = "dll";
            var dllFolderPath = Path.Combine(executableDir, dllFolder);
            // Both the x64 and x86 native libraries are required, regardless of which process
            // architecture is running.
            if (Directory.Exists(dllFolderPath))
            {
                var x64 = Path.Combine(dllFolderPath, "x64");
                if (!Directory.Exists(x64)) { missing = true; }
                else
                {
                    List<string> x64ExpectedFiles = new List<string> { "OpenCvSharpExtern.dll" };
                    if (!HasExpectedFiles(x64, x64ExpectedFiles)) { missing = true; }
                }
                var x86 = Path.Combine(dllFolderPath, "x86");
                if (!Directory.Exists(x86)) { missing = true; }
                else
                {
                    List<string> x86ExpectedFiles = new List<string> { "OpenCvSharpExtern.dll" };
                    if (!HasExpectedFiles(x86, x86ExpectedFiles)) { missing = true; }
                }
            }
            else { missing = true; }

            if (missing)
            {
                Log.Write(Log.Type.Errors, "Missing expected OpenCVS support files.  Run required installer to fix.");
                throw new ToolControlException(
                new ConditionInfo(
                    ConditionCodes.MissingRequiredFiles,
                    ConditionLocations.WebCamCVS_ThrowIfExpectedFilesMissing,
                    "Missing required Camera Support files.\n" +
                    "A separate installer is required for camera support."));
            }
        }



        // if we got this object, it means the camera exists
        private WebCamCVS(bool combineAllCameraImages, bool useHighResolution)
        {
            mCombineAllCameraImages = combineAllCameraImages;
            mUseHighResolution = useHighResolution;
            // we spin up a thread to read the camera in the background
            var thread = new Thread(TakeImageLoop)
            {
                IsBackground = true,
                Name = "WebCamBackgroundThread"
            };
            // Background thread, so it never keeps the process alive; it ends after Dispose sets
            // mDispose.
            thread.Start();
        }

        private readonly bool mCombineAllCameraImages;
        private readonly bool mUseHighResolution;
        private List<VideoCapture> mVideoCaptureList = new List<VideoCapture>();
        /// <summary>
        /// volatile because both flags are written by the UI thread and polled by the capture
        /// thread.
        /// </summary>
        private volatile bool mDispose = false;
        private volatile bool mReconnectCameras = false;
        private Action<BitmapSource> mImageReadyCallback;

        public void Dispose()
        {
            // Clears the reconnect flag so the loop does not pause 2 s to reconnect on the way
            // out.
            mReconnectCameras = false;
            mDispose = true;
        }

        public void RescanCameras()
        {
            mReconnectCameras = true;
        }

        // object is notified when new image is ready
        public event Action DebugImageUpdatedEvent;

        // when false, we don't bother generating the bitmapsource (WPF MAIN THREAD CENSUS!), saving CPU time
        public bool DebugImageOutEnabled { get; set; }

        // which camera do we show
        public int TargetImageIndex { get; set; }

        // only returns a value when Debug is enabled
        public BitmapSource DebugImage { get; private set; }

        public int ActiveCameraCount { get; private set; }

        private void TakeImageLoop()
        {
            try
            {
                // Outer loop: each pass opens the cameras, captures until a rescan or Dispose,
                // then releases them.
                while (!mDispose)
                {
                    Log.Write($"Starting web cam background loop, combine images = {mCombineAllCameraImages}, high res mode = {mUseHighResolution}");
                    try
                    {
                        // The WMI camera list is only logged; a query failure must not stop
                        // capture.
                        var allCameras = new List<string>();
                        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE (PNPClass = 'Camera')"))
                        {
                            foreach (var dvc in searcher.Get())
                            {
                                allCameras.Add(dvc["Caption"].ToString());
                            }
                        }
                        Log.Write(string.Join("\n", allCameras));
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }

                    // Always opens indices 0 and 1 through DirectShow; a camera that is absent
                    // yields empty frames, which are filtered out below.
                    mVideoCaptureList = new List<VideoCapture>
                    {
                        // Note: In VPN higher index camera failed to properly connect because of no capture backends for given API was found.  
                        //  We use this in hardware supplier.
                        VideoCapture.FromCamera(index: 0, apiPreference: VideoCaptureAPIs.DSHOW),
                        VideoCapture.FromCamera(index: 1, apiPreference: VideoCaptureAPIs.DSHOW)
                    };

                    // The resolution is requested, not guaranteed; the line below logs what each
                    // device actually accepted.
                    if (mUseHighResolution)
                    {
                        foreach (var vc in mVideoCaptureList)
                        {
                            vc.Set(VideoCaptureProperties.FrameWidth, 1280);
                            vc.Set(VideoCaptureProperties.FrameHeight, 720);
                        }
                    }

                    Log.Write(string.Join(",", mVideoCaptureList.Select(vc => $"{vc.FrameWidth} x {vc.FrameHeight}")));

                    while (!mDispose && !mReconnectCameras)
                    {
                        // All devices grab first and are then retrieved, keeping the frames from
                        // several cameras close together in time.
                        foreach (var vc in mVideoCaptureList)
                        {
                            vc.Grab();
                        }

                        // Zero-height frames come from cameras that are not delivering, so the
                        // count below reflects only working cameras.
                        var images = mVideoCaptureList.Select(vc => vc.RetrieveMat()).Where(m => m.Size().Height > 0).ToList();

                        if (images.Count != ActiveCameraCount)
                        {
                            Log.Write($"Active camera count changed from {ActiveCameraCount} to {images.Count}");
                            ActiveCameraCount = images.Count;
                        }

                        // The bitmap is built only when someone consumes it, saving the conversion
                        // cost otherwise.
                        if (DebugImageOutEnabled || mImageReadyCallback != null)
                        {
                            if (images.Count > 0)
                            {
                                if (mCombineAllCameraImages)
                                {
                                    // The canvas width is the sum of widths, using the first
                                    // image's height and type; for example 1280+1280 wide by 720
                                    // high.
                                    var height = images.First().Height;
                                    images = images.Select(i => ResizeToHeight(i, height)).ToList();
                                    var result = OutputArray.Create(new Mat(new Size(images.Sum(i => i.Size().Width), images.First().Size().Height), images.First().Type()));
                                    Cv2.HConcat(images, result);
                                    BitmapSource debugImage = result.GetMat()?.ToBitmapSource();
                                    result.GetMat()?.Dispose();
                                    result.Dispose();
                                    // Freezing lets WPF use the bitmap on the UI thread even
                                    // though it was made on this thread.
                                    debugImage.Freeze();
                                    DebugImage = debugImage;
                                }
                                else if (TargetImageIndex < images.Count)
                                {
                                    // With TargetImageIndex 1 and only one active camera, this
                                    // branch is skipped and DebugImage becomes null.
                                    var debugImage = images[TargetImageIndex].ToBitmapSource();
                                    debugImage.Freeze();
                                    DebugImage = debugImage;
                                }
                                else
                                {
                                    DebugImage = null;
                                }
                            }
                            else
                            {
                                DebugImage = null;
                            }
                            // Takes and clears the field in one step so a concurrent SetImageReadyCallback
                            // cannot turn it null between the test and the call; the callback fires once.
                            var action = Interlocked.Exchange(ref mImageReadyCallback, null);
                            if (action != null)
                            {
                                action(DebugImage);
                            }
                        }

                        // Native Mats are released every frame so unmanaged memory does not pile
                        // up.
                        images.ForEach(i => i.Dispose());

                        if (DebugImageOutEnabled)
                        {
                            DebugImageUpdatedEvent?.Invoke();
                        }
                    }
                    Log.Write("Disposing web cam background loop");
                    // Dispose them when done
                    foreach (var vc in mVideoCaptureList)
                    {
                        // The devices are released before any reconnect, so the next pass can
                        // reopen the same indices.
                        vc.Dispose();
                    }
                    if (mReconnectCameras)
                    {
                        // Reconnect waits 2 s and the flag is cleared only afterwards, so the
                        // capture loop does not run again until reopening starts.
                        Thread.Sleep(2000); // let known camera become detached before reconnecting
                        mReconnectCameras = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends the thread for good; no new frames come until a new instance is
                // created.
                Log.Write(e);
            }
        }

        /// <summary>
        /// Set callback invoked when DebugImage is created and ready.  Callback will only be invoked once after callback has been set.  
        /// Callback must be reset to invoke more than once.
        /// Callbacks are only processed if either DebugImageOutEnabled is True or if this callback has been created.
        /// </summary>
        public void SetImageReadyCallback(Action<BitmapSource> imageReadyCallback)
        {
            mImageReadyCallback = imageReadyCallback;
        }

        private static Mat ResizeToHeight(Mat image, int height)
        {
            if (image.Height == height) return image;
            var resized = image.Resize(new Size(image.Width * height / image.Height, height));
            image.Dispose();
            return resized;
        }
    }
}
