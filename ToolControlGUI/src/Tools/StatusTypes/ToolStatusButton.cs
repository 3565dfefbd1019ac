/*
 * Defines two WPF attached properties, an int status id and a Brush, each with the static Get and
 * Set pair that WPF looks for, so XAML can set them on any element. No metadata is registered, so
 * an element that never sets them reads 0 and null.
 */
using System.Windows;
using System.Windows.Media;

namespace ToolControlGUI.Tools.StatusTypes
{
    public class ToolStatusButton
    {
        public static readonly DependencyProperty StatusIdTargetProperty =
            DependencyProperty.RegisterAttached("StatusIdTarget", typeof(int), typeof(ToolStatusButton));

        public static int GetStatusIdTarget(DependencyObject obj)
        {
            return (int)obj.GetValue(StatusIdTargetProperty);
        }

        public static void SetStatusIdTarget(DependencyObject obj, int value)
        {
            obj.SetValue(StatusIdTargetProperty, value);
        }

        public static readonly DependencyProperty MatchBackgroundBrushProperty =
            DependencyProperty.RegisterAttached("MatchBackgroundBrush", typeof(Brush), typeof(ToolStatusButton));

        public static Brush GetMatchBackgroundBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(MatchBackgroundBrushProperty);
        }

        public static void SetMatchBackgroundBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(MatchBackgroundBrushProperty, value);
        }
    }
}
