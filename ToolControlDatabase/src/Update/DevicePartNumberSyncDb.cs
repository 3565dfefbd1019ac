/*
 * Moves local tool data onto the master-tool and default-tool ids supplied in each sync entry. For
 * each entry the master tool is remapped first, then the default tool. Each step ensures the new
 * record exists, repoints every referencing row from the old id to the new one, and deletes the
 * old record. Both steps return at once when the old and new ids are equal. All commands run on
 * the single connection given to the constructor, and no transaction is opened here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Newtonsoft.Json;
using ToolControlSystem.DisplayClasses;
using Newtonsoft.Json.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.UpdateManagers;

namespace ToolControlDatabase.Update
{
	public class DevicePartNumberSyncDb
	{
		private readonly DbConnection mDbConnection;
		private readonly MasterToolDb mMasterToolDb;
		private readonly DefaultToolDb mDefaultToolDb;
		private readonly WcfDefaultToolGetter mDefaultToolGetter;
		private readonly ToolMaintenanceDb mToolMaintenanceDb;
		private readonly IUserDefinedFieldCacheProvider mUdfCache;
		private readonly LogInfo mLogInfo;
		private readonly int mDeviceLocationId;

		public DevicePartNumberSyncDb(DbConnection dbConnection, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
		{
			mDbConnection = dbConnection;
			mUdfCache = udfCache;
			mDefaultToolDb = new DefaultToolDb(mDbConnection, false);
			mDefaultToolGetter = new WcfDefaultToolGetter(mDbConnection, null, null);
			mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
			// One LogInfo, built with -1 and the construction time, is reused for every
			// master-tool update this instance makes.
			mLogInfo = new LogInfo(mDbConnection, -1, DateTime.UtcNow);
			mDeviceLocationId = deviceLocationId;
			mMasterToolDb = new MasterToolDb(mDbConnection, false, mUdfCache);
		}

		/// <summary>
		/// Stops at the first failing entry: it logs the entry and the exception, then rethrows.
		/// Later entries are not attempted, and earlier ones stay applied as far as this code is
		/// concerned.
		/// </summary>
		public void RemapDevicePartNumbers(IEnumerable<WcfDevicePartNumberSyncInfo> remapInfoList)
		{
			foreach (WcfDevicePartNumberSyncInfo remapInfo in remapInfoList)
			{
				try
				{
					RemapDevicePartNumber(remapInfo);
				}
				catch (Exception ex)
				{
					Log.Write("Failed to execute remap " + remapInfo.LogInfo());
					Log.Write(ex);
					throw;
				}
			}
		}

		public void RemapDevicePartNumber(WcfDevicePartNumberSyncInfo remapInfo)
		{
			// The master tool goes first because its remap also rewrites
			// DefaultTools.MasterIdDefault, including the old default tool's row.
			RemapMasterTool(remapInfo.DeviceDefaultTool.MasterIdDefault, remapInfo.MasterToolUpdate);
			RemapDefaultTool(remapInfo.DeviceDefaultTool.Id, remapInfo.ServiceDefaultTool);
		}

		public void RemapMasterTool(int oldMasterToolId, WcfMasterToolUpdate MasterToolUpdate)
		{
			int newMasterToolId = MasterToolUpdate.Id;

			if (oldMasterToolId == newMasterToolId) return;

			// The new master tool is applied through MasterToolUpdater before any reference is
			// moved to its id.
			new MasterToolUpdater(new List<WcfMasterToolUpdate> { MasterToolUpdate }, mDeviceLocationId, mUdfCache, false)
				.ManageUpdate(mLogInfo);

			// These three updates repoint pockets and both sides of parent-child links from the
			// old master tool to the new one.
			using (DbCommand command = DalFactory.GetDbCommand("UPDATE Pockets SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			using (DbCommand command = DalFactory.GetDbCommand("UPDATE MasterToolsParentChild SET ParentId = @newMasterToolID WHERE ParentId = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			using (DbCommand command = DalFactory.GetDbCommand("UPDATE MasterToolsParentChild SET ChildId = @newMasterToolID WHERE ChildId = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			// Removes tool maintenance tied to the old master tool's master maintenance. This must
			// come before those MasterMaintenance rows are deleted further down.
			using (DbCommand command = DalFactory.GetDbCommand(
				@"DELETE FROM ToolMaintenance
                WHERE MasterMaintenanceID IN (
                SELECT MasterMaintenanceID FROM ToolMaintenance tm
                INNER JOIN MasterMaintenance mm ON tm.MasterMaintenanceID = mm.ID
                WHERE mm.MasterToolID = @oldMasterToolID)", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			if (MasterToolUpdate.MasterMaintenances != null)
			{
				foreach (WcfMasterMaintenance oldMasterMaintenance in MasterToolUpdate.MasterMaintenances)
				{
					// This runs while Tools still reference oldMasterToolId, which is the id
					// passed here; the repoint of Tools comes after it.
					mToolMaintenanceDb.AddForAllMasterToolInstances(oldMasterMaintenance.ConvertToNewToolMaintenance(-1), oldMasterToolId);
				}
			}
			using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			using (DbCommand command = DalFactory.GetDbCommand("UPDATE DefaultTools SET MasterIdDefault = @newMasterToolID WHERE MasterIdDefault = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}
			// The old master tool's MasterMaintenance rows go only after their ToolMaintenance
			// rows. The master tool itself is deleted last, once nothing points at it.
			using (DbCommand command = DalFactory.GetDbCommand("DELETE FROM MasterMaintenance WHERE MasterToolID = @oldMasterToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
				command.ExecuteNonQuery();
			}

			mMasterToolDb.Delete(oldMasterToolId);
		}

		public void RemapDefaultTool(int oldDefaultToolId, WcfDefaultTool DefaultToolUpdate)
		{
			int newDefaultToolId = DefaultToolUpdate.Id;
			
			if (oldDefaultToolId == newDefaultToolId) return;

			// The default tool is inserted only when no default tool with the new id exists, so
			// the new id is never added twice.
			if (mDefaultToolGetter.GetByPrimaryKey(newDefaultToolId) == null)
			{
				mDefaultToolDb.Add(DefaultToolUpdate);
			}

			using (DbCommand command = DalFactory.GetDbCommand("UPDATE Tools SET DefaultToolID = @newDefaultToolID WHERE DefaultToolID = @oldDefaultToolID", mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newDefaultToolID", SqlDbType.Int, newDefaultToolId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldDefaultToolID", SqlDbType.Int, oldDefaultToolId));
				command.ExecuteNonQuery();
			}

			// The old default tool is deleted only after every tool has been moved off it.
			mDefaultToolDb.Delete(oldDefaultToolId);
		}
	}
}
