/*
 * Provides shared helpers for tool-import getters that turn spreadsheet cells into item ids,
 * creating missing items after optionally asking the user. GetWithCreatePrompt reads a name from a
 * row and looks it up ignoring case. If the name is missing, it either creates the item and adds
 * it to the list or raises a validation error. The prompt helpers show a multi-button dialog and
 * block the calling thread on an AutoResetEvent until a button or the dismiss callback sets it.
 * Any failure recorded by the chosen action is then rethrown as a ToolControlException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Common;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
	internal static class ScreenObjectListExtensions
	{
		/// <summary>
		/// The item of that name, matched ignoring case as the spreadsheet's other names are, or
		/// null.
		/// </summary>
		public static T GetByDisplayName<T>(this IEnumerable<T> items, string displayName) where T : IScreenObject
		{
			return items.FirstOrDefault(i => string.Equals(i.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
		}
	}

	internal class AbstractToolImporterGetter : AbstractImporterGetter
	{
		protected IDisplayManagerInfo mInfo;

		/// <summary>
		/// When true, missing items are created without the create prompt; it is set only through
		/// the constructor.
		/// </summary>
		protected readonly bool mCreateWithoutPrompts;

		protected AbstractToolImporterGetter(IDisplayManagerInfo info, bool createWithoutPrompts = false)
		{
			mInfo = info;
			mCreateWithoutPrompts = createWithoutPrompts;
		}

		/// <summary>
		/// The column mapped to the field, or -1 when none is.
		/// </summary>
		protected int FindMappedColumn(ToolImportMappableFields field, NameId[] mappedColumns) => FindMappedColumn((int)field, mappedColumns);

		/// <summary>
		/// Returns null when the column is unmapped (negative index) or the cell is blank. A
		/// created item is appended to existingItems, so later rows naming it match instead of
		/// prompting again. Example: cell "drill" and a list holding "Drill" match ignoring case,
		/// and that item's Id is returned.
		/// </summary>
		protected int? GetWithCreatePrompt<T>(DataRow row, int columnIndex, List<T> existingItems, bool skipPrompt, string itemLabel, Action createAllAction, bool canAdd, Func<string, T> createAction, ConditionLocations conditionLocation) where T : IScreenObject
		{
			if (columnIndex < 0)
			{
				return null;
			}
			var itemName = ImporterHelpers.GetString(row, columnIndex);
			if (string.IsNullOrWhiteSpace(itemName))
			{
				return null;
			}
			var item = existingItems.GetByDisplayName(itemName);
			if (item == null)
			{
				if (!skipPrompt && !mCreateWithoutPrompts)
				{
					// The single-item choice passes a null action, so it only releases the wait
					// and lets the code below run; dismissing the dialog throws from the wait and
					// nothing is created.
					CreatePromptAllOrSingle(itemLabel, itemName, createAllAction, null, conditionLocation);
				}
				if (canAdd)
				{
					item = createAction(itemName);
					existingItems.Add(item);
				}
				else
				{

					// When adding is not allowed, an unknown name ends the import with a NotFound
					// error carrying that name.
					throw new ToolControlValidationException(conditionLocation, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.NotFound, FieldTypes.Text, itemName, $"{GUIStrings.Create}: {itemName}") });
				}
			}
			return item.Id;
		}

		protected void CreatePromptAllOrSingle(string itemLabel, string newItem, Action createAll, Action createThisOne, ConditionLocations conditionLocation)
		{
			CreatePromptAndWaitForResult($"{itemLabel}: {GUIStrings.ItemNotFound}", new List<(string, Action)> { ($"{GUIStrings.Create}: {GUIStrings.All}", createAll), ($"{GUIStrings.Create}" + Environment.NewLine + $"{newItem}", createThisOne) }, conditionLocation);
		}

		protected void CreatePromptAndWaitForResult(string question, List<(string, Action)> choices, ConditionLocations conditionLocation)
		{
			using (AutoResetEvent resetEvt = new AutoResetEvent(false))
			{
				// Captured by the callbacks below; it stays Success unless the chosen action fails
				// or the dialog is dismissed.
				ConditionInfo error = new ConditionInfo(ConditionCodes.Success, conditionLocation);
				new DialogMultiButtonVM(mInfo, question, choices.Select(c => new ScreenObjectSelectorDisplay(c.Item1, () =>
				{
					try
					{
						// A null action still counts as a choice and only releases the waiting
						// thread.
						c.Item2?.Invoke();
					}
					catch (ToolControlException ex)
					{
						error = ex.Condition;
					}
					catch (Exception ex)
					{
						Log.Write(ex);
						error = new ConditionInfo(ConditionCodes.UnhandledException, conditionLocation);
					}
					finally
					{
						// Setting the event in finally releases the waiting thread even when the
						// action throws.
						resetEvt.Set();
					}
				}, mInfo.ErrorHandlerFactory)).ToList(), true, () =>
				{
					// Dismissing the dialog records UndefinedError, so the caller aborts instead
					// of continuing.
					error = new ConditionInfo(ConditionCodes.UndefinedError, conditionLocation);
					resetEvt.Set();
				}).Launch();
				// Waits without a timeout until one of the callbacks above sets the event.
				resetEvt.WaitOne();
				if (error.Condition != ConditionCodes.Success)
				{
					throw new ToolControlException(error);
				}
			}
		}

	}
}
