/*
 * Multi-binding converter that computes a horizontal offset. The offset moves linearly in zoom
 * from showing the whole canvas at the base scale to centring the target outline at maximum zoom.
 * Values are read in order: outline rectangle, border, canvas, scale factor, maximum zoom, current
 * zoom.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.OverlayControls
{
    public class XOffsetZoomConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any null or unresolved binding yields 0.0 instead of a cast error.
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] == null || ConverterUtils.ValueHasBadBinding(values[i]))
                {
                    return 0.0;
                }
            }

            System.Drawing.Rectangle foamTargetOutline = (System.Drawing.Rectangle)values[0];
            Border parentBorder = (Border)values[1];
            Canvas foamTargetCanvas = (Canvas)values[2];
            double scaleFactor = (double)values[3];
            double maxZoomThreshold = (double)values[4];
            double currentZoom = (double)values[5];

            // Integer division, so a width of 201 contributes a half of 100.
            int foamTargetCenter = (foamTargetOutline.Width / 2) + foamTargetOutline.X;
            double borderHalfWidth = parentBorder.ActualWidth / 2;

            double baseOffsetToImageEdge = ((parentBorder.ActualWidth / (scaleFactor * 2.0)) - (foamTargetCanvas.Width / 2.0));
            double totalOffset = (foamTargetCenter + baseOffsetToImageEdge) * scaleFactor;

            double minimumZoom = maxZoomThreshold - scaleFactor;
            double gradient;
            double offset;
            // An equal base scale and maximum zoom would divide by zero, so the whole-canvas
            // offset is used at every zoom.
            if (minimumZoom == 0.0)
            {
                gradient = 0.0;
                offset = 1.0;
            }
            else
            {
                gradient = (currentZoom - scaleFactor) / (maxZoomThreshold - scaleFactor);
                offset = (maxZoomThreshold - currentZoom) / (maxZoomThreshold - scaleFactor);
            }

            // Example: border 800, canvas 1600, scale 0.5, maximum 4 and target centre 800 give
            // totalOffset 400, so zoom 0.5 returns 400/0.5 − 800 = 0. At zoom 4 this becomes the
            // half width 400, and the result is 400/4 − 800 = −700, so (800 − 700) × 4 = 400.
            double fixedPointOffset = (offset * totalOffset) + (gradient * borderHalfWidth);

            return (fixedPointOffset / currentZoom) - foamTargetCenter;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
