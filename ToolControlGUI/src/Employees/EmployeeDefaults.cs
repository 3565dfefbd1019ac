/*
 * Holds two static placeholders, an employee with Id -1 and an org location with Id 1, both named
 * with the localized Locked text.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public static class EmployeeDefaults
	{
		public static readonly WcfEmployee EmployeeLocked = new WcfEmployee {Id = -1, LastName = GUIStrings.Locked};
		public static readonly WcfLocation LocationLocked = new WcfLocation(LocationTypes.OrgLocation) { Id = 1, Name = GUIStrings.Locked };
	}
}
