/*
 * Changes the home location of many tools at once. Execute first opens a home-location picker; the
 * base mass-edit flow only starts after a location is picked, a device ancestor of it is found,
 * and that device is not found to be offline. Each tool then becomes either a refused item, a
 * direct tool change update, or a tool id that must go through a responsibility transfer.
 * SendUpdate batches direct changes into one updater call and runs transfers one device at a time,
 * waiting for each to finish.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	public class MassMoveHomeLocationVM : AbstractMassToolEditVM
	{
		/// <summary>
		/// Set before base.Execute runs; ConstructMassEditItem and SendUpdate both read it, so they
		/// depend on a location having been picked.
		/// </summary>
		private LocationTreeDisplay mNewHomeLocation;
		private ToolResponsibilityTransferVM mToolTransferer;

		public MassMoveHomeLocationVM( HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1 )
			: base( editRequest, info, localDeviceId )
		{
		}

		protected override int? MaxMassItems => 4000;

		protected override string WarningStringAddendum => GUIStrings.MassToolHomeLocationWarning;

		public override void Execute()
		{
			new ToolHomeLocationPickerOverlayVM( mInfo, null, OnHomeLocationPicked ).Launch();
		}

		private void OnHomeLocationPicked(LocationTreeDisplay location)
		{
			if (location == null)
			{
				// Stop
				OnFinished();
				return;
			}

			mNewHomeLocation = location;

			// First, verify this is an acceptable device.
			bool isDeviceOffline = false;
			var deviceTypesToValidate = EnumHelpers.ValuesWhereTrue<LocationTypes>( x => x.IsDevice());

			using ( DbConnection lDbConnection = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
			{
				// The ancestor search uses only the in-memory location tree, so it runs before the
				// connection is opened; a location with no device ancestor ends the move right
				// away.
				var deviceLocationId = mLocationTree.GetAncestorForType(location.Id, deviceTypesToValidate, mLocations);

				if (!deviceLocationId.HasValue)
				{
					new MessageOverlayVM(GUIStrings.Failed + ": " + GUIStrings.HomeLocationMustBeDevice, Info).Launch();
					OnFinished();
					return;
				}

				lDbConnection.Open();

				// Check if the device is offline. Only matters for client gui.
				var device = new WcfDeviceGetter(lDbConnection).GetByInventoryLocationId(deviceLocationId.Value);
				if (mInfo.GuiType == GuiTypes.ToolCrib)
				{
					// On the tool crib, the device counts as offline when its tool has a
					// DeviceOffline status row.
					if (device != null && device.ToolId != null)
						isDeviceOffline = new WcfToolStatusGetter(lDbConnection).FilterByToolId(device.ToolId.Value).Any(s => s.StatusID == (int)ToolStatuses.DeviceOffline);
				}
				else
				{
					// Client.
					if (mInfo.ServiceInterface == null)
					{
						// Offline if not connected to the server. This doesn't seem like it will ever be hit at this point.
						if (device.ToolId == null)
							isDeviceOffline = true;
					}
				}
			}

			if (isDeviceOffline)
			{
				new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.MassMoveHomeLocation_OnHomeLocationPicked), Info, null,
					GUIStrings.Failed + ": " + GUIStrings.DeviceIsOffline).Launch();
				OnFinished();
			}
			else
			{
				base.Execute();
			}
		}

		protected override IMassEditItem ConstructMassEditItem( MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection )
		{
			WcfTool tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);

			// Kit children, tools in a pocket and tools issued with device behavior are refused,
			// in that order, before any location test.
			if ( tool.ParentToolID != null )
				return new MassEditItem<int>( ChangeProhibitedReasons.CantMoveHomeLocationForKitTool );

			if ( tool.PocketID != null )
				return new MassEditItem<int>( ChangeProhibitedReasons.CantMoveHomeLocationToolInPocket );

			var lIssuedTool = new WcfIssuedToolGetter( dbConnection ).GetByPrimaryKey( target.Id );

			if (lIssuedTool?.IssueBehavior == IssueBehavior.Device)
				return new MassEditItem<int>( ChangeProhibitedReasons.CantMoveHomeLocationForDevice );

			// When the tool sits on a device and this tree test holds, only the home location
			// field changes, so the item is a plain change update with no transfer.
			if ( mLocations.FirstOrDefault( l => l.Id == tool.DeviceLocationID ).LocationType.IsDevice() && mLocationTree.IsDescendant(tool.DeviceLocationID, mNewHomeLocation.Id))
			{
				// no need to go through Responsibility process as home location does not affect responsibility
				tool.HomeLocationID = mNewHomeLocation.Id;
				return new MassEditItem<WcfToolChangeUpdate>( homeLocationId, deviceLocationId, new WcfToolChangeUpdate( target.Id, tool ), false );
			}

			// Any other tool needs a responsibility transfer, which requires an issued record; the
			// transfer item is given the tool's current device location.
			if (lIssuedTool == null)
				return new MassEditItem<int>( ChangeProhibitedReasons.ToolMustBeIssuedBeforeMovingToAnotherDevice );

			return new MassEditItem<int>( homeLocationId, tool.DeviceLocationID, target.Id, true );
		}

		protected override string GetUserPromptToConfirm() => GUIStrings.ChangeHomeLocation + base.GetUserPromptToConfirm();

		/// <summary>
		/// The first item stands for the whole list: direct change updates may be batched, and
		/// transfer items may not.
		/// </summary>
		protected override bool SupportBatching( List<IMassEditItem> updates ) => !(updates[0] is MassEditItem<int>);

		protected override void SendUpdate(int deviceLocationId, List<IMassEditItem> updates)
		{
			IMassEditItem prototypeUpdate = updates[0];
			ToolControlException capturedException = null;
			if ( prototypeUpdate is MassEditItem<int> )
			{
				// The transfer reports through a callback, so this thread waits on the event until
				// that callback sets it. A non-success result is captured there and rethrown here,
				// so a failed transfer surfaces to the caller as an exception instead of passing
				// silently.
				using ( ManualResetEvent resetEvent = new ManualResetEvent( false ) )
				{
					var castUpdates = updates.Cast<MassEditItem<int>>();

					mToolTransferer = new ToolResponsibilityTransferVM( mInfo
																	  , new List<Int32>( castUpdates.Select( x => x.Update ) )
																	  , deviceLocationId
																	  , mNewHomeLocation.Id
																	  , mInfo.CurrentEmployee.Id
																	  , mInfo.UserDefinedFieldCache
						, progress => RefreshProgressBar(string.Format("{0}: ({1})/({2}) {3}", GUIStrings.Device, mCurrentDevice, mTotalDeviceCount, progress), false)
																	  , result =>
																		{
																			if ( result.Condition != ConditionCodes.Success )
																				capturedException = new ToolControlException( result );

																			resetEvent.Set();
																		}
					);
					mToolTransferer.Execute();
					resetEvent.WaitOne();
					if ( capturedException != null )
						throw capturedException;
				}
			}
			else if ( prototypeUpdate is MassEditItem<WcfToolChangeUpdate> )
			{
				var castUpdates = updates.Cast<MassEditItem<WcfToolChangeUpdate>>();
				// All direct changes for this device go in a single updater call, along with the
				// local device id.
				ToolChangeUpdaterFactory.ExecuteUpdater( mInfo, castUpdates.Select( u => u.Update ).ToList(), deviceLocationId, mLocalDeviceId );
			}
		}
	}
}
