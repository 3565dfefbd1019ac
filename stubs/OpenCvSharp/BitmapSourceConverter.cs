// Stand-in for OpenCvSharp.WpfExtensions (the WPF image conversion of OpenCvSharp), which the
// served OpenCvSharp4 package does not hold. Only the conversion the tool-control parts call.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class BitmapSourceConverter
    {
        /// <summary>
        /// Copies an 8-bit image of 1, 3 or 4 channels (grey, BGR or BGRA, as OpenCV orders them)
        /// into a new BitmapSource at 96 dpi.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Mat src)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (src.Depth() != MatType.CV_8U)
            {
                throw new ArgumentException($"Only 8-bit images convert, not {src.Type()}", nameof(src));
            }

            PixelFormat format;
            switch (src.Channels())
            {
                case 1:
                    format = PixelFormats.Gray8;
                    break;
                case 3:
                    format = PixelFormats.Bgr24;
                    break;
                case 4:
                    format = PixelFormats.Bgra32;
                    break;
                default:
                    throw new ArgumentException($"Only 1, 3 or 4 channels convert, not {src.Channels()}", nameof(src));
            }

            // A sub-image shares rows with its parent, so it is copied into rows of its own first.
            using (Mat continuous = src.IsContinuous() ? null : src.Clone())
            {
                Mat image = continuous ?? src;
                int stride = (int)image.Step();
                return BitmapSource.Create(image.Width, image.Height, 96, 96, format, null, image.Data, stride * image.Height, stride);
            }
        }
    }
}
