/*
 * Builds and sends a batch that deactivates tools. ConstructMassEditItem turns each target into a
 * deactivation update or a refusal reason. PerformAdditionalProcessingToListOfUpdates then walks
 * the parent-child tool rows to offer deactivating kit children that were left off the request,
 * and adds the children the user accepts to the same list. The dialog choice is kept in local
 * state shared by every kit in the batch, so "all" or "none" carries over to later kits, and
 * Cancel stops the whole batch. PreprocessUpdatesToService puts each parent before its children,
 * and SendUpdate sends the batch either to a device-location updater or to a scrap updater by tool
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;

using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared.SelectorLists;

using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.LocalizedText;


namespace ToolControlGUI.Tools
{
	/// <summary>
	/// Specialized edit VM for mass tool scrap that handles async dialog launch for asking user
	/// whether to deactivate child tools when deactivating kits in production
	/// </summary>
	public class MassToolScrapVM : AbstractMassToolEditVM
	{
		/// <param name="editRequest"></param>
		/// <param name="localDeviceId">Local device id</param>
		public MassToolScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
			: base(editRequest, info, localDeviceId)
		{
		}


		/// <summary>
		/// Specialized implementation to ask user if children should be deactivated en masse
		/// </summary>
		protected override bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
		{
			// All parent-child rows are loaded once, and the connection closes right after. Every
			// lookup below works on this in-memory list.
			List<WcfToolsParentChild> prntChlds;
			using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				prntChlds = (new WcfToolsParentChildGetter(dbConnection)).GetAll().ToList();
			}

			// scrapItems is a separate list taken at this moment, so children that SetUpdateItem
			// adds later go into massEditItems but not into scrapItems. The cast throws if any
			// item is not a MassEditItem<WcfToolChangeUpdate>.
			var scrapItems = massEditItems.Cast<MassEditItem<WcfToolChangeUpdate>>().ToList();
			// Only supported items count as request members when top-level kits are picked.
			List<int> editRequestIds = scrapItems
				.Where(x => !x.IsUnsupportedRequest)
				.Select(x => x.Update.Id)
				.ToList();
			var groupedByParentId =
				prntChlds
				.ToLookup(pc => pc.ParentId);

			// null means ask about each child, true means deactivate the remaining children
			// without asking, and false means skip children. The value persists across all kits in
			// this batch.
			bool? kitDeactivationMode = null;
			var userCanceled = false;
			// The getter is created on first use and then reused, with a fresh connection each
			// time.
			ToolDisplayGetter toolDisplayGetter = null;

			// For each top level parent which is also on the request, find possible child tools not on request
			var matches = groupedByParentId.Where(g => editRequestIds.Contains(g.Key)
				&& prntChlds.FirstOrDefault(pc => g.Key == pc.ChildId) is var childPNode
				&& (childPNode == null || !editRequestIds.Contains(childPNode.ParentId))
				).ToList();

			// A kit qualifies when it is on the request and its parent is absent or off the
			// request. Its parent is taken from the first row that names it as a child. Nested
			// kits are reached by recursion from their top-level ancestor, not here.
			foreach (var g in matches)
			{
				// First cannot miss, because every match key came from the ids in scrapItems.
				Kit_RecurseSetUpdatesForChildren(scrapItems.First(x => x.Update.Id == g.Key));
				if (userCanceled)
				{
					break;
				}
			}
			// false is returned only when Cancel was chosen in some dialog, including dialogs for
			// nested kits.
			return !userCanceled;


			// Asks for or applies deactivation of the kit's child tools that are not on the request
			ConditionCodes Kit_RecurseSetUpdatesForChildren(MassEditItem<WcfToolChangeUpdate> parent)
			{
				// These are the Id values of the rows grouped under this parent, minus the ids of
				// the items originally on the request.
				List<int> childrenIdsNotInRequest = groupedByParentId[parent.Update.Id].Select(x => x.Id).Except(scrapItems.Select(x => x.Update.Id)).ToList();

				if (childrenIdsNotInRequest.Count() == 0)
				{
					return ConditionCodes.Success;
				}

				// The kit heading is fetched only while prompting is still possible. In true or
				// false mode it stays empty and is never shown.
				string kitDescription = string.Empty;
				if (kitDeactivationMode == null)
				{
					using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						dbConnection.Open();
						if (toolDisplayGetter == null)
						{
							toolDisplayGetter = new ToolDisplayGetter(dbConnection, Info.UserDefinedFieldCache);
						}
						else
						{
							// The earlier connection has already been disposed, so the reused
							// getter must be pointed at the new one.
							toolDisplayGetter.RefreshDbConnection(dbConnection);
						}
						var td = toolDisplayGetter.GetByPrimaryKey(parent.Update.Id);
						kitDescription = $"{GUIStrings.Kit}: {td.MasterTool.PartNumber} / {td.MasterTool.Description}";
					}
				}

				foreach (int childId in childrenIdsNotInRequest)
				{
					if (kitDeactivationMode == null)
					{
						string childTDescr = string.Empty;
						using (DbConnection dbConnection2 = DalFactory.GetDbConnection(mInfo.DbConnectionString))
						{
							dbConnection2.Open();
							if (toolDisplayGetter == null)
							{
								toolDisplayGetter = new ToolDisplayGetter(dbConnection2, Info.UserDefinedFieldCache);
							}
							else
							{
								toolDisplayGetter.RefreshDbConnection(dbConnection2);
							}
							var td2 = toolDisplayGetter.GetByPrimaryKey(childId);
							childTDescr = $"{td2.MasterTool.PartNumber} / {td2.MasterTool.Description}";
						}

						// The wait blocks this method until one of the five button callbacks sets
						// the event.
						using (ManualResetEvent resetEvent = new ManualResetEvent(false))
						{
							var choiceButtons = new List<ScreenObjectSelectorDisplay>
							{
								new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.DeactivateChild), (_) => {
									// This deactivates only this child. The mode stays null, so
									// the next child is asked about again. SetUpdateItem,
									// including any prompts for descendants, runs before Set
									// releases the wait.
									kitDeactivationMode = null; 
									SetUpdateItem(childId, parent);
									resetEvent.Set();
								}, mInfo.ErrorHandlerFactory),
								new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.DeactivateAllChildren), (_) => {
									// This deactivates this child and switches to deactivating
									// without asking, for the rest of this kit and for every later
									// kit.
									kitDeactivationMode = true; 
									SetUpdateItem(childId, parent);
									resetEvent.Set();
								}, mInfo.ErrorHandlerFactory),
								new ScreenObjectSelectorDisplay(new NameId(3, GUIStrings.DontDeactivatechild), (_) => {
									// This skips only this child and asks about the next one.
									kitDeactivationMode = null;
									resetEvent.Set();
								}, mInfo.ErrorHandlerFactory),
								new ScreenObjectSelectorDisplay(new NameId(4, GUIStrings.DontDeactivateAnyChildren), (_) => {
									// This skips this child. The check below then breaks the loop,
									// and later kits also stop at their first child.
									kitDeactivationMode = false;
									resetEvent.Set();
								}, mInfo.ErrorHandlerFactory),
								new ScreenObjectSelectorDisplay(new NameId(5, GUIStrings.Cancel), (_) => {
									// Cancel sets the flag that the loops at every level check
									// after they return.
									userCanceled = true;
									resetEvent.Set();
								}, mInfo.ErrorHandlerFactory)
							};
							var vml = new DialogMultiButtonVM(mInfo, kitDescription + "\n" + GUIStrings.DeleteChildrenToo + ":\n" + childTDescr, choiceButtons);
							vml.Launch();

							resetEvent.WaitOne();
						}

						// A cancel chosen in a nested dialog also arrives here, because the nested
						// call's return value is ignored and only userCanceled carries the cancel
						// outward.
						if (userCanceled)
						{
							return ConditionCodes.ProcessCancelled;
						}
					}
					else if (kitDeactivationMode == true)
					{
						SetUpdateItem(childId, parent);
					}

					if (kitDeactivationMode == false)
					{
						break;
					}
				}
				return ConditionCodes.Success;
			}


			// Computes child bulk delete eligibility and adds child to updates list
			void SetUpdateItem(int thisToolId, MassEditItem<WcfToolChangeUpdate> parent)
			{
				IMassEditItem newUpdate;
				using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					dbConnection.Open();
					// The child takes the parent's home and device location ids. It is added even
					// when unsupported, so its refusal reason stays in the list.
					newUpdate = ConstructMassEditItem(new MassEditTarget(thisToolId, parent.HomeLocationId, -1), parent.HomeLocationId, parent.DeviceLocationId, dbConnection);
					massEditItems.Add(newUpdate);
				}

				if (!newUpdate.IsUnsupportedRequest)
				{
					// Grandchildren are handled only when the new child is itself a parent and
					// could be deactivated.
					if (groupedByParentId.Any(tpc => tpc.Key == thisToolId))
					{
						Kit_RecurseSetUpdatesForChildren((MassEditItem<WcfToolChangeUpdate>)newUpdate);
					}
				}
			}
		}

		protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
		{
			WcfTool tObj = (new WcfToolGetter(dbConnection)).GetByPrimaryKey(target.Id);

			// Checks run in this order: not found, in a pocket, already deactivated, device master
			// tool. Only a tool that passes all of them is marked deactivated.
			if (tObj != null && tObj.PocketID == null && !tObj.Deactivated)
			{
				// Determine if device
				var wptd = (new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache)).GetByPrimaryKey(tObj.MasterToolID);
				// A device master tool is refused even when it is free and active.
				if (wptd.IssueBehavior == IssueBehavior.Device)
				{
					return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.CantDeactivateDevice);
				}

				// The fetched tool object is marked deactivated and sent whole as the change.
				tObj.Deactivated = true;
				return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, new WcfToolChangeUpdate(target.Id, tObj), deviceLocationRequired: false);
			}

			// A tool that is both deactivated and in a pocket reports AlreadyDeactivated, because
			// this test runs first.
			if (tObj != null && tObj.Deactivated)
			{
				return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.AlreadyDeactivated);
			}

			if (tObj != null && tObj.PocketID != null)
			{
				return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.CantDeactivateToolInPocket);
			}

			// Reached only when the getter returned null.
			return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.ItemNotFound);
		}


		/// <summary>
		/// Append additional error message describing reasons for cancel list inclusion
		/// </summary>
		/// <returns></returns>
		protected override string GetBaseUnsupporedErrorpromptString()
		{
			// The denominator adds both counters. For example, 3 unsupported and 7 supported gives
			// (3/10).
			return $"{GUIStrings.DeactivationProhibited} ({mUnsupportedToolCount}/{mToolCount + mUnsupportedToolCount})";
		}

		protected override string GetUserPromptToConfirm()
		{
			return GUIStrings.Deactivate + base.GetUserPromptToConfirm();
		}

		/// <summary>
		/// Arrange changes list to keep child scraps close to parents
		/// and keep individual items together with the child that has parentid.
		/// </summary>
		/// <returns></returns>
		protected override List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId, List<IMassEditItem> updates)
		{
			var list = updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update).ToList();
			if (deviceLocationId > 0)
			{
				ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, list);
			}

			// Arrange top level items and any children
			var groupedList = list.ToLookup(pt => pt.ToolChange?.ParentToolID);
			List<WcfToolChangeUpdate> sortedList = new List<WcfToolChangeUpdate>();

			// Roots are updates whose ToolChange is null or has no ParentToolID. A lookup returns
			// an empty sequence for a missing key, which ends the recursion.
			SortGroupItems(groupedList[null].ToList());

			// Leftovers such as children whose parent is not in the list are appended at the end.
			// For example, A, B(parent A), C(parent B) and D(parent X) become A, B, C, D.
			sortedList.AddRange(list.Except(sortedList));

			// deviceLocationId is used for both the home and the device location of every
			// rewrapped item.
			return sortedList.Select(x => (IMassEditItem)new MassEditItem<WcfToolChangeUpdate>(deviceLocationId, deviceLocationId, x)).ToList();


			// Sort recursively
			void SortGroupItems(List<WcfToolChangeUpdate> children)
			{
				if (children == null || children.Count == 0)
				{
					return;
				}
				foreach (var child in children)
				{
					sortedList.Add(child);
					var childrenList = groupedList[child.Id]?.ToList();
					SortGroupItems(childrenList);
				}
				return;
			}
		}


		protected override void SendUpdate(int deviceLocationId, List<IMassEditItem> updates)
		{
			var cleanedList = updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update).ToList();

			// -1 means no device location, so only the tool ids are sent to the scrap updater.
			if (deviceLocationId != -1)
			{
				ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, cleanedList, deviceLocationId, mLocalDeviceId);
			}
			else
			{
				var toolIds = cleanedList.Select(u => u.Id).ToList();
				new ToolScrapGuiUpdater(toolIds).Execute(mInfo);
			}
		}
	}
}
