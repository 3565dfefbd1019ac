/*
 * Employee picker overlay built on the filtered selector base. It titles itself with the localized
 * Employee text and passes the callback to the base. Its filter is an EmployeeFilterVM with the
 * include flag false, so deactivated employees are never offered.
 */
using System;
using Common;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees
{
	public class EmployeeSelectorOverlayVM : AbstractFilteredSelectorOverlayVM
	{
		public override string Title => GUIStrings.Employee;

		public EmployeeSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
			: base(info, callback)
		{
			
		}

		protected override ConditionLocations ConditionLocation_CancelCommand => ConditionLocations.Initial_EmployeeCancel;

		protected override AbstractComboBoxFilterVM GetMakeFilter(Action changeCallback)
		{
			return new EmployeeFilterVM(Info, changeCallback, false);
		}

	}
}
