using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.ToolCrib;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
	/// <summary>
	/// List view for a tool crib device that holds back issue and return commits on kit children
	/// until their verification finishes or is cancelled.
	/// </summary>
	public class DelayedCommitToolDisplayListVM : AbstractToolDisplayListVM
	{
		protected readonly int mDeviceToolId;

		public DelayedCommitToolDisplayListVM( IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId ) : base( info, employee, deviceLocationId )
		{

			using ( DbConnection dbConnection = DalFactory.GetDbConnection( mInfo.DbConnectionString ) )
			{
				dbConnection.Open();
				// Reads ToolId.Value directly, so construction throws if the location has no
				// device record or that device has no tool id.
				mDeviceToolId = new WcfDeviceGetter( dbConnection ).GetByInventoryLocationId( deviceLocationId ).ToolId.Value;
			}

			// Tools loaded by the base constructor need callbacks here, because kit inspection and
			// tool lookups resolve against this list.
			foreach ( var tool in Tools )
				AddToolCallbacks( tool );
		}

		/// <summary>
		/// Here we want to make sure that if restock is enabled, parent/kits that are not owned still step through the inspection process.
		/// </summary>
		protected void CheckChildrenForVerification(ToolDisplay tool)
		{
			// Captured once from the top tool so every level of the recursion acts on the same
			// issue or return intent.
			bool issuedToolIsChanged = tool.IssuedToolIsChanged;
			bool isIssuing = tool.QuantityToIssue > 0;
			bool isReturning = tool.QuantityToReturn > 0;

			recursion(tool);
			void recursion(ToolDisplay kit)
			{
				// Materialized before iterating, so callbacks that change tools do not alter the
				// set of children being walked.
				IEnumerable<ToolDisplay> children = Tools.Where(x => x.ToolInfo.ParentToolID == kit.Id).ToList();

				foreach (ToolDisplay child in children)
				{
					// Issued children are skipped along with their own children, since the
					// recursion only continues inside this branch.
					if (child.IsIssued /* We only want to interrupt non-issued children so */ == false)
					{
						if (issuedToolIsChanged)
						{
							if (isIssuing)
							{
								// If the tool is a durable AND NOT already issued AND the system allows the pick up to occur (does not have to immediately be checked-in), then prompt.
								if (child.MasterTool.IssueVerify.HasValue)
								{
									// A durable qualifies only while it has no issued record; any
									// other tool qualifies only while some quantity is available.
									if ((child.MasterTool.IssueBehavior.IsDurable() && child.IssuedTool == null)
									|| (child.QuantityAvailable > 0))
									{
										// Arguments are the child, true for issue, and true to
										// force the update.
										child.IssuedStateChange_VerificationUpdate?.Invoke(child, true, true);
									}
								}
							}

							if (isReturning)
							{
								// If the tool is a durable AND currently issued AND the system allows the tool to be dropped-off (does not have to be immediately verified), then prompt.
								// This condition could be an issue with auto-return happening on pull tools which will cause the drop off to overlay to appear.
								if (child.MasterTool.ReturnVerify.HasValue
									&& ((child.MasterTool.IssueBehavior.IsDurable() && child.IssuedTool == null)
									|| ((child.MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable) && (child.QuantityToReturn > 0))))
								{
									// False marks this as a return verification prompt for the
									// child.
									child.IssuedStateChange_VerificationUpdate?.Invoke(child, false, true);
								}
							}
						}
						else
						{
							// There isn't anything to verify, so just let it finish.
							child.IssuedStateChange_VerificationUpdate?.Invoke(child, null, true);
						}

						// Only parent displays can have children, so the recursion stops at plain
						// tools.
						if (child is ToolParentDisplay)
							recursion(child);
					}
				}
			}
		}

		/// <summary>
		/// To be able to track issued/returned changes, we need to defer updates, until after the verification process has completed, or cancelled to prevent data-corruption.
		/// Because ToolUpdateHandler directly calls the verify overlay, if it is a verifiable event, it will defer updating until later. 
		/// However, the revert will still attempt to update and cause the initial state to not be registered.
		/// 
		/// We can track changes down the callback chain which is opposite of this, forcing updates down the kit children.
		/// </summary>
		protected override void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
		{
			// Changed tools are held back so a pending verification keeps its initial state; a
			// forced update always passes through.
			if ((oldTool as AbstractToolDisplay)?.IsChanged != true || updateWasManuallyForced)
				base.ToolUpdateHandler(oldTool, newTool, deferListRefresh, updateWasManuallyForced);
		}

		protected void AddToolCallbacks(ToolDisplay tool)
		{
			// Lookups run against the current Tools list, so a tool that has left the list comes
			// back as null.
			ToolCallbacks.AddCallbacks( mInfo, tool, id => Tools.FirstOrDefault( t => t.Id == id ));

			if( tool is ToolParentDisplay parent )
				parent.KitInspectionCallback = (theTool, previousFinishType, postVerificationCallback, issuedOverride, skipInspections) => new ParentInspectionManager( mInfo, theTool, Tools, postVerificationCallback, Employee, previousFinishType, issuedOverride, skipInspections);
		}

		protected override void Refresh(bool rebuildList = false)
		{
			// Computed before the base refresh so the alert flag is already current when the list
			// redraws.
			AllUsersStats.DeviceHasAlerts = DeviceStatusHelper.IsDeviceStatusAlerted( mInfo, mDeviceToolId );
			base.Refresh(rebuildList);
		}

		protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates( int? employeeId ) => Tools.OnDemandVerificationCandidates_ToolCrib( employeeId );

		protected override void HandleOnDemandConfirmVerificationRequest() => Tools.LaunchOnDemandVerification_ToolCrib( mInfo, GetShownEmployeeId(), () => Refresh(), OverlayFinishTypes.Cancel );

		/// <summary>
		/// The current employee filter is applied only when shown users are enabled and a real
		/// pre-activate mode is chosen.
		/// </summary>
		protected override void LaunchToolSearchVM( Filters.FilterInventoryPreActivateModes mode ) => new ToolSearchDelayedCommitVM( Tools, mInfo, mode, ShowCurrentUser && mode != Filters.FilterInventoryPreActivateModes.NoFilter ? (int?)Employee.Id : null, Employee ).Launch();
	}
}
