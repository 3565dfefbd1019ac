/*
 * Keeps an outlined rectangle horizontally in view by panning the image canvas. When the rectangle
 * loads, its Canvas.Left and Width are watched through dependency property descriptors, and every
 * change recomputes the translate transform's X. The same handlers are removed on unload. Vertical
 * position is never adjusted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// Interaction logic for PickPocketFromReturnCandidatesView.xaml
    /// </summary>
    public partial class PickPocketFromReturnCandidatesView : UserControl
    {
        /// <summary>
        /// Kept so that Unloaded removes the same handlers that Loaded added.
        /// </summary>
        private DependencyPropertyDescriptor mDescriptorLeft;
        private DependencyPropertyDescriptor mDescriptorWidth;

        public PickPocketFromReturnCandidatesView()
        {
            InitializeComponent();
        }

        private void OutlineRect_Loaded(object sender, RoutedEventArgs e)
        {
            mDescriptorLeft = DependencyPropertyDescriptor.FromProperty(Canvas.LeftProperty, typeof(Rectangle));
            mDescriptorLeft.AddValueChanged(sender, OnRectangleLocatingPropertyChanged);

            mDescriptorWidth = DependencyPropertyDescriptor.FromProperty(FrameworkElement.WidthProperty, typeof(Rectangle));
            mDescriptorWidth.AddValueChanged(sender, OnRectangleLocatingPropertyChanged);

            AdjustCanvasOffsetToKeepRoiInView();
        }

        private void OutlineRect_UnLoaded(object sender, RoutedEventArgs e)
        {
            mDescriptorLeft.RemoveValueChanged(sender, OnRectangleLocatingPropertyChanged);
            mDescriptorWidth.RemoveValueChanged(sender, OnRectangleLocatingPropertyChanged);
        }

        private void AdjustCanvasOffsetToKeepRoiInView()
        {
            /// Ensure the region of interest is always in view
            double canvasToBorderRatio = ImageCanvas.ActualWidth / ImageBorder.ActualWidth;
            double canvasToBorderHeightRatio = ImageCanvas.ActualHeight / ImageBorder.ActualHeight;
            // When the canvas is relatively wider than the border, the height ratio sets the
            // scale. The border then shows canvasWidthInBorder canvas units, and the rest has to
            // be panned; otherwise the whole width is visible and the offset resets to 0.
            if (canvasToBorderRatio >= canvasToBorderHeightRatio)
            {
                double canvasWidthInBorder = ImageBorder.ActualWidth * canvasToBorderHeightRatio;
                // Centres the rectangle, then clamps the offset to [visible width − canvas width,
                // 0]. For example, a 2000×1000 canvas in a 500×500 border gives ratios 4 and 2 and
                // a visible width of 1000. A rectangle at Left 1500 with Width 200 then gives 500
                // − 1600 = −1100, which is clamped to 1000 − 2000 = −1000.
                double maximumHorizontalPosition = (canvasWidthInBorder / 2.0) - ((double)mDescriptorLeft.GetValue(OutlineRect) + OutlineRect.Width / 2);

                // Keep the Canvas from showing the left boundary of the image
                if (maximumHorizontalPosition > 0.0)
                {
                    maximumHorizontalPosition = 0.0;
                }
                else if (maximumHorizontalPosition < canvasWidthInBorder - ImageCanvas.ActualWidth)
                {
                    maximumHorizontalPosition = canvasWidthInBorder - ImageCanvas.ActualWidth;
                }

                CanvasTranslateTransform.X = maximumHorizontalPosition;
            }
            else 
            {
                // Stop panning and go back to 0
                CanvasTranslateTransform.X = 0.0;
            }                
       }

        private object mLockObject = new Object();

        /// <summary>
        /// The lock lets only one recomputation run at a time.
        /// </summary>
        private void OnRectangleLocatingPropertyChanged(object sender, EventArgs e)
        {
            lock (mLockObject)
            {
                AdjustCanvasOffsetToKeepRoiInView();
            }
        }
    }
}
