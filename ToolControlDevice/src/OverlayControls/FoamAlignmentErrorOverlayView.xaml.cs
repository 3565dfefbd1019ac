/*
 * When the control loads, sets the zoom slider's range from the laid-out sizes and starts the
 * slider fully zoomed out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice.OverlayControls;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.OverlayControls
{
    public partial class FoamAlignmentErrorOverlayView : UserControl
    {
         public FoamAlignmentErrorOverlayView()
         {
             InitializeComponent();
         }

         private void OnControlLoaded(object sender, RoutedEventArgs e)
         {
             // The minimum is the largest scale at which the whole canvas fits the border: a
             // border of 800×600 and a canvas of 1600×1200 give min(0.5, 0.5) = 0.5. The maximum
             // fits the target rectangle the same way, so a 200×100 target gives min(4, 6) = 4.
             ZoomSlider.Minimum = Math.Min(FoamImageBorder.ActualWidth / FoamImageCanvas.Width, FoamImageBorder.ActualHeight / FoamImageCanvas.Height);
             ZoomSlider.Maximum = Math.Min(FoamImageBorder.ActualWidth / TargetRectangle.Width, FoamImageBorder.ActualHeight / TargetRectangle.Height);
             ZoomSlider.Value = ZoomSlider.Minimum;
         }
    }
}
