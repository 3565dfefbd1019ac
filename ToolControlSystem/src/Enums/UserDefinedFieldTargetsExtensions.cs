/*
 * Gives, for a user-defined field target, a short table prefix and the object-type name shown to
 * users. Only MasterTool and Tool are handled.
 */
using System;
using System.Linq.Expressions;
using System.Resources;

using Common;

using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
	public static class UserDefinedFieldTargetsExtensions
	{
		public static string GetUdfTargetTablePrefix(this UserDefinedFieldTargets targetTable)
		{
			switch (targetTable)
			{
				case UserDefinedFieldTargets.MasterTool:
					// MasterTool maps to the prefix "mt" and Tool maps to "t".
					return "mt";

				case UserDefinedFieldTargets.Tool:
					return "t";
			}

			// Both methods throw NotImplementedException with the target's name for any value
			// other than MasterTool or Tool.
			throw new NotImplementedException(targetTable.ToString());
		}

		public static string GetUserFacingObjectTypeName(this UserDefinedFieldTargets targetTable)
		{
			switch (targetTable)
			{
				case UserDefinedFieldTargets.MasterTool:
					// The user-facing names come from the GUIStrings properties rather than from
					// the enum member names.
					return GUIStrings.MasterTool;

				case UserDefinedFieldTargets.Tool:
					return GUIStrings.Tool;
			}

			throw new NotImplementedException(targetTable.ToString());
		}
	}
}
