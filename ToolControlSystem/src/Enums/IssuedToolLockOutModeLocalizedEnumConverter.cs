/*
 * Type converter that localizes IssuedToolLockOutMode values from the EnumStrings resource manager
 * through ResourceEnumConverter.
 */
using System.Linq.Expressions;
using System.Resources;

using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
	internal class IssuedToolLockOutModeLocalizedEnumConverter : ResourceEnumConverter
	{
		public IssuedToolLockOutModeLocalizedEnumConverter() : base(typeof(IssuedToolLockOutMode), EnumStrings.ResourceManager)
		{
		}
	}
}
