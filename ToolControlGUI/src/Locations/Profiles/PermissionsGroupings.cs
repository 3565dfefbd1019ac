using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// The permissions shown under each group header of the profile permissions grid. Every
    /// permission of a profile stands in one group; the status group also gets a set and a clear row
    /// per status type.
    /// </summary>
    public static class PermissionsGroupings
    {
        public static readonly List<Permissions> EmployeeGroupPermissions = new List<Permissions>
        {
            Permissions.AdminAccessEdit, Permissions.BadgeEdit, Permissions.CanAssignTools, Permissions.CanChangeHomeLocation,
            Permissions.CanEditAdminAccess, Permissions.CanEditBadge, Permissions.CanEditContactInfo, Permissions.CanEditInfo,
            Permissions.CanEditPhoto, Permissions.CanEditTempBadge, Permissions.CanViewContactInfo, Permissions.ContactInfoEdit,
            Permissions.Employee_NotInUse2, Permissions.EmployeeAddRemove, Permissions.EmployeeCertificationsEdit,
            Permissions.EmployeeCertificationsEditInclAdd, Permissions.EmployeeInfoEdit, Permissions.EmployeeInfoView,
            Permissions.Employees, Permissions.ManageToolCribAttendant, Permissions.ManageToolCribEmployee, Permissions.SecurityEditUsers
        };

        public static readonly List<Permissions> LocationGroupPermissions = new List<Permissions>
        {
            Permissions.AddNewLocationsFromList, Permissions.AdminData_HomeLocations_Search, Permissions.CAN_MODIFY_AUDIT_TYPES,
            Permissions.CAN_MODIFY_TOOBOARD, Permissions.CAN_SET_BLDG_FLR_SECT_DD_PRFXS, Permissions.AdminLocations_Attachments_Edit,
            Permissions.AdminLocations_HomeLocations_Search, Permissions.CreateLocationGenerics, Permissions.CreateLocations,
            Permissions.CreateLocationsChild, Permissions.DepositWL, Permissions.EDIT_COMPANY, Permissions.EDIT_PLANT_ETC,
            Permissions.EditLocation, Permissions.FavoritesEditor, Permissions.KioskDeliveryDestination_Access,
            Permissions.LocationEmployeesEditCustom, Permissions.LocationEventView, Permissions.LocationInfoView,
            Permissions.LocationOverviewView, Permissions.Resources_ViewResourceAsSourceSearch
        };

        public static readonly List<Permissions> GroupGroupPermissions = new List<Permissions>
        {
            Permissions.AddToGroup, Permissions.EditGroup, Permissions.GroupManagement, Permissions.GroupMemberChange
        };

        public static readonly List<Permissions> DeviceAccessGroupPermissions = new List<Permissions>
        {
            Permissions.Device_LDAPint8, Permissions.Device_LDAPint9, Permissions.Device_LogIn, Permissions.DiagnosticLevel,
            Permissions.Diagnostics, Permissions.DropOffOverride, Permissions.GUI_EditDeviceInfo, Permissions.GUI_EditDeviceManagerSettings,
            Permissions.MaintenanceSupervisorLevel, Permissions.OperatorLevel, Permissions.ServicePersonnelLevel, Permissions.StationManagement,
            Permissions.StationVerify, Permissions.StationVerifyBypass, Permissions.Supervisor, Permissions.SystemSetupLevel,
            Permissions.TakeCheckOutTool, Permissions.ToolTransaction
        };

        /// <summary>
        /// Holds no fixed permission: its rows are the set and clear rows of the status types.
        /// </summary>
        public static readonly List<Permissions> ToolStatusGroupPermissions = new List<Permissions>();

        public static readonly List<Permissions> SystemGroupPermissions = new List<Permissions>
        {
            Permissions.Add, Permissions.Audit, Permissions.ConfigureSystemPermission, Permissions.Create, Permissions.CreatePermissions,
            Permissions.DownloadServiceLog, Permissions.Edit, Permissions.EDIT_FILE_SERVERS, Permissions.EditDisplayFormatting,
            Permissions.EditProfiles, Permissions.FullServiceAccess, Permissions.Generic, Permissions.Import_ExecuteImport,
            Permissions.Keywords, Permissions.MaintTypes_AddEdit, Permissions.ManageNotifications, Permissions.NoPermission,
            Permissions.NotAllowed, Permissions.Parameters_SmtpServer_Admin, Permissions.Printers,
            Permissions.RestrictProfilesEmployeesTabProfilePermissions, Permissions.SecureMaintenanceSettings,
            Permissions.ToolControl_RFIDeasBadgeParameters_Modify, Permissions.Units_AddEdit, Permissions.Update, Permissions.View
        };

        public static readonly List<Permissions> ToolGroupPermissions = new List<Permissions>
        {
            Permissions.AddPartNumber, Permissions.ChangeToolHomeLocation, Permissions.CustodyTransfer, Permissions.DeactivateTool,
            Permissions.EditAvailableMasterTools, Permissions.EditTool, Permissions.Imp_Tools, Permissions.KitEditorInfo,
            Permissions.Maintenance, Permissions.MasterTools_Edit, Permissions.MasterToolsEditDelete, Permissions.PersonalTools_View,
            Permissions.TCCIT_Tool_Master, Permissions.ToolCustodyTransfer, Permissions.ToolInfoView, Permissions.Tools_Commit,
            Permissions.Tools_Create, Permissions.Tools_View, Permissions.ToolTransferToEmployee, Permissions.TrackingBagsEdit,
            Permissions.ViewHistory, Permissions.ViewTool
        };

        public static readonly List<Permissions> ReportsGroupPermissions = new List<Permissions>
        {
            Permissions.ReportManage_Schedule, Permissions.ReportManage_Share, Permissions.Reports,
            Permissions.WcfScheduledReport_CreateEdit, Permissions.WcfScheduledReport_Delete
        };
    }
}
