/*
 * Encodes text as a QR code with QRCoder at error-correction level Q and 10 pixels per module,
 * then turns the System.Drawing bitmap into a frozen WPF BitmapImage through an in-memory BMP
 * stream, once in the constructor.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace ToolControlGUI.Shared
{
	public class QROverlayVM : AbstractStandardDeviceOverlayVM
	{
		public System.Windows.Media.Imaging.BitmapImage QrImage { get; }

		public QROverlayVM(string titleText, string qrText, IDisplayManagerInfo info) : base(titleText, info)
		{
			QrImage = BitmapToImageSource(MakeQRCode(qrText));
		}

		private System.Windows.Media.Imaging.BitmapImage BitmapToImageSource(Bitmap bmp)
		{
			using (var memory = new MemoryStream())
			{
				bmp.Save(memory, ImageFormat.Bmp);
				// Rewinds the stream so the decoder reads from the start of the saved BMP.
				memory.Position = 0;
				var bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapimage.BeginInit();
				bitmapimage.StreamSource = memory;
				// OnLoad decodes all pixels during EndInit, so the stream may be disposed after
				// returning.
				bitmapimage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapimage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
				bitmapimage.EndInit();
				// Freezing makes the image immutable and usable from any thread.
				bitmapimage.Freeze();
				memory.Close();
				return bitmapimage;
			}
		}

		private Bitmap MakeQRCode(string text)
		{
			var qrGenerator = new QRCodeGenerator();
			var qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
			var qrCode = new QRCode(qrCodeData);
			return qrCode.GetGraphic(10);
		}
	}
}
