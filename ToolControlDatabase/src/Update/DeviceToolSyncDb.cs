/*
 * Moves device records for tools, pockets and regions from local IDs to the IDs the service gives
 * them, and builds the sync payloads that start that exchange. The getters read the current rows.
 * The sync methods package them as drawer pocket data, locally numbered tools, or down-shift
 * candidates. The remap methods take the returned pairs of old and new IDs, rewrite every table
 * that refers to the old ID, and delete the old row last. Every helper shares one connection, and
 * the one LogInfo made in the constructor carries the employee and a timestamp into every tool
 * update. Remaps run one item at a time, and nothing here rolls back items that already succeeded
 * when a later one fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UpdateManagers;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using WcfPendingUpdate = ToolControlSystem.Wcf.WcfPendingUpdate;
using WcfPocket = ToolControlSystem.Wcf.WcfPocket;
using WcfPocketSignature = ToolControlSystem.Wcf.WcfPocketSignature;
using WcfTool = ToolControlSystem.Wcf.WcfTool;
using WcfToolsParentChild = ToolControlSystem.Wcf.WcfToolsParentChild;
using WcfToolStatus = ToolControlSystem.Wcf.WcfToolStatus;
using WcfToolUpdate = ToolControlSystem.Wcf.WcfToolUpdate;

namespace ToolControlDatabase.Update
{
	public class DeviceToolSyncDb
	{
		private readonly RoiDb mRoiDb;
		private readonly WcfRoiGetter mRoiGetter;

		private readonly PocketsDb mPocketDb;
		private readonly WcfPocketGetter mPocketGetter;

		private readonly ToolsDb mToolDb;
		private readonly WcfToolGetter mToolGetter;

		private readonly ToolStatusDb mStatusDb;
		private readonly WcfToolStatusGetter mToolStatusGetter;

		private readonly ToolMaintenanceDb mToolMaintenanceDb;
		private readonly WcfToolMaintenanceGetter mToolMaintenanceGetter;

		private readonly IssuedToolDb mIssuedToolDb;

		private readonly ToolsParentChildDb mKitDb;
		private readonly WcfToolsParentChildGetter mToolParentChildGetter;

		private readonly PendingUpdateDb mPendingUpdateDb;

		/// <summary>
		/// The UTC time is taken once, when the instance is constructed, so every change logged
		/// through this instance carries that same timestamp.
		/// </summary>
		private readonly ChangeLogging.LogInfo mLogInfo;
		private readonly IUserDefinedFieldCacheProvider mUdfCache;
		/// <summary>
		/// The connection is stored but is never opened, closed or disposed here; each command and
		/// helper runs on it as given.
		/// </summary>
		private readonly DbConnection mDbConnection;

		/// <summary>
		/// Builds one writer and one getter per table over the same connection; no query runs until
		/// a method is called.
		/// </summary>
		public DeviceToolSyncDb(DbConnection dbConnection, int employeeId, IUserDefinedFieldCacheProvider udfCache)
		{
			mDbConnection = dbConnection;
			mUdfCache = udfCache;
			mRoiDb = new RoiDb(mDbConnection, false);
			mRoiGetter = new WcfRoiGetter(mDbConnection);
			mPocketDb = new PocketsDb(mDbConnection, false);
			mPocketGetter = new WcfPocketGetter(mDbConnection);

			mToolDb = new ToolsDb(mDbConnection, false);
			mToolGetter = new WcfToolGetter(mDbConnection);

			mStatusDb = new ToolStatusDb(mDbConnection);
			mToolStatusGetter = new WcfToolStatusGetter(mDbConnection);

			mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
			mToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection);

			mIssuedToolDb = new IssuedToolDb(mDbConnection);

			mKitDb = new ToolsParentChildDb(mDbConnection);
			mToolParentChildGetter = new WcfToolsParentChildGetter(mDbConnection);

			mPendingUpdateDb = new PendingUpdateDb(mDbConnection);

			mLogInfo = new ChangeLogging.LogInfo(mDbConnection, employeeId, DateTime.UtcNow);
		}

		/// <summary>
		/// Pockets are filtered by both drawer and device location, but pallets and drawer data are
		/// looked up by drawer number alone.
		/// </summary>
		public WcfDeviceDrawerSyncInfo GetDrawerSyncInfoForService(int drawer, int deviceLocationId)
		{
			var pocketData = new List<WcfPocketSyncData>();
			foreach (WcfPocket pocket in mPocketGetter.FilterByDrawerAndDeviceLocation(drawer, deviceLocationId))
			{
				// Every pocket must have a region or building the entry throws. A pocket with no tool
				// in it is sent with -1, which names no tool.
				WcfRoi roi = mRoiGetter.GetByPrimaryKey(pocket.ROIID);
				WcfTool tool = mToolGetter.GetByPocketId(pocket.ID);

				pocketData.Add(new WcfPocketSyncData
									{
										Pocket = pocket,
										LocalPocketID = pocket.ID,
										Roi = roi,
										LocalRoiID = roi.ID,
										LocalToolID = tool?.ID ?? -1
									});
			}

			return new WcfDeviceDrawerSyncInfo
						{
							Drawer = drawer,
							DeviceLocationID = deviceLocationId,
							PalletInfo = new WcfPalletGetter(mDbConnection).FilterByDrawerNumber(drawer),
							PocketInfo = pocketData,
							DrawerData = new DrawerDataDb(mDbConnection).GetByDrawerNumber(drawer),
						};
		}

		/// <summary>
		/// ToolID and Tool.ID start out equal here; RemapTool only rewrites references when the two
		/// differ, so an unchanged entry only reruns the tool update.
		/// </summary>
		public List<WcfToolUpdate> GetToolSyncInfoForService()
		{
			var toolUpdateList = new List<WcfToolUpdate>();
			foreach (WcfTool localTool in mToolGetter.FilterByLocalId())
			{
				var toolUpdate = new WcfToolUpdate
				{
					ToolID = localTool.ID,
					Tool = localTool
				};
				toolUpdateList.Add(toolUpdate);
			}

			return toolUpdateList;
		}

		/// <summary>
		/// Returns tool sync info that exists on a device to allow it to down shift its
		/// current tool records into a range of valid transferable tool ids.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<WcfToolUpdate> GetDownShiftSyncInfoForDevice()
		{
			// The method yields lazily, so the next free local ID is fetched only as the caller
			// enumerates. Nothing here saves that ID.
			List<WcfTool> toolsDownShift = mToolGetter.FilterByNonLocalId();

			foreach (WcfTool tool in toolsDownShift)
			{
				var toolUpdate = new WcfToolUpdate
				{
					ToolID = tool.ID,
					Tool = tool
				};

				// Only Tool.ID is overwritten, so ToolID keeps the old ID. For example, tool 7000
				// is yielded with ToolID 7000 and Tool.ID set to whatever local ID the getter
				// returns next.
				var localToolId = mToolGetter.GetNextAvailableLocalId();
				toolUpdate.Tool.ID = localToolId;

				yield return toolUpdate;
			}
		}

		/// <summary>
		/// Stops at the first pocket that fails, logs it and rethrows; pockets already remapped
		/// keep their changes.
		/// </summary>
		public void RemapDevicePockets(IEnumerable<WcfPocketSyncData> remapInfoList)
		{
			foreach (WcfPocketSyncData remapInfo in remapInfoList)
			{
				try
				{
					RemapPocket(remapInfo);
				}
				catch (Exception ex)
				{
					Common.Log.Write("Failed to execute remap " + remapInfo.LogInfo());
					Common.Log.Write(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// The region step runs before the pocket step, because the pocket step needs the pocket's
		/// region to exist under its new ID. For example, with Roi.ID 12 and LocalRoiID 3, region
		/// 12 is added if it is missing, pockets and event logs pointing at 3 move to 12, and
		/// region 3 is deleted.
		/// </summary>
		public void RemapPocket(WcfPocketSyncData remap)
		{
			if (remap.Roi != null && remap.Roi.ID != remap.LocalRoiID)
			{
				if (mRoiGetter.GetByPrimaryKey(remap.Roi.ID) == null)
				{
					mRoiDb.Add(remap.Roi);
				}

				// This runs after the add, so pockets never point at a region ID that has no row
				// yet.
				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Pockets SET ROIID = @newRoiID WHERE ROIID = @oldRoiID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
					command.ExecuteNonQuery();
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE EventLog SET RoiID = @newRoiID WHERE RoiID = @oldRoiID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
					command.ExecuteNonQuery();
				}

				// Region 3 in the example is deleted only after no pocket or event log refers to
				// it.
				mRoiDb.Delete(remap.LocalRoiID);
			}

			if (remap.Pocket != null && remap.Pocket.ID != remap.LocalPocketID)
			{
				// The new pocket ID must be free. If it is not, the call throws after the region
				// step above has already been written.
				if (mPocketGetter.GetByPrimaryKey(remap.Pocket.ID) == null)
				{
					mPocketDb.Add(remap.Pocket);
				}
				else
				{
					throw new NotImplementedException("Remapping pocket conflicts not handled yet");
				}

				// Tools and both pallet pocket columns are moved to the new pocket ID before the
				// old pocket is deleted.
				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = @newPocketID WHERE PocketID = @oldPocketID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
					command.ExecuteNonQuery();
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Pallets SET PalletPocketID = @newPocketID WHERE PalletPocketID = @oldPocketID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
					command.ExecuteNonQuery();
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Pallets SET ToolPocketID = @newPocketID WHERE ToolPocketID = @oldPocketID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
					command.ExecuteNonQuery();
				}

				// The signature store is opened for the new pocket's location. The signature is
				// added under the new pocket ID before the old one is deleted, so it always exists
				// under at least one ID.
				var pktSigDb = new PocketSignaturesDb(mDbConnection, remap.Pocket.LocationID);
				WcfPocketSignature pktSig = pktSigDb.GetByPocketId(remap.LocalPocketID);
				if (pktSig != null)
				{
					pktSig.PocketID = remap.Pocket.ID;
					pktSigDb.Add(pktSig);
					pktSigDb.Delete(remap.LocalPocketID);
				}

				// The old pocket row goes last, once tools, pallets and the signature no longer
				// refer to it.
				mPocketDb.Delete(remap.LocalPocketID);
			}
		}

		/// <summary>
		/// Remaps device tools from local ids to valid service ones.
		/// </summary>
		/// <param name="remapInfoList"></param>
		/// <param name="infoConflictEventLogs">List of event logs with missing tool info used to create the missing tools that caused conflicts.</param>
		public void RemapDeviceTools(IEnumerable<WcfToolUpdate> remapInfoList, List<WcfEventLog> infoConflictEventLogs)
		{
			// Save any event logs created from missing tool info.
			try
			{
				// The event logs are saved before any tool is remapped, so a failure here stops
				// the whole batch with no tool touched.
				new EventLogDb(mLogInfo.DbConnection, false).AddEventLogs(infoConflictEventLogs);
			}
			catch (Exception ex)
			{
				Common.Log.Write("Failed to save event logs");
				Common.Log.Write(ex);
				throw;
			}

			// As with pockets, the first failing tool stops the loop and is rethrown; earlier
			// tools stay remapped.
			foreach (WcfToolUpdate remapInfo in remapInfoList)
			{
				try
				{
					RemapTool(remapInfo, true);
				}
				catch (Exception ex)
				{
					Common.Log.Write("Failed to execute remap " + remapInfo.LogInfo());
					Common.Log.Write(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// ToolID holds the device's local ID and Tool.ID holds the target ID. Reactivation is on
		/// by default, and RemapDeviceTools always passes true.
		/// </summary>
		public void RemapTool(WcfToolUpdate remap, bool forceReactivate = true)
		{
			var localToolId = remap.ToolID;
			var globalToolId = remap.Tool.ID;

			//Reactivate a tool that changes remapped
			if (forceReactivate)
			{
				remap.Tool.Deactivated = false;
			}

			// The updater runs before any reference is moved and writes the tool under Tool.ID.
			// This is why the rows below can be pointed at the new ID, and why maintenance rows
			// already exist under it.
			new ToolUpdater(remap, mUdfCache, false, false).ManageUpdate(mLogInfo);

			// When the IDs match, only the update above runs: no reference is rewritten and no row
			// is deleted.
			if (globalToolId != localToolId)
			{
				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Devices SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE Compartments SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				// Tags for the old ID are deleted rather than moved to the new ID.
				using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE ToolID = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				// Status rows are removed and added back with the new tool ID because the tool ID
				// forms part of their key. An in-place update would change the key. Maintenance
				// rows, below, are removed and their values written into the rows that the tool's
				// update already made under the new ID.
				foreach (WcfToolStatus toolStatus in mToolStatusGetter.FilterByToolId(localToolId))
				{
					mStatusDb.Delete(toolStatus);
					toolStatus.ToolID = globalToolId;
					mStatusDb.Add(toolStatus);
				}

				// This table is looked up by the local tool's ID and the row's ChildId is then
				// changed, so the tool's own link as a child is removed and added back under the
				// new key. The two updates below move links where it appears as parent or top
				// parent.
				WcfToolsParentChild parentTool = mToolParentChildGetter.GetByPrimaryKey(localToolId);
				if (parentTool != null)
				{
					mKitDb.Delete(parentTool);
					parentTool.ChildId = globalToolId;
					mKitDb.Add(parentTool);
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET ParentId = @newToolID WHERE ParentId = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET TopParentId = @newToolID WHERE TopParentId = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				foreach (WcfToolMaintenance maintenance in mToolMaintenanceGetter.FilterByToolId(localToolId))
				{
					mToolMaintenanceDb.Delete(maintenance);
					maintenance.ToolId = globalToolId;
					mToolMaintenanceDb.Update(maintenance);
				}

				WcfIssuedTool issuedTool = mIssuedToolDb.GetById(localToolId);
				if (issuedTool != null)
				{
					//We Are changing the key of a tool so we need to Delete and Add
					mIssuedToolDb.Delete(localToolId);
					issuedTool.ToolId = globalToolId;
					mIssuedToolDb.Add(issuedTool);
				}

				using (DbCommand command = DalFactory.GetDbCommand("UPDATE IssuedTools SET LoggingToolID = @newToolID WHERE LoggingToolID = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				// Pending updates already queued for the old ID move first, then four more are
				// queued for the new ID.
				using (DbCommand command = DalFactory.GetDbCommand("UPDATE PendingUpdates SET ToolId = @newToolId WHERE ToolId = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				// One object is reused, with only UpdateType changed between calls. This queues
				// location, status, group active state and group status updates for the tool's
				// device location.
				var pendingUpdate = new WcfPendingUpdate
				{
					ToolId = globalToolId,
					TimeUpdated = DateTime.UtcNow,
					LocationId = remap.Tool.DeviceLocationID
				};

				pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.ToolLocation;
				mPendingUpdateDb.UpdateForDevice(pendingUpdate);

				pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.ToolStatus;
				mPendingUpdateDb.UpdateForDevice(pendingUpdate);

				pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.GroupActiveState;
				mPendingUpdateDb.UpdateForDevice(pendingUpdate);

				pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.GroupStatus;
				mPendingUpdateDb.UpdateForDevice(pendingUpdate);

				// Event logs are moved last, just before the delete, so no log row is left
				// pointing at the removed tool.
				using (DbCommand command = DalFactory.GetDbCommand("UPDATE EventLog SET ToolId = @newToolID WHERE ToolId = @oldToolID", mDbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, globalToolId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, localToolId));
					command.ExecuteNonQuery();
				}

				// The old tool row is removed only after every table above has been moved off
				// localToolId or, for tags, cleared.
				mToolDb.Delete(localToolId);
			}
		}
	}
}
