/*
 * Keys that identify each filter so it can be added or removed on its own.
 */
namespace ToolControlGUI.Tools.Filters
{
    public enum FilterKeys
    {
        Issued, IssuedEmployee, Alert,
        ManagedOutOfBox, Drawer, 
        StatusTypes, EmployeeTextFilter, EmployeeNoBadgeFilter
    }
}
