/*
 * A UserControl that shows an image on a canvas. The user zooms with the wheel, pans by dragging
 * with the left button and resets the view with the right button. Zoom and pan are kept in the
 * ScaleFactor, TranslateX and TranslateY dependency properties so they can be bound. The control
 * also maps a region-of-interest rectangle from image pixels to canvas coordinates. It recomputes
 * this whenever RoiOutline changes or the border resizes, and publishes it through PropertyChanged
 * because it is a plain property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace ToolControlGUI.WpfResources
{
    /// <summary>
    /// Interaction logic for ZoomBorder.xaml
    /// </summary>
    public partial class ZoomBorder : UserControl, INotifyPropertyChanged
    {
        #region DEPENDENCY PROPERTIES
        public static readonly DependencyProperty ScaleFactorProperty =
        DependencyProperty.Register("ScaleFactor", typeof(double), typeof(ZoomBorder), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TranslateXProperty =
            DependencyProperty.Register("TranslateX", typeof(double), typeof(ZoomBorder), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TranslateYProperty =
            DependencyProperty.Register("TranslateY", typeof(double), typeof(ZoomBorder), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ZoomBorder), new UIPropertyMetadata(null));
        /// <summary>
        /// Changing RoiOutline runs OnRoiOutlineChanged, which rebuilds ScaledRoiOutline.
        /// </summary>
        public static readonly DependencyProperty RoiOutlineProperty =
        DependencyProperty.Register("RoiOutline", typeof(Rectangle), typeof(ZoomBorder), new UIPropertyMetadata(new PropertyChangedCallback(OnRoiOutlineChanged)));
        public static readonly DependencyProperty ShowRoiProperty =
        DependencyProperty.Register("ShowRoi", typeof(Boolean), typeof(ZoomBorder), new UIPropertyMetadata(null));
        #endregion

        #region FIELDS
        /// <summary>
        /// Pan state captured at the left-button press: mOrigin is the translation at that moment,
        /// and mStart is the mouse position relative to this control.
        /// </summary>
        Point mOrigin;
        Point mStart;
        /// <summary>
        /// Starts as an empty rectangle and stays that way until SetScaledRoi runs with an image
        /// source set.
        /// </summary>
        private Rectangle mScaledRoiOutline = new Rectangle(0, 0, 0, 0);
        #endregion

        #region CONSTRUCTOR

        public ZoomBorder()
        {
            // Identity transform: no zoom and no offset, the same values the right-click handler
            // restores.
            this.ScaleFactor = 1;
            this.TranslateX = 0;
            this.TranslateY = 0;
            this.InitializeComponent();

        }

        #endregion

        #region PROPERTIES

        static void OnRoiOutlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomBorder)d).SetScaledRoi();
        }

        public double ScaleFactor
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }
        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }
        public double TranslateY
        {
            get { return (double)GetValue(TranslateYProperty); }
            set { SetValue(TranslateYProperty, value); }
        }
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public Rectangle RoiOutline
        {
            get { return (Rectangle)GetValue(RoiOutlineProperty); }
            set { SetValue(RoiOutlineProperty, value); }
        }
        public Boolean ShowRoi
        {
            get { return (Boolean)GetValue(ShowRoiProperty); }
            set { SetValue(ShowRoiProperty, value); }
        }

        /// <summary>
        /// Maps RoiOutline from source-image pixels to canvas coordinates, assuming the image is
        /// scaled uniformly to fit and centred in the canvas. With no source set it does nothing
        /// and keeps the previous value.
        /// </summary>
        private void SetScaledRoi()
        {
            if (this.TheImage.Source != null)
            {
                double xFactor = this.TheCanvas.ActualWidth / this.TheImage.Source.Width;
                double yFactor = this.TheCanvas.ActualHeight / this.TheImage.Source.Height;
                // Half of the unused canvas space on each axis is the margin on one side of the
                // centred image.
                var offsetWidth = (this.TheCanvas.ActualWidth - this.TheImage.ActualWidth)/2;
                var offsetHight = (this.TheCanvas.ActualHeight - this.TheImage.ActualHeight)/2;
                // The smaller ratio is the uniform fit scale. Example: canvas 800x600 and source
                // 1600x1000 give 0.5 and 0.6, so the scale is 0.5. With the image at 800x500 the
                // offsets are 0 and 50, and ROI (100,200,400,300) becomes (50,150,200,150).
                var maxFactor = Math.Min(xFactor, yFactor);

                var roi = this.RoiOutline;
                // Results are truncated to int because System.Drawing.Rectangle holds integers.
                this.ScaledRoiOutline = new Rectangle(
                    (int)(roi.Left * maxFactor + offsetWidth),
                    (int)(roi.Top * maxFactor  + offsetHight),
                    (int)(roi.Width * maxFactor),
                    (int)(roi.Height * maxFactor));
            }
        }

        /// <summary>
        /// A plain CLR property that raises PropertyChanged so bindings see updates; the setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public Rectangle ScaledRoiOutline
        {
            get
            {
                return this.mScaledRoiOutline;
            }
            set
            {
                this.mScaledRoiOutline = value;
                this.OnPropertyChanged();
            }
        }

        #endregion

        #region HANDLERS
        /// <summary>
        /// A right-click restores no zoom and no pan.
        /// </summary>
        private void Border_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ScaleFactor = 1;
            this.TranslateX = 0;
            this.TranslateY = 0;
        }
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // From
            // https://wpf-tutorial.com/touch-input/zooming-and-panning/

            double zoomSpeed = e.Delta > 0 ? 0.2 : -0.2;

            // Scrolling down is ignored once the scale is at or below 1, so zooming out stops
            // there.
            if (e.Delta <= 0 && ScaleFactor <= 1.0)
                return;

            // Calculate new scale and translate transform:
            Point mousePos = e.GetPosition(TheCanvas);
            // The target is where the canvas point under the mouse currently lands after scale and
            // translate. Solving for the translation after the scale changes keeps that point
            // under the cursor. Example: mouse (100,50) at scale 1 with no translation gives
            // target (100,50), so at scale s the translation becomes (100-100s, 50-50s).
            var targetX = (mousePos.X * this.ScaleFactor + this.TranslateX);
            var targetY = (mousePos.Y * this.ScaleFactor + this.TranslateY);
            this.ScaleFactor += zoomSpeed;
            this.ScaleFactor += zoomSpeed;
            this.TranslateX = targetX - mousePos.X * this.ScaleFactor;
            this.TranslateY = targetY - mousePos.Y * this.ScaleFactor;

        }
        /// <summary>
        /// While the canvas holds capture, the translation follows the mouse's displacement from
        /// the press point. Example: start (100,100), origin (10,0) and mouse (130,90) give delta
        /// (-30,10) and translation (40,-10).
        /// </summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.TheCanvas.IsMouseCaptured)
            {
                Vector delta = mStart - e.GetPosition(this);
                this.TranslateX = mOrigin.X - delta.X;
                this.TranslateY = mOrigin.Y - delta.Y;

            }
        }
        /// <summary>
        /// Releasing capture ends the drag, so MouseMove stops panning; the default cursor comes
        /// back.
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.TheCanvas.IsMouseCaptured)
            {
                this.TheCanvas.ReleaseMouseCapture();
                this.Cursor = null;
            }
        }
        /// <summary>
        /// Capturing keeps MouseMove arriving even when the pointer leaves the canvas. The guard
        /// stops a second press from resetting the start point mid-drag.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.TheCanvas.IsMouseCaptured)
            {
                this.mStart = e.GetPosition(this);
                this.mOrigin = new Point(this.TranslateX, this.TranslateY);
                this.Cursor = Cursors.Hand;
                this.TheCanvas.CaptureMouse();
            }
        }
        /// <summary>
        /// Canvas and image sizes follow the border, so the scaled ROI is recomputed to stay
        /// aligned with the image.
        /// </summary>
        private void TheBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SetScaledRoi();
        }
        #endregion

        #region NOTIFY PROPERTY CHANGED
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so ScaledRoiOutline's setter
        /// reports "ScaledRoiOutline".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
