/*
 * Builds mass-edit items for completing tool processes and sends them to the service in one call.
 * A personal-tool target is fetched through the service. A regular tool target is only accepted
 * when it has at least one status that counts as a process status. SendUpdate splits the accepted
 * items into a list of tool ids and a list of personal tool ids, depending on which of the two
 * properties each item holds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	/// <summary>
	/// Each constructor sets only one of Tool or PersonalTool, so the other stays null; SendUpdate
	/// uses that to sort items into its two id lists.
	/// </summary>
	public class ToolCompleteProcessMassEditItem : AbstractMassToolEditVM.MassEditItem<int>
	{
		public WcfTool Tool { get; }
		public WcfPersonalTool PersonalTool { get; }

		public ToolCompleteProcessMassEditItem( int homeLocationId, int update, WcfTool tool ) : base( homeLocationId, update ) => Tool = tool;

		public ToolCompleteProcessMassEditItem( int homeLocationId, int update, WcfPersonalTool personalTool ) : base( homeLocationId, update ) => PersonalTool = personalTool;
	}

	public class MassCompleteProcessVM : AbstractMassToolEditVM, IStandardDeviceOverlay
	{
		public MassCompleteProcessVM( HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1 ) : base( editRequest, info, localDeviceId ) { }

		protected override IMassEditItem ConstructMassEditItem( MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection )
		{
			if ( target is PersonalToolMassEditTarget )
			{
				WcfPersonalTool lResult = null;
				try
				{
					ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception( mInfo, ConditionLocations.MassCompleteProcessVM_ConstructMassEditItem_PersonalTool, delegate
					{
						lResult = mInfo.ServiceInterface.GetPersonalTool( target.Id );
					});
				}
				catch ( Exception )
				{
					// Any exception from the service lookup becomes an ItemNotFound item instead
					// of ending the whole mass edit.
					return new MassEditItem<int>( ChangeProhibitedReasons.ItemNotFound );
				}
				return new ToolCompleteProcessMassEditItem( homeLocationId, target.Id, lResult );
			}

			// A tool with no status rows, or only statuses that are not process statuses, is
			// refused with CantCompleteToolNotInProcess before the tool row is read.
			if ( new WcfToolStatusGetter( dbConnection ).FilterByToolId( target.Id ).FirstOrDefault( ts => ((ToolStatuses) ts.StatusID).IsToolProcessStatus() ) == null )
			{
				return new MassEditItem<int>( ChangeProhibitedReasons.CantCompleteToolNotInProcess );
			}

			var tool = new WcfToolGetter( dbConnection ).GetByPrimaryKey( target.Id );
			return new ToolCompleteProcessMassEditItem( homeLocationId, target.Id, tool );
		}

		protected override string GetUserPromptToConfirm() => GUIStrings.Complete + ": " + GUIStrings.Process + base.GetUserPromptToConfirm();

		protected override void SendUpdate(int deviceLocationId, List<IMassEditItem> updates)
		{
			ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.MassCompleteProcessVM_SendUpdate, delegate
			{
				// A personal-tool item has a null Tool and drops out of the first list, and a tool
				// item has a null PersonalTool and drops out of the second, so each item's id
				// lands in exactly one list.
				mInfo.ServiceInterface.CompleteToolProcesses(
					updates.Select(u => (u as ToolCompleteProcessMassEditItem).Tool?.ID).Where(x => x != null).Select(x => x.Value).ToList(),
					updates.Select(u => (u as ToolCompleteProcessMassEditItem).PersonalTool?.Id).Where(x => x != null).Select(x => x.Value).ToList(),
					mInfo.GuiType.IsInDevicesTable()
					);
			});
		}
	}
}
