using System.Collections.Generic;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;

namespace ToolControlGUI.Shared.Images
{
    /// <summary>
    /// Overlay that shows one image built from raw pixels (ImageView) with a row of buttons that the
    /// subclass adds to mButtonChoices. A click on the image runs ImageCommand; overlays that let
    /// the user drag a region set SupportsRoiSelect and take it in SetSelectedRoi.
    /// </summary>
    public abstract class AbstractImageOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private ImageSource mImageSource;

        protected readonly List<ScreenObjectSelectorDisplay> mButtonChoices = new List<ScreenObjectSelectorDisplay>();

        protected AbstractImageOverlayVM(string userInstructions, IDisplayManagerInfo info)
            : base(userInstructions, info)
        {
            this.ImageCommand = new SimpleCommand { ExecuteDelegate = x => this.ImageCommandExecute() };
        }

        public IEnumerable<ScreenObjectSelectorDisplay> ButtonChoices => mButtonChoices;

        public ImageSource ImageSource
        {
            get => mImageSource;
            private set
            {
                mImageSource = value;
                OnPropertyChanged(nameof(this.ImageSource));
            }
        }

        public virtual bool SupportsRoiSelect => false;

        public ICommand ImageCommand { get; }

        protected virtual void ImageCommandExecute()
        {
        }

        /// <summary>
        /// The region the user dragged, in image pixels.
        /// </summary>
        public virtual void SetSelectedRoi(Rectangle roi)
        {
        }

        /// <summary>
        /// Shows the pixels, one 0xRRGGBB value each, row by row.
        /// </summary>
        protected void LoadImageSource(int[] imageData, Size resolution)
        {
            BitmapSource image = BitmapSource.Create(resolution.Width, resolution.Height, 96, 96, PixelFormats.Bgr32, null, imageData, resolution.Width * 4);
            // Frozen, so the view may draw an image made on a worker thread.
            image.Freeze();
            this.ImageSource = image;
        }
    }
}
