/*
 * Turns a row's quantity cell into a tool quantity and an inspection quantity, depending on issue
 * behavior. Durable tools get a whole count with an inspection quantity of 1. Other tools get a
 * quantity of 1, with the cell value as the inspection quantity. Restart must run before each pass
 * to find the column and clear the remembered answer for blank cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
	internal class QuantityGetter : AbstractToolImporterGetter
	{
		private int mColumnIndex;
		/// <summary>
		/// Set once the user accepts treating a blank cell as one, so later blank cells become 1
		/// without asking.
		/// </summary>
		private bool mSetBlankQtyToOne;

		public QuantityGetter(IDisplayManagerInfo info) : base(info)
		{ }

		public void Restart(NameId[] mappedColumns)
		{
			mSetBlankQtyToOne = false;
			mColumnIndex = FindMappedColumn(ToolImportMappableFields.Quantity, mappedColumns);
		}

		public (int Quantity, decimal InsQty) GetQuantity(DataRow row, IssueBehavior issueBehavior, string tag)
		{
			decimal qty = -1;
			// An unmapped column means a quantity of 1, with no validation.
			if (mColumnIndex < 0)
			{
				qty = 1;
			}
			else
			{
				var valQty = row[mColumnIndex];
				ValidationError error = null;

				if (Convert.IsDBNull(valQty))
				{
					if (mSetBlankQtyToOne)
					{
						qty = 1;
					}
					else
					{
						// Cancel throws inside the dialog action; the prompt helper records this
						// and rethrows it on this thread.
						CreatePromptAndWaitForResult($"{GUIStrings.Quantity}: {GUIStrings.CannotBeBlank}",
							new List<(string, Action)> { (GUIStrings.BlankQuantityAssumeOne, () => { qty = 1; mSetBlankQtyToOne = true; }), (GUIStrings.Cancel, () => { throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.ToolsImporterGetQuantity_9008)); }) }, ConditionLocations.ToolsImporterGetQuantity_9008);
					}
				}
				else if (valQty.GetType() == typeof(double))
				{
					// Numeric spreadsheet cells arrive as double.
					qty = (decimal)((double)valQty);
				}
				else if (valQty.GetType() == typeof(string))
				{
					// On failure qty becomes 0, but the error set here stops it from being used.
					if (!decimal.TryParse((string)valQty, out qty))
					{
						error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Integer, valQty.ToString());
					}
				}
				else
				{
					error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Integer, valQty.GetType().ToString());
				}
				if (error == null)
				{
					// Validation runs only when conversion succeeded, and it may set error.
					WcfToolValidator.ValidateQuantity(issueBehavior, qty, -1, out error);
				}
				if (error != null)
				{
					throw new ToolControlValidationException(ConditionLocations.ToolsImporterGetQuantity_9008, new List<ValidationError> { error });
				}
				if (issueBehavior.IsDurable())
				{
					// Quantities below 1 become 1
					qty = Math.Max(1, qty);
				}
			}
			int quantity;
			decimal inspectionQuantity;
			if (!issueBehavior.IsDurable())
			{
				quantity = 1;
				inspectionQuantity = qty;
			}
			else
			{
				// The cast truncates. Example: a durable value of 2.7 stays 2.7 after Max, giving
				// quantity 2 and inspection quantity 1. A non-durable value of 2.5 gives quantity
				// 1 and inspection quantity 2.5.
				quantity = (int)qty;
				inspectionQuantity = 1;
				// A tagged durable tool must have a quantity of one. The check uses qty before
				// truncation, so 1.5 with a tag is also rejected.
				if (qty > 1 && !String.IsNullOrWhiteSpace(tag))
				{
					throw new ToolControlValidationException(ConditionLocations.ToolsImporterGetQuantity_9008, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.NotUnique, FieldTypes.Integer, $"{GUIStrings.QuantityAbbrv}={qty}/{GUIStrings.Tag}={tag}/{GUIStrings.IssueBehavior}={issueBehavior}", GUIStrings.TaggedDurableQuantityOfOneWarning) });
				}
			}

			return (quantity, inspectionQuantity);
		}
	}
}
