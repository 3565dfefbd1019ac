/*
 * Turns a battery into a frozen vertical gradient brush used as a fill level. A missing or
 * disconnected battery gives plain white. Otherwise the top is light gray and the bottom band,
 * whose height is the charge fraction, is colored from red toward green.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.DisplayClasses
{
	public class WcfBatteryToFillBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (ConverterUtils.ValueHasBadBinding(value) || value == null)
				return DependencyProperty.UnsetValue;

			var battery = (WcfBattery)value;

			var brush = new LinearGradientBrush
			{
				StartPoint = new System.Windows.Point(0d, 0d),
				EndPoint = new System.Windows.Point(0d, 1d),
			};

			if (battery == null || battery.BatteryState == BatteryState.Disconnected)
			{
				brush.GradientStops.Add(new GradientStop(Colors.White, 0));
			}
			else
			{
				var todayValue = battery.ChargeCapacity == 0 ? 0 : battery.ChargeLevel / (double)battery.ChargeCapacity;
				var endValue = 1 - todayValue;


				// Each channel is scaled against the larger of the two fractions, so one channel
				// is always 255. For example, charge 75 of 100 gives todayValue 0.75 and endValue
				// 0.25, so green is 1 and red is 0.33, giving the color (84,255,0). The stops are
				// gray from 0 to 0.25, then a hard edge to that color, which fills the rest down
				// to 1. A capacity of 0 gives a fraction of 0, so the brush is gray all the way
				// down.
				var green = todayValue / Math.Max(todayValue, endValue);
				var red = endValue / Math.Max(todayValue, endValue);

				brush.GradientStops.Add(new GradientStop(Colors.LightGray, 0));
				brush.GradientStops.Add(new GradientStop(Colors.LightGray, 1 - todayValue));
				brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, (byte)(255 * red), (byte)(255 * green), 0), 1 - todayValue));
			}
			// Freezing makes the brush read-only, so WPF can share it across threads without
			// tracking changes.
			brush.Freeze();
			return brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
