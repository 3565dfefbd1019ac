using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools {
	/// <summary>
	/// a class for a tool in the tools category being displayed in 1 of the tables
	/// </summary>
	public class ToolInstanceDisplay : NotifyPropertyChangedBase, IDisposable {
		/// <summary>
		/// employee we consider to be the current employee
		/// </summary>
		private readonly WcfEmployee
			mResponsibleEmployee;

		/// <summary>
		/// describes the device from that tool's point of view
		/// </summary>
		public ToolInstanceDisplay(IDisplayManagerInfo info, ToolDisplay tool, WcfEmployee responsibleEmployee, bool useFilterGrouping = false)
		{
			Info = info;

			mResponsibleEmployee = responsibleEmployee;
			Tool = tool;
			// Removing any existing "ToolInstanceDisplay" callback first keeps the key unique, so
			// a tool reused by a new display never holds two entries under the same key. Dispose
			// removes the key only while it still holds this display's callback.
			Tool.ChangedCallbacks.Remove("ToolInstanceDisplay");
			Tool.ChangedCallbacks.Add("ToolInstanceDisplay", OnToolChanged);
			OnToolChanged(Tool);
			// Must run after Tool and mResponsibleEmployee are set, because the label reads the
			// issued tool and compares its employee id with the responsible employee.
			GroupingLabel = GetGroupingLabel(useFilterGrouping);

			EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_EditInstanceCommand,
				HandlerType.DisplayOverlay_Background, true) {
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => EditInstanceCommandExecute()
			};

			IssueCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_IssueCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => IssueCommandExecute(),
				CanExecuteDelegate = x => IssueCommandCanExecute()
			};

			IssueCancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_IssueCancelCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => IssueCancelCommandExecute(),
				CanExecuteDelegate = x => IssueCancelCommandCanExecute()
			};

			ReturnCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_ReturnCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => ReturnCommandExecute(),
				CanExecuteDelegate = x => ReturnCommandCanExecute()
			};

			ReturnCancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_ReturnCancelCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => ReturnCancelCommandExecute(),
				CanExecuteDelegate = x => ReturnCancelCommandCanExecute()
			};

			QuantityIssuedUpCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_QuantityIssuedUpCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => QuantityIssuedUpCommandExecute(),
				CanExecuteDelegate = x => QuantityIssuedUpCommandCanExecute()
			};

			QuantityIssuedDownCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_QuantityIssuedDownCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => QuantityIssuedDownCommandExecute(),
				CanExecuteDelegate = x => QuantityIssuedDownCommandCanExecute()
			};

			QuantityReturnedUpCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_QuantityReturnedUpCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => QuantityReturnedUpCommandExecute(),
				CanExecuteDelegate = x => QuantityReturnedUpCommandCanExecute()
			};

			QuantityReturnedDownCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.ToolInstanceDisplay_QuantityReturnedDownCommand,
				HandlerType.DisplayOverlay_Background, true) {
				ExecuteDelegate = x => QuantityReturnedDownCommandExecute(),
				CanExecuteDelegate = x => QuantityReturnedDownCommandCanExecute()
			};
		}

		/// <summary>
		/// A group of parameters used in many of our GUI elements
		/// </summary>
		public IDisplayManagerInfo Info { get; }

		/// <summary>
		/// the data model tool
		/// </summary>
		public ToolDisplay Tool { get; }

		/// <summary>
		/// edit this instance of the tool
		/// </summary>
		public ICommand EditInstanceCommand { get; }

		/// <summary>
		/// execute the edit this instance of the tool command
		/// </summary>
		private void EditInstanceCommandExecute()
		{
			new SessionToolOverlayVM(Info, Info.CurrentEmployee, Tool, false, true).Launch();
		} //EditInstanceCommandExecute ()

		/// <summary>
		/// perform issue for 1 of this tool
		/// </summary>
		public ICommand IssueCommand { get; }

		/// <summary>
		/// execute the issue command
		/// </summary>
		private void IssueCommandExecute()
		{
			CreateIssuedTool();
		} //IssueCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the issue command
		/// </summary>
		private bool IssueCommandCanExecute()
		{
			// A tool can only be newly issued when it is neither issued in this session nor
			// carrying an issue that already existed before.
			return !Tool.IsIssued && !Tool.PreexistingIssue;
		} //IssueCommandCanExecute ()

		/// <summary>
		/// cancel the issue of 1 of this tool
		/// </summary>
		public ICommand IssueCancelCommand { get; }

		/// <summary>
		/// execute the cancel issue command
		/// </summary>
		private void IssueCancelCommandExecute()
		{
			// Passing 0 cancels the issue made in this session and leaves the tool with nothing
			// issued.
			Tool.IssueCancel(0);
		} //IssueCancelCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the cancel issue command
		/// </summary>
		private bool IssueCancelCommandCanExecute()
		{
			return Tool.CanCancelIssue();
		} //IssueCancelCommandCanExecute ()

		/// <summary>
		/// return 1 of this tool's preexisting issue
		/// </summary>
		public ICommand ReturnCommand { get; }

		/// <summary>
		/// execute the return command
		/// </summary>
		private void ReturnCommandExecute()
		{
			// Returning is expressed by dropping the adjusted issued quantity to zero rather than
			// by a separate return call. It is only enabled for a preexisting issue.
			Tool.AdjustedIssuedQuantity = 0;
		} //ReturnCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the return command
		/// </summary>
		private bool ReturnCommandCanExecute()
		{
			return Tool.IsIssued && Tool.PreexistingIssue;
		} //ReturnCommandCanExecute ()

		/// <summary>
		/// cancel the return of 1 of this tool
		/// </summary>
		public ICommand ReturnCancelCommand { get; }

		/// <summary>
		/// execute the cancel return command
		/// </summary>
		private void ReturnCancelCommandExecute()
		{
			// Passing 1 restores the single unit that the return command had cleared.
			Tool.ReturnCancel(1);
		} //ReturnCancelCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the cancel return command
		/// </summary>
		private bool ReturnCancelCommandCanExecute()
		{
			return Tool.CanCancelReturn();
		} //ReturnCancelCommandCanExecute ()

		/// <summary>
		/// up the quantity issued
		/// </summary>
		public ICommand QuantityIssuedUpCommand { get; }

		/// <summary>
		/// execute the quantity up issued command
		/// </summary>
		private void QuantityIssuedUpCommandExecute()
		{
			// The first press on an unissued tool creates the issue with IssueOne; later presses
			// raise the quantity on the issue that now exists.
			if (IssueCommandCanExecute()) {
				CreateIssuedTool();
			} else {
				if (Tool.QuantityIssuedUpCanExecute()) {
					Tool.QuantityIssuedUpExecute();
				} //if
			} //else
		} //QuantityIssuedUpCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the quantity up issued command
		/// </summary>
		private bool QuantityIssuedUpCommandCanExecute()
		{
			// This must stay in step with the execute branches, so the up button is enabled
			// whenever either branch could act.
			return IssueCommandCanExecute() || Tool.QuantityIssuedUpCanExecute();
		} //QuantityIssuedUpCommandCanExecute ()

		/// <summary>
		/// down the quantity issued
		/// </summary>
		public ICommand QuantityIssuedDownCommand { get; }

		/// <summary>
		/// execute the quantity down issued command
		/// </summary>
		private void QuantityIssuedDownCommandExecute()
		{
			Tool.QuantityIssuedDownExecute();
		} //QuantityIssuedDownCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the quantity down issued command
		/// </summary>
		private bool QuantityIssuedDownCommandCanExecute()
		{
			return Tool.QuantityIssuedDownCanExecute();
		} //QuantityIssuedDownCommandCanExecute ()

		/// <summary>
		/// up the quantity returned
		/// </summary>
		public ICommand QuantityReturnedUpCommand { get; }

		/// <summary>
		/// execute the quantity up returned command
		/// </summary>
		private void QuantityReturnedUpCommandExecute()
		{
			Tool.QuantityToReturn ++;
		} //QuantityReturnedUpCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the quantity up returned command
		/// </summary>
		private bool QuantityReturnedUpCommandCanExecute()
		{
			// Only quantity-issued tools can return part of an issue. The count to return may not
			// exceed what is currently issued, so with 3 issued it stops at 3.
			return Tool.MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable && Tool.AdjustedIssuedQuantity > Tool.QuantityToReturn;
		} //QuantityReturnedUpCommandCanExecute ()

		/// <summary>
		/// down the quantity returned
		/// </summary>
		public ICommand QuantityReturnedDownCommand { get; }

		/// <summary>
		/// execute the quantity down returned command
		/// </summary>
		private void QuantityReturnedDownCommandExecute()
		{
			Tool.QuantityToReturn --;
		} //QuantityReturnedDownCommandExecute ()

		/// <summary>
		/// decide if the business logic will allow the quantity down returned command
		/// </summary>
		private bool QuantityReturnedDownCommandCanExecute()
		{
			// This keeps QuantityToReturn from going below zero.
			return Tool.MasterTool.IssueBehavior == IssueBehavior.ReturnableConsumable && Tool.QuantityToReturn > 0;
		} //QuantityReturnedDownCommandCanExecute ()

		/// <summary>
		/// perform the create issue method
		/// </summary>
		public void CreateIssuedTool()
		{
			Tool.IssueOne(mResponsibleEmployee, Info.EventInfo);
		} //CreateIssuedTool ()

		/// <summary>
		/// internal sorting label
		/// </summary>
		public NameId GroupingLabel { get; set; }

		/// <summary>
		/// convert are grouping criteria into a number and a string
		/// </summary>
		public NameId GetGroupingLabel(bool useFilterGrouping)
		{
			string filterHeader = GUIStrings.Filtered + ": ";
			string headerText;
			int sortNumber;
			// No issued tool, or an issued record with quantity 0, both count as available. Kit
			// items sort after loose items, with sort number 1 against 0.
			if (Tool.IssuedTool == null || Tool.IssuedTool.IssuedTool.Quantity == 0) {
				if (Tool.IsInKit) {
					sortNumber = 1;
					headerText = GUIStrings.Kit + " - " + GUIStrings.QuantityAvailable;
				} else {
					sortNumber = 0;
					headerText = GUIStrings.QuantityAvailable;
				}
			} else if (Tool.IssuedTool.IssuedTool.EmployeeId == mResponsibleEmployee.Id) {
				sortNumber = 3;
				headerText = GUIStrings.Issued + "(" + mResponsibleEmployee.DisplayName + ")";
			} else {
				sortNumber = 2;
				headerText = GUIStrings.Issued;
			} //else
			string headerValue;

			if (useFilterGrouping) {
				// Filtered groups are shifted by 4 so that they sort after every unfiltered group.
				// For example, available becomes 4 and issued to me becomes 7.
				sortNumber += 4;
				headerValue = filterHeader + headerText;
			} else {
				headerValue = headerText;
			}

			return new NameId(sortNumber, headerValue);
		} //GetGroupingLabel ()

		/// <summary>
		/// manages our color view for this instance of a tool
		/// </summary>
		public ConditionViewTypes ConditionViewCondition
		{
			get { return mConditionViewCondition; }
			private set {
				// Raising the event only on a real change avoids redundant redraws when a tool
				// change leaves the condition the same.
				if (value != mConditionViewCondition)
				{
					mConditionViewCondition = value;
					OnPropertyChanged(nameof(ConditionViewCondition));
				}
			}
		}

		/// <summary>
		/// manages our color view for this instance of a tool
		/// </summary>
		private ConditionViewTypes mConditionViewCondition;

		/// <summary>
		/// manages our color view for this instance of a tool
		/// </summary>
		private void OnToolChanged(ToolDisplay tool)
		{
			// Issue/Return
			var isIssuedNonReturnable = tool.IsIssuedNonReturnable;
			var isIssuedReturnable = tool.IsIssuedReturnable;

			// Tool Status
			var isStatusAlerted = tool.IsStatusAlerted;

			// Tool Maintenance
			var isMaintenanceAlerted = tool.IsMaintenanceAlerted;
			var isMaintenanceWarned = tool.IsMaintenanceWarned;

			// The colour state is computed at construction and recomputed when the tool reports
			// a change.
			ConditionViewCondition = ConditionViewHelper.UpdateConditionView(
				isStatusAlerted, tool.IsManagedOutOfBox,
				isIssuedReturnable, isIssuedNonReturnable,
				isMaintenanceAlerted, isMaintenanceWarned);
		} //OnToolChanged ()

		/// <summary>
		/// enables us to stop using this instance and dispose of it properly
		/// </summary>
		public void Dispose()
		{
			// Dropping the callback lets the tool stop calling back into a display that is no
			// longer in use.
			if (Tool.ChangedCallbacks.ContainsKey("ToolInstanceDisplay")
				&& ReferenceEquals(Tool.ChangedCallbacks["ToolInstanceDisplay"].Target, this)) {
				Tool.ChangedCallbacks.Remove("ToolInstanceDisplay");
			} //if
		} //Dispose ()
	}  //ToolInstanceDisplay
} //ToolControlGUI.Tools
