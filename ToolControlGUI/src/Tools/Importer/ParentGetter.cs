/*
 * Links imported rows to parent tools by matching each row's parent-reference cell, ignoring case,
 * against the parent-key cells of rows already processed. An optional top-level parent, stored
 * with a null key, takes rows whose reference is blank. Restart must run before each pass: it
 * picks the key column, prompting when only a reference column is mapped, and clears all per-pass
 * state. GetParentUpdate returns the parent for a row or parks the row as waiting.
 * UpdateParentList registers a processed row as a parent and re-queues the rows waiting on its
 * key. CheckForOrphans fails the pass if any row is still waiting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
	internal class ParentGetter : AbstractToolImporterGetter
	{
		private readonly int? mTopLevelParentId;
		private readonly int? mTopLevelParentHomeLocationId;
		private readonly WcfToolsParentChild[] mTopLevelParentExistingChildren;

		// Key = Parent key
		private List<(string, WcfToolChangeUpdate)> mParentUpdates;
		/// <summary>
		/// Rows whose reference had no matching key yet, each paired with that reference.
		/// </summary>
		private List<(string, DataRow)> mWaitingForParent;
		/// <summary>
		/// Column holding each row's own parent key; null when no key field is in use, so no row
		/// can become a parent.
		/// </summary>
		private int? mParentKeyIndex;
		private int mParentRefIndex;

		public ParentGetter(IDisplayManagerInfo info, int? topLevelParentId, int? topLevelParentHomeLocationId, WcfToolsParentChild[] topLevelParentExistingChildren) : base(info)
		{
			mTopLevelParentId = topLevelParentId;
			mTopLevelParentHomeLocationId = topLevelParentHomeLocationId;
			// A null children array becomes empty, so Restart can always copy it.
			mTopLevelParentExistingChildren = topLevelParentExistingChildren ?? new WcfToolsParentChild[0];

			// Built once with only the parent id and reused across passes; Restart refills its
			// KitTools.
			TopLevelParentUpdate = mTopLevelParentId == null ? null : new WcfToolChangeUpdate(mTopLevelParentId.Value, null, null, null, null, null, null);
		}

		public void Restart(NameId[] mappedColumns)
		{
			var parentKeyField = GetParentKeyField(mappedColumns);
			mParentKeyIndex = parentKeyField == null ? (int?)null : FindMappedColumn((int)parentKeyField, mappedColumns);
			mParentRefIndex = FindMappedColumn(ToolImportMappableFields.ParentReference, mappedColumns);
			mParentUpdates = new List<(string, WcfToolChangeUpdate)>();
			mWaitingForParent = new List<(string, DataRow)>();
			if (mTopLevelParentId != null)
			{
				// ToArray gives a fresh array each pass, so children added in an earlier pass are
				// not carried over.
				TopLevelParentUpdate.KitTools = mTopLevelParentExistingChildren?.ToArray();
				// The null key is what GetParentUpdate looks for when a row's reference is blank.
				mParentUpdates.Add((null, TopLevelParentUpdate));
			}
		}

		public WcfToolChangeUpdate TopLevelParentUpdate { get; private set; }

		private ToolImportMappableFields? GetParentKeyField(NameId[] mappedColumns)
		{
			ToolImportMappableFields? parentKeyField = null;
			// A key column is needed only when a reference column is mapped; otherwise this
			// returns null.
			if (0 <= FindMappedColumn(ToolImportMappableFields.ParentReference, mappedColumns))
			{
				if (0 <= FindMappedColumn(ToolImportMappableFields.ParentKey, mappedColumns))
				{
					parentKeyField = ToolImportMappableFields.ParentKey;
				}
				else
				{
					// The user picks among mapped columns valid as parent keys, and the chosen
					// action sets parentKeyField; dismissing the dialog throws.
					CreatePromptAndWaitForResult($"{GUIStrings.Select}: {GUIStrings.Key} ({GUIStrings.Parent})",
						mappedColumns.Where(mc => mc != null && ((ToolImportMappableFields)mc.Id).IsValidParentKey()).Select(mc => (mc.DisplayName, (Action)(() =>
						{
							parentKeyField = (ToolImportMappableFields)mc.Id;
						}))).ToList(),
						ConditionLocations.ToolsImporterGetParentKeyField_9008_10);
				}
			}
			return parentKeyField;
		}

		public (string ParentRef, WcfToolChangeUpdate Parent) GetParentUpdate(DataRow row)
		{
			var parentRef = GetOptionalStringField(row, mParentRefIndex, null);
			if (string.IsNullOrWhiteSpace(parentRef))
			{
				// With no top-level parent this finds nothing and returns the default tuple, whose
				// parent is null.
				return mParentUpdates.FirstOrDefault(pu => pu.Item1 == null);
			}

			var parent = mParentUpdates.Where(u => IsParent(parentRef, u.Item1));
			// Two processed rows sharing the same key make the reference ambiguous.
			if (parent.Count() > 1)
			{
				throw new ToolControlValidationException(ConditionLocations.ToolsImporterGetParentUpdate_9014_10, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.NotUnique, FieldTypes.Text, parentRef, $"{GUIStrings.Key} ({GUIStrings.Parent})") });
			}

			// No match yields the default tuple, so Item2 is null.
			var parentUpdate = parent.FirstOrDefault().Item2;
			if (parentUpdate == null)
			{
				// The row is parked; UpdateParentList re-queues it once a row with the matching
				// key is processed.
				mWaitingForParent.Add((parentRef, row));
			}

			return (parentRef, parentUpdate);
		}

		public void UpdateParentList(Queue<DataRow> rows, DataRow row, WcfToolChangeUpdate update)
		{
			if (mParentKeyIndex != null)
			{
				var parentKey = GetOptionalStringField(row, mParentKeyIndex.Value, null);
				// A row with a blank key cannot be referenced as a parent.
				if (string.IsNullOrWhiteSpace(parentKey))
				{
					return;
				}
				mParentUpdates.Add((parentKey, update));
				// ToList takes a snapshot, so removing matches inside the loop is allowed.
				foreach (var wfp in mWaitingForParent.Where(wfp => IsParent(wfp.Item1, parentKey)).ToList())
				{
					mWaitingForParent.Remove(wfp);
					rows.Enqueue(wfp.Item2);
				}
			}
		}

		private bool IsParent(string parentRef, string parentKey)
		{
			// A null reference never matches anything, including the top-level parent's null key.
			return parentRef?.Equals(parentKey, StringComparison.OrdinalIgnoreCase) == true;
		}

		public int? GetParentHomeLocationId(WcfToolChangeUpdate parentUpdate)
		{
			// The top-level parent takes its home location from the constructor; any other parent
			// uses its own ToolChange.HomeLocationID.
			return parentUpdate == null ? (int?)null :
				(parentUpdate.Id == TopLevelParentUpdate?.Id) ? mTopLevelParentHomeLocationId.Value :
				parentUpdate.ToolChange.HomeLocationID;
		}

		public void CheckForOrphans()
		{
			if(mWaitingForParent.Count() > 0)
			{
				// Only the first orphan's reference is reported.
				throw new ToolControlValidationException(ConditionLocations.ToolsImporterCheckForOrphans_9015_10, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.NotFound, FieldTypes.Text, mWaitingForParent.First().Item1, $"{GUIStrings.Key} ({GUIStrings.Parent})") });
			}
		}
	}
}
