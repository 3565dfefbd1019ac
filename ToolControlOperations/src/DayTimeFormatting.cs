/*
 * Formats schedule values for display. It turns a weekday bit mask into the current culture's
 * abbreviated day names and minutes past midnight into a short time string. It also combines both
 * with a report's time zone, attachment type, language and date format into two display strings
 * for a scheduled report.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations
{
	public static class DayTimeFormatting
	{
		public static string DayCodeToString(int dayCode)
		{
			var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			var dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
			var enabledDays = new bool[7];
			for (var i = 0; i < 7; i++)
			{
				// Bit i stands for the DayOfWeek value i, so bit 0 is Sunday and bit 6 is
				// Saturday; for example 34 (bits 1 and 5) enables Monday and Friday, and bits
				// above 6 are ignored.
				var badexp = 1 << i;
				enabledDays[i] = (dayCode & badexp) != 0;
			}

			var builder = new StringBuilder();
			// The walk starts at the culture's first day and wraps from Saturday to Sunday, so the
			// order follows the local week; with a Monday-first culture, 65 (Sunday plus Saturday)
			// gives "Sat Sun ".
			for (var i = 0; i < 7; i++)
			{
				if (enabledDays[(int) firstDay])
					builder.AppendFormat("{0} ", dayNames[(int) firstDay]);
				firstDay++;
				if (firstDay > DayOfWeek.Saturday)
					firstDay = DayOfWeek.Sunday;
			}

			// Each name is followed by a space, so a non-empty result ends with one and a code of
			// 0 gives an empty string.
			return builder.ToString();
		}

		public static string TimeToString(int timeMinutes)
		{
			// Only the Hours and Minutes components are used, so whole days are dropped: 1500
			// minutes is one day and one hour and formats as 1:00 in the culture's short time
			// pattern.
			var timeOfDay = new TimeSpan(0, timeMinutes, 0);
			return new DateTime(1, 1, 1, timeOfDay.Hours, timeOfDay.Minutes, 0).ToShortTimeString();
		}

		public static void InitScheduledReportTimeDisplay(WcfScheduledReport report, out string timePretty, out string formatPretty)
		{
			var timeOfDay = TimeSpan.FromMinutes(report.TimeOfDayMinutes);
			// A day of week takes precedence over a day of month, a day of month of -1 means the
			// last day, and a report with neither set throws.
			var date = report.DayOfWeek != null
				? DayCodeToString(report.DayOfWeek.Value)
				: report.DayOfMonth != null
					? report.DayOfMonth.Value == -1
						? EnumStrings.ScheduledReportDateTypes_LastDayOfMonth
						: string.Format("{0} {1}", EnumStrings.ScheduledReportDateTypes_DayOfMonth, report.DayOfMonth)
					: throw new NotImplementedException();
			// FindSystemTimeZoneById throws if the report's zone id is not known to this machine.
			timePretty = string.Format("{0} {1} {2}",
				date,
				new DateTime(1, 1, 1, timeOfDay.Hours, timeOfDay.Minutes, 0).ToShortTimeString(),
				TimeZoneInfo.FindSystemTimeZoneById(report.TimeZoneId).StandardName);
			var converter = TypeDescriptor.GetConverter(typeof(Languages));
			formatPretty = string.Format("{0}, {1} {2}",
				report.AttachmentType.GetLocalized(),
				converter.ConvertToString(null, CultureInfo.CurrentUICulture, report.Language),
				report.DateTimeFormat);
		}
	}
}
