/*
 * Turns mouse drags on a canvas into a rectangular region selection for an image overlay view
 * model. When that view model does not support region selection, a press runs its image command
 * instead. MouseDown starts a red rectangle at the pointer and captures the mouse. MouseMove
 * resizes the rectangle between the start point and the clamped pointer. MouseUp with the same
 * button passes the rectangle's bounds to the view model and removes it. The fields hold the drag
 * state shared by these three handlers, and any exception is logged and drops the drag.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Common;

namespace ToolControlGUI.Shared.Images
{
	public partial class ImageView : UserControl
    {
        private AbstractImageOverlayVM mViewModel;

        private Rectangle mDragRectangle;
	    private System.Windows.Point mStartPoint;
        private MouseButton mCapturedDownButton;

	    public ImageView()
		{
			InitializeComponent();
		}

	    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
	    {
	        // The view model is read only once, here; until it is set, a press does nothing and no
	        // region can be selected.
	        this.mViewModel = DataContext as AbstractImageOverlayVM;
	    }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mViewModel?.SupportsRoiSelect != true)
                {
                    mViewModel?.ImageCommand.Execute(null);
                    return;
                }

                // A drag is already running, so a press of another button is ignored.
                if (mDragRectangle != null)
                {
                    return;
                }

                mCapturedDownButton = e.ChangedButton;
                Canvas c = sender as Canvas;
                mStartPoint = e.GetPosition(c);
                mDragRectangle = new Rectangle
                {
                    Stroke = Brushes.Red,
                    StrokeThickness = 6,
                    Cursor = Cursors.Cross
                };

                // Clearing first removes the rectangle left from the previous selection.
                c.Children.Clear();
                c.Children.Add(mDragRectangle);

                Canvas.SetLeft(mDragRectangle, mStartPoint.X);
                Canvas.SetTop(mDragRectangle, mStartPoint.Y);

                // Capturing keeps move and up events arriving even when the pointer leaves the
                // canvas.
                c.CaptureMouse();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                mDragRectangle = null;
            }
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mViewModel?.SupportsRoiSelect != true)
                {
                    return;
                }

                // Only releasing the button that started the drag ends it.
                if (e.ChangedButton != mCapturedDownButton)
                {
                    return;
                }

                Canvas c = sender as Canvas;

                c.ReleaseMouseCapture();
                c.Children.Clear();

                if (mDragRectangle != null)
                {
                    // A new Rectangle has NaN size until the first MouseMove sets it, so a click
                    // without movement selects nothing.
                    if (!double.IsNaN(mDragRectangle.Width) && !double.IsNaN(mDragRectangle.Height))
                    {
                        // The casts truncate, for example a left edge at 12.9 becomes 12.
                        mViewModel.SetSelectedRoi(new System.Drawing.Rectangle((int)Canvas.GetLeft(mDragRectangle), (int)Canvas.GetTop(mDragRectangle), (int)mDragRectangle.Width, (int)mDragRectangle.Height));
                    }

                    mDragRectangle = null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                mDragRectangle = null;
            }

        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (mViewModel?.SupportsRoiSelect != true)
                {
                    return;
                }

                if (mDragRectangle == null)
                {
                    return;
                }

                Canvas c = sender as Canvas;
                System.Windows.Point location = e.GetPosition(c);
                double x = location.X;
                double y = location.Y;

                // Clamping keeps the corner within 0 to Width minus 1 and 0 to Height minus 1; if
                // the canvas has no set Width or Height, it is NaN and the upper checks never
                // match.
                if (x < 0)
                {
                    x = 0;
                }

                if (x >= c.Width)
                {
                    x = c.Width - 1;
                }

                if (y < 0)
                {
                    y = 0;
                }

                if (y >= c.Height)
                {
                    y = c.Height - 1;
                }


                // Taking min and max allows dragging in any direction: from start (100, 80) to
                // pointer (40, 120) gives left 40, top 80, width 60, height 40.
                double newX = Math.Min(x, mStartPoint.X);
                double newY = Math.Min(y, mStartPoint.Y);
                double newWidth = Math.Max(x, mStartPoint.X) - newX;
                double newHeight = Math.Max(y, mStartPoint.Y) - newY;

                mDragRectangle.Width = newWidth;
                mDragRectangle.Height = newHeight;

                Canvas.SetLeft(mDragRectangle, newX);
                Canvas.SetTop(mDragRectangle, newY);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                mDragRectangle = null;
            }
        }
    }
}
