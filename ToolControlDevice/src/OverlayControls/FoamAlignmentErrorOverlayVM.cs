/*
 * Backs an overlay that shows a drawer photo beside the expected foam image when they fail to
 * match, with the mismatched region outlined. The constructor reads the foam image, the drawer
 * bitmap and the error boundary from the exception once, so those three properties never change
 * afterwards. Convert copies the drawer bitmap into a frozen WPF BitmapSource. ScaleFactor and
 * OverlayOpacity are the only mutable state, and each setter raises a change notification so bound
 * view elements update.
 */
using ToolControlGUI.Shared;
using ToolControlOperations.FoamFiles;
using ToolControlSystem.Enums;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ToolControlDevice.OverlayControls
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows;

    public class FoamAlignmentErrorOverlayVM : AbstractStandardDeviceOverlayVM
    {
        public FoamAlignmentErrorOverlayVM(FoamAlignmentException errorInfo, IDeviceInfo info)
            : base ("*Foam file does not match image", info, HelpMenuKey.Undefined, false)
        {
            FoamFileImage = errorInfo.FoamFile.GetImageSource();
            DrawerImage = Convert(errorInfo.DrawerImage);
            TargetOutline = errorInfo.ErrorBoundary;
        }

        /// <summary>
        /// Locks the whole bitmap read-only, builds a BitmapSource from its pixel buffer sized
        /// stride × height, and unlocks only after Create has read that buffer. Freeze makes the
        /// result immutable, so bindings can use it from any thread.
        /// </summary>
        private BitmapSource Convert(Bitmap bitmap)
        {
            BitmapData imageData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            BitmapSource bitmapSource = BitmapSource.Create(
                imageData.Width,
                imageData.Height,
                bitmap.HorizontalResolution,
                bitmap.VerticalResolution,
                PixelFormats.Bgra32,
                null,
                imageData.Scan0,
                imageData.Stride * imageData.Height,
                imageData.Stride);

            bitmap.UnlockBits(imageData);
            bitmapSource.Freeze();

            return bitmapSource;
        }

        private double mScaleFactor = 1.0;
        public double ScaleFactor 
        { 
            get 
            {
                return mScaleFactor;
            }
            set
            {
                mScaleFactor = value;
                OnPropertyChanged("ScaleFactor");
            }
        }

        public ImageSource FoamFileImage { get; }

        public ImageSource DrawerImage { get; }
        
        /// <summary>
        /// A System.Drawing rectangle, which the offset converters cast from their first binding
        /// value.
        /// </summary>
        public Rectangle TargetOutline { get; }
 
        private double mOverlayOpacity = .5;
        public double OverlayOpacity
        {
            get
            {
                return mOverlayOpacity;
            }
            set
            {
                mOverlayOpacity = value;
                OnPropertyChanged("OverlayOpacity");
            }
        }
    }
}
