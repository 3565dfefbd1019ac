/*
 * Converter that localizes values of whatever enum type it is given at construction, reading their
 * names from the EnumStrings resource manager.
 */
using System;
using System.Linq.Expressions;
using System.Resources;

using Common;

using ToolControlSystem.LocalizedText;

using static ToolControlSystem.Enums.LanguagesExtensions;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
	public class LocalizedEnumConverter : ResourceEnumConverter
	{
		public LocalizedEnumConverter(Type type) : base(type, EnumStrings.ResourceManager) { }
	}
}
