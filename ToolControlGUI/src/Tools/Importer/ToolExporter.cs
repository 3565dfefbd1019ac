/*
 * Writes tool displays to a UTF-8 CSV file with one column for each ToolImportMappableFields
 * value. The header row holds the enum names, so the file lines up with the import field mapping.
 * GetColumnString produces each cell, and FormatStringForCsv formats it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Tools.ParentChild;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Importer
{
	public class ToolExporter
	{
		public static void ExportToCsv(string filePath, List<AbstractToolDisplay> toolDisplays, int? topLevelKitId)
		{
			// Enum.GetValues orders the columns by the enum's underlying values, and every row
			// uses the same order.
			List<ToolImportMappableFields> headers = Enum.GetValues(typeof(ToolImportMappableFields)).Cast<ToolImportMappableFields>().ToList();
			TypeConverter issueBehaviorConverter = TypeDescriptor.GetConverter(typeof(IssueBehavior));
			// File.Create replaces any existing file at the path.
			using (var fs = File.Create(filePath))
			using (var sw = new StreamWriter(fs, Encoding.UTF8))
			{
				sw.WriteLine(string.Join(",", headers.Select(ch => ch.ToString().FormatStringForCsv()).ToArray()));
				foreach (var tool in toolDisplays)
				{
					sw.WriteLine(string.Join(",", headers.Select(c => GetColumnString(c, tool, issueBehaviorConverter, topLevelKitId).FormatStringForCsv()).ToArray()));
				}
				sw.Close();
			}
		}

		private static string GetColumnString(ToolImportMappableFields field, AbstractToolDisplay toolDisplay, TypeConverter issueBehaviorConverter, int? topLevelKitId)
		{
			switch (field)
			{
				case ToolImportMappableFields.CustomerID:
					return toolDisplay.ToolInfo.CustomerID;
				case ToolImportMappableFields.Description:
					return toolDisplay.MasterTool.Description;
				case ToolImportMappableFields.IssueBehavior:
					// The converter uses the current UI culture to produce the issue behavior's
					// display text.
					return issueBehaviorConverter.ConvertToString(null, CultureInfo.CurrentUICulture, toolDisplay.MasterTool.IssueBehavior);
				case ToolImportMappableFields.Location:
					// A child takes its location from LocationGeneric's display name, or null when
					// none is set.
					if (toolDisplay is ChildDisplay child)
					{
						return child.LocationGeneric?.DisplayName;
					}
					return toolDisplay.LocationInfo;
				case ToolImportMappableFields.ParentKey:
					// The tool's own id is written as its parent key, so children that export
					// their parent id as ParentReference match it on import.
					return toolDisplay.ToolInfo.ID.ToString();
				case ToolImportMappableFields.ParentReference:
					// Children of the top-level kit get a blank reference, so they attach to it on
					// import. Example: topLevelKitId 5 and ParentToolID 5 give ""; ParentToolID 7
					// gives "7"; no parent gives "".
					return (topLevelKitId == null || topLevelKitId != toolDisplay.ToolInfo.ParentToolID) ?
						(toolDisplay.ToolInfo.ParentToolID == null ? String.Empty : toolDisplay.ToolInfo.ParentToolID.Value.ToString()) :
						String.Empty;
				case ToolImportMappableFields.PartNumber:
					return toolDisplay.MasterTool.PartNumber;
				case ToolImportMappableFields.Quantity:
					return toolDisplay.ToolInfo.Quantity.ToString();
				case ToolImportMappableFields.SerialNumber:
					return toolDisplay.ToolInfo.SerialNumber;
				case ToolImportMappableFields.Tag:
					return toolDisplay.ToolInfo.Tag;
				case ToolImportMappableFields.Units:
					return toolDisplay.IssueUnit?.DisplayName;
				case ToolImportMappableFields.UserDefinedField01:
					return toolDisplay.ToolInfo.User01;
				case ToolImportMappableFields.UserDefinedField02:
					return toolDisplay.ToolInfo.User02;
			}
			// Reached for any enum value without a case above, which stops the export.
			throw new NotSupportedException(field.ToString());
		}
	}

}
