/*
 * Reads the required part number from each row. When that cell is blank, it offers the user the
 * alternate part number columns that hold a value in that row. Restart stores the mapped columns
 * and clears any remembered choice. An alternate picked with "apply to all" is then used for later
 * rows without prompting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
	internal class PartNumberGetter : AbstractToolImporterGetter
	{
		private NameId[] mMappedColumns;
		private int mColumnIndex;
		/// <summary>
		/// Column chosen with "apply to all"; null until the user makes that choice or after
		/// Restart.
		/// </summary>
		private int? mAlternateColumnIndex;

		public PartNumberGetter(IDisplayManagerInfo info) : base(info)
		{ }

		public void Restart(NameId[] mappedColumns)
		{
			mMappedColumns = mappedColumns;
			mColumnIndex = FindMappedColumn(ToolImportMappableFields.PartNumber, mappedColumns);
			mAlternateColumnIndex = null;
		}

		public string GetPartNumber(DataRow row)
		{
			// PartNumberAlternateHandler is passed along to supply a value from an alternate
			// column.
			return GetRequiredStringField(row, mColumnIndex, FieldTypes.PartNumber, ConditionLocations.ToolsImporterGetPartNumber_9008_8, (r) => PartNumberAlternateHandler(r));
		}

		private string PartNumberAlternateHandler(DataRow row)
		{
			int selectionId;
			// A remembered column skips both prompts, even if that column is blank in this row.
			int? selectedColumn = mAlternateColumnIndex;
			if (selectedColumn == null)
			{
				var nameIds = new List<NameId>();
				// The index into mMappedColumns is also the row's column index, so i reads the
				// matching cell.
				for (var i = 0; i < mMappedColumns.Length; i++)
				{
					var item = mMappedColumns[i];
					if (item != null && ((ToolImportMappableFields)item.Id).IsPartNumberAlternate())
					{
						var val = row.GetString(i);
						if (!String.IsNullOrWhiteSpace(val))
						{
							nameIds.Add(new NameId(i, GUIStrings.Alternate + ": " + mMappedColumns[i].DisplayName + Environment.NewLine + val));
						}
					}
				}
				// With no non-blank alternates, there is nothing to offer and null is returned
				// without prompting.
				if (nameIds.Count == 0)
				{
					return null;
				}

				// Set by the chosen button; dismissing the dialog throws before it is used.
				selectionId = -1;
				CreatePromptAndWaitForResult($"{GUIStrings.PartNumber}: {EnumStrings.ValidationErrorTypes_FieldCannotBeBlank}" + Environment.NewLine + $" - {GUIStrings.SelectAlternate}",
					nameIds.Select(s => (s.DisplayName, (Action)(() =>
					{
						selectionId = s.Id;
					}))).ToList(), ConditionLocations.ToolsImporterGetPartNumber_9004_8);

				// The second prompt asks whether the chosen column applies to every later row or
				// only this one.
				CreatePromptAndWaitForResult($"{GUIStrings.PartNumber} ({GUIStrings.Alternate}) = {mMappedColumns[selectionId].DisplayName}",
					new List<(string, Action)> {
					(GUIStrings.ApplyToAll, () =>
					{
						mAlternateColumnIndex = selectionId;
						selectedColumn = selectionId;
					}),
					(GUIStrings.SingleItem, () =>
					{
						selectedColumn = selectionId;
					}), }, ConditionLocations.ToolsImporterGetPartNumber_9004_8);
			}
			if (selectedColumn != null)
			{
				// Example: the part number cell is blank and the user picks the alternate in
				// column 3, so that row's column 3 value is returned.
				return row.GetString(selectedColumn.Value);
			}
			return null;
		}
	}
}
