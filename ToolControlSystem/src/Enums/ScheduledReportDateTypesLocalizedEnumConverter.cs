/*
 * Type converter that localizes ScheduledReportDateTypes values from the EnumStrings resources
 * through ResourceEnumConverter.
 */
using System.Resources;

using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
	public class ScheduledReportDateTypesLocalizedEnumConverter : ResourceEnumConverter
	{
		public ScheduledReportDateTypesLocalizedEnumConverter() : base(typeof(ScheduledReportDateTypes), EnumStrings.ResourceManager)
		{
		}
	}
}
