/*
 * Fills the local database when joining another location. Only devices, employees and locations
 * are synced. The batteries, issued tools, pallets, pockets, maintenance, parent-child, tools and
 * tool status steps are overridden to do nothing.
 */
using System.Linq;
using Common;
using ToolControlDatabase.Update;
using static ToolControlDevice.Events;
using ToolControlOperations.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
	public class DbSyncerMerge : AbstractDeviceDbSyncer
	{
		protected readonly int mJoiningEmployeeId;

		public DbSyncerMerge(ToolControlGUI.IDisplayManagerInfo info, int joiningEmployeeId, int joiningLocationId)
				: base(info, joiningLocationId)
		{
			mJoiningEmployeeId = joiningEmployeeId;
		}

		protected override void BatteriesSync()
		{ }

		protected override void DevicesSync()
		{
			SynchronizationStatusUpdated(GUIStrings.Devices);
			mLog.Append("DevicesSync ");
			// The stream for each data type must deserialize to a List of that type, or the cast
			// throws.
			var items = (System.Collections.Generic.List<WcfDevice>)DeserializeStreamRequest(DbStreamDataTypes.Devices);

			// Devices stocked at the joining location are skipped. For example, from three devices
			// with location ids 5, 5 and 9 and mJoiningLocationId 5, only the device at 9 is
			// written, with its ToolId cleared.
			items.RemoveAll(d => d.InventoryLocationId == mJoiningLocationId);
			items.ForEach(d => d.ToolId = null);

			WriteItemsToDbBulk(items, new DeviceDb(mDbConnection));
		}

		protected override void EmployeesSync()
		{
			SynchronizationStatusUpdated(ToolControlSystem.LocalizedEnums.EnumStrings.HotLinkTargetTypes_EmployeesTab);
			mLog.Append("EmployeesSync ");
			var items = (System.Collections.Generic.List<WcfEmployee>)DeserializeStreamRequest(DbStreamDataTypes.Employees);

			// The joining employee's record from the stream is left out of the bulk write.
			items.RemoveAll(e => e.Id == mJoiningEmployeeId);

			WriteItemsToDbBulk(items, new EmployeeDb(mDbConnection, mUseServiceDb));
		}

		protected override void IssuedToolsSync()
		{ }

		protected override void LocationsSync()
		{
			SynchronizationStatusUpdated(ToolControlSystem.LocalizedEnums.EnumStrings.HotLinkTargetTypes_LocationsTab);
			mLog.Append("LocationsSync ");
			// Unlike the other streams, locations are requested keyed by the joining location id.
			var items = (System.Collections.Generic.List<WcfLocation>)DeserializeStreamRequest(new WcfDbStreamRequest()
			{
				DataType = DbStreamDataTypes.Locations,
				DataKey = mJoiningLocationId
			});
			WriteItemsToDbBulk(items, new LocationDb(mDbConnection, mUseServiceDb));
		}

		protected override void PalletsSync()
		{ }

		protected override void PocketsSync()
		{ }

		protected override void ToolMaintenancesSync()
		{ }

		protected override void ToolParentChildsSync()
		{ }

		protected override void ToolsSync()
		{ }

		protected override void ToolStatusSync()
		{ }
	}
}
