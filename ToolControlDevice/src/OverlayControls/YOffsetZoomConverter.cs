/*
 * Vertical counterpart of the X offset converter, using heights and Y instead of widths and X. It
 * blends from centring the whole canvas at the base scale to centring the outline at maximum zoom.
 * Values arrive as outline, border, canvas, scale factor, maximum zoom and current zoom.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.OverlayControls
{
    public class YOffsetZoomConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or unresolved binding in any slot returns 0.0 before any cast runs.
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

            // Integer division truncates odd heights, so a height of 101 adds 50.
            int foamTargetCenter = (foamTargetOutline.Height / 2) + foamTargetOutline.Y;
            double borderHalfHeight = parentBorder.ActualHeight / 2;

            double baseOffsetToImageEdge = ((parentBorder.ActualHeight / (scaleFactor * 2.0)) - (foamTargetCanvas.Height / 2.0));
            double totalOffset = (foamTargetCenter + baseOffsetToImageEdge) * scaleFactor;

            double minimumZoom = maxZoomThreshold - scaleFactor;
            double gradient;
            double offset;
            // When the base scale equals maximum zoom, the divisions below would fail, so gradient
            // 0 and offset 1 keep the whole-canvas position.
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

            // Example: border 600, canvas 1200, scale 0.5, maximum 4 and a target at Y 500 with
            // height 100 give centre 550 and totalOffset 275. Zoom 0.5 returns 275/0.5 − 550 = 0,
            // and zoom 4 returns 300/4 − 550 = −475, so (550 − 475) × 4 = 300.
            double fixedPointOffset = (offset * totalOffset) + (gradient * borderHalfHeight);

            return (fixedPointOffset / currentZoom) - foamTargetCenter;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
