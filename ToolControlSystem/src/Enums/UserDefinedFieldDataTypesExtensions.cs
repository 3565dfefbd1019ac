/*
 * Maps a user-defined field's data type to the report header kind for that column. Integer,
 * Decimal, Date, Text and Boolean each map to their own UserDefined header.
 */
using System;
using System.Linq.Expressions;
using System.Resources;

using Common;

using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
	public static class UserDefinedFieldDataTypesExtensions
	{
		public static ReportHeadersEnum GetReportHeaderType(this UserDefinedFieldDataTypes targetType)
		{
			switch (targetType)
			{
				case UserDefinedFieldDataTypes.Integer:
					return ReportHeadersEnum.UserDefinedInt;

				case UserDefinedFieldDataTypes.Decimal:
					return ReportHeadersEnum.UserDefinedDecimal;

				case UserDefinedFieldDataTypes.Date:
					return ReportHeadersEnum.UserDefinedDate;

				case UserDefinedFieldDataTypes.Text:
					return ReportHeadersEnum.UserDefinedString;

				case UserDefinedFieldDataTypes.Boolean:
					return ReportHeadersEnum.UserDefinedBool;
			}

			// Any other data type value, including an undefined integer cast to the enum, throws
			// NotImplementedException with its name.
			throw new NotImplementedException(targetType.ToString());
		}
	}
}
