/*
 * Imports employees from a spreadsheet table chosen through the base importer's file dialog, which
 * the constructor opens at once. The mappable fields are listed by localized name, sorted
 * alphabetically. ExecuteImport turns each row from the chosen starting row into an employee
 * update at the given home location. It then checks that the GUI type allows spreadsheet import
 * and sends the whole batch through EmployeeGuiUpdates in one service call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeImporter : AbstractImporter
	{

		/// <summary>
		/// Each value is cast to int as the NameId id that mapped columns are matched against in
		/// GetOptionalStringField.
		/// </summary>
		private enum EmployeeImportMappableFields
		{
			LastName,
			FirstName,
			MInitial,
			Title,
			CustomerId,
			UserName,
			Email,
			Badge
		}

		public override List<NameId> Fields { get; protected set; }

		public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.Import_SelectHeaderRowView;

		public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.Import_HeaderChoiceChanged;

		public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.Import_EmployeeExecuteImport;

		public override string DisplayName { get; } = GUIStrings.Employee;

		/// <summary>
		/// Set once by the caller and applied to every imported employee.
		/// </summary>
		private int mHomeLocationId;

		public EmployeeImporter(IDisplayManagerInfo info, int homeLocationId)
			: base(info)
		{
			mHomeLocationId = homeLocationId;
			Fields = new List<NameId>
			{
				new NameId((int) EmployeeImportMappableFields.LastName, GUIStrings.LastName),
				new NameId((int) EmployeeImportMappableFields.FirstName, GUIStrings.FirstName),
				new NameId((int) EmployeeImportMappableFields.MInitial, GUIStrings.MInitial),
				new NameId((int) EmployeeImportMappableFields.Title, GUIStrings.Title),
				new NameId((int) EmployeeImportMappableFields.CustomerId, GUIStrings.CustomerId),
				new NameId((int) EmployeeImportMappableFields.UserName, GUIStrings.UserName),
				new NameId((int) EmployeeImportMappableFields.Email, GUIStrings.Email),
				new NameId((int) EmployeeImportMappableFields.Badge, GUIStrings.Badge),
			}.OrderBy(f => f.DisplayName).ToList();
			// Called from the constructor after Fields is filled, so creating an importer starts
			// the import flow.
			LaunchFileDialog();
		}

		protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
		{
			List<DataRow> rows = new List<DataRow>();
			// Rows before startingRow are skipped, e.g. a header at index 0 with startingRow 1. A
			// startingRow at or beyond Rows.Count yields an empty batch.
			for (int row = startingRow; row < table.Rows.Count; row++)
			{
				rows.Add(table.Rows[row]);
			}
			List<WcfEmployeeUpdate> updates = new List<WcfEmployeeUpdate>();
			foreach (DataRow dataRow in rows)
			{
				try
				{
					updates.Add(
						new WcfEmployeeUpdate
						{
							Employee =
								new WcfEmployee
								{
									HomeLocationId = mHomeLocationId,
									Badge = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.Badge),
									CustomerId = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.CustomerId),
									Email = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.Email),
									FirstName = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.FirstName),
									LastName = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.LastName),
									MiddleInitial = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.MInitial),
									Title = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.Title),
									UserName = GetOptionalStringField(dataRow, mappedColumns, EmployeeImportMappableFields.UserName),
								}
						});
				}
				catch (ToolControlException e)
				{
					// The row number is 1-based, e.g. table index 4 reports row 5. Rethrowing
					// means one bad row aborts the whole import before anything is sent.
					e.Condition.Details += string.Format("({0}: {1})", GUIStrings.Row, table.Rows.IndexOf(dataRow) + 1);
					throw;
				}
			}

			// This check comes after all rows are built, so row errors are reported before an
			// unsupported GUI type.
			if (!mInfo.GuiType.SupportsEmployeeSpreadsheetImport())
			{
				throw new ToolControlException(new ConditionInfo(ConditionCodes.UnsupportedGuiType, ConditionLocations.EmployeeImportExecute, mInfo.GuiType.ToString()), null);
			}

			new EmployeeGuiUpdates(updates).Execute(mInfo);
		}

		private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, EmployeeImportMappableFields field, string defaultValue = null)
		{
			// Converts the enum to the int id used by the base lookup.
			return base.GetOptionalStringField(row, mappedColumns, (int) field, defaultValue);
		}

	}
}
