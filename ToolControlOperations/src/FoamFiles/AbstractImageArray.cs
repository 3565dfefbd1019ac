using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolControlOperations.FoamFiles
{
	/// <summary>
	/// This is an abstract class which provides a blueprint for a class used in the foam alignment process.
	/// It stores RGB data in form of integers.
	/// </summary>
	public abstract class AbstractImageArray
	{
		protected AbstractImageArray(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public virtual int Width { get; }
		public virtual int Height { get; }

		/// <summary>
		/// By default this returns an all-black buffer. Subclasses supply the real pixels as ARGB,
		/// Width*Height long and row-major.
		/// </summary>
		protected virtual int[] GetArgbPixels()
		{
			return new int[Width * Height];
		}

		/// <summary>
		/// Writes the image to a bitmap file
		/// </summary>
		public void SaveAsBitmap(string filePath)
		{
			using (var bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
			{
				var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
					ImageLockMode.WriteOnly, bitmap.PixelFormat);
				var pixelStartAdress = bitmapData.Scan0;

				// Copies the buffer as if the stride were Width*4 bytes, which holds for 32bpp.
				Marshal.Copy(GetArgbPixels(), 0, pixelStartAdress, Width * Height);

				bitmap.UnlockBits(bitmapData);

				bitmap.Save(filePath);
			}
		}

		/// <summary>
		/// Returns the image as a WPF compatible ImageSource
		/// </summary>
		public ImageSource GetImageSource()
		{
			//Convert to WPF image object
			var img = new BitmapImage();
			using (var stream = new System.IO.MemoryStream())
			{
				using (var tempBmp = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
				{
					var bitmapData = tempBmp.LockBits(new Rectangle(0, 0, tempBmp.Width, tempBmp.Height),
						ImageLockMode.WriteOnly, tempBmp.PixelFormat);
					var pixelStartAdress = bitmapData.Scan0;

					Marshal.Copy(GetArgbPixels(), 0, pixelStartAdress, Width * Height);

					tempBmp.UnlockBits(bitmapData);

					tempBmp.Save(stream, ImageFormat.Bmp); //Only BMP is working, 200_ReferenceScanView.fof has pixel width / height mismatch of 1 with BMP, Jpg or Png
				}

				stream.Seek(0, System.IO.SeekOrigin.Begin);

				img.BeginInit();
				// OnLoad reads the whole stream now, so it is safe to close the stream afterwards.
				// Freeze lets the image be used from other threads.
				img.CacheOption = BitmapCacheOption.OnLoad;
				img.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				img.StreamSource = stream;
				img.EndInit();
				img.Freeze();
				stream.Close();
			}
			return img;
		}
	}
}
