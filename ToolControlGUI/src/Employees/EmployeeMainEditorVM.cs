/*
 * Builds the employee editor from child editors for details, ID card, locations, groups,
 * subscriptions and attachments, each registered with the base editor. Their data is packed into a
 * WcfEmployeeUpdate for saving, deactivating or restoring. A new employee needs a home location.
 * The current location is used when the user may add there and it is a valid home location;
 * otherwise a picker overlay asks for one. A command launches a bulk custody transfer of the
 * employee's issued tools, gated by a permission check that is cached per signed-in employee.
 */
using System;
using System.Data.Common;
using System.Windows.Input;

using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Subscriptions;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlGUI.AdminClient;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.DisplayClasses;
using static ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// ViewModel and relay command implementation for EmployeeMainEditorView.
    /// </summary>
    public class EmployeeMainEditorVM : AbstractMainEditorVM
    {
        /// <summary>
        /// Each child editor is passed to AddChildEditor right after it is created, and the same
        /// instances are exposed through the get-only properties for binding.
        /// </summary>
        public EmployeeMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            InfoEditor = new EmployeeInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            IdCard = new EmployeeIdCardVM(info);
            AddChildEditor(IdCard);

            LocationsEditor = new EmployeeLocationsVM(info);
            AddChildEditor(LocationsEditor);

            GroupsEditor = new EmployeeGroupsVM(info);
            AddChildEditor(GroupsEditor);

            SubscriptionsEditor = new EmployeeSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);

            AttachmentsVM = new AttachmentsVM(info, ObjectTypes.Employee, Permissions.Edit);
            AddChildEditor(AttachmentsVM);

            // Errors from this command go to the error handler tied to the CustodyTransfer
            // condition location.
            CustodyTransferIssuedToolsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.CustodyTransfer, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = new Predicate<object>((x) => CustodyTransferIssuedToolsCommandCanExecute()),
                ExecuteDelegate = new Action<object>((x) => CustodyTransferIssuedToolsCommandExecute())
            };
        }

        /// <summary>
        /// The update is passed to the callback instead of being returned. The locations and groups
        /// parts use null-conditional calls, so a null editor leaves them null. The locations part
        /// is also null when that editor has no changes. The new image path from the info editor
        /// travels with the update.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            WcfEmployeeUpdate updateInfo = new WcfEmployeeUpdate
            {
                Employee = InfoEditor.Employee,
                EmployeeAccess = InfoEditor.GetEmployeeAccessUpdate(),
                LocationProfiles = LocationsEditor?.GetUpdateData(),
                Groups = GroupsEditor?.GetUpdateData()
            };

            callback(new EmployeeGuiUpdater(updateInfo, InfoEditor.NewImageFilePath));
        }

        /// <summary>
        /// Sends only the employee record with its Deactivated flag set from restore: restore true
        /// clears the flag and false sets it. Access, location profiles and the image path stay
        /// null. The flag is written on the info editor's own Employee object.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            WcfEmployeeUpdate updateInfo = new WcfEmployeeUpdate();
            updateInfo.Employee = InfoEditor.Employee;
            updateInfo.EmployeeAccess = null;
            updateInfo.LocationProfiles = null;
            updateInfo.Groups = null;
            updateInfo.Employee.Deactivated = !restore;
            
            return new EmployeeGuiUpdater(updateInfo, null);
        }

        public EmployeeInfoEditorVM InfoEditor { get; }

        public EmployeeIdCardVM IdCard { get; }

        /// <summary>
        /// Any selection that is not a WcfEmployee maps to -1; otherwise the result is the
        /// employee's home location id.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            WcfEmployee newEmployee = newSelection as WcfEmployee;

            if (newEmployee == null)
            {
                return -1;
            }

            return newEmployee.HomeLocationId;
        }

        /// <summary>
        /// The picker is skipped only when both checks pass: Add permission at the current location
        /// and a location type that is valid as a general home location. Otherwise the overlay is
        /// launched, and OnCreateNewResult is called from OnHomeLocationPicked instead of here.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                var locTree = new LocationTreeDb(dbConnection);
                var locGetter = new WcfLocationGetter(dbConnection);
                WcfLocation currentLocation = locGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
                bool validToAddHere = (locTree.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.Add) && currentLocation.LocationType.IsValidGeneralHomeLocation());
                if (validToAddHere)
                {
                    CreateNewItem(Info.CurrentLocation.Id);
                    OnCreateNewResult(true);
                }
                else
                {
                    var overlay = new LocationTreePickerOverlayVM(Info, Permissions.Add, GUIStrings.SelectHomeLocation, null, (x) => OnHomeLocationPicked(x, OnCreateNewResult));
                    overlay.Launch();
                }
            }
        }

        /// <summary>
        /// Allowed only once permissions are loaded, when the selected item is not the signed-in
        /// employee, and when the Add entry is set; the enum value is used as the index into the
        /// permissions array.
        /// </summary>
        public override bool CanAddRemoveSelectedItem()
        {
            return mPermissions != null && mSelectedId != Info.CurrentEmployee?.Id && mPermissions[(int)Permissions.Add];
        }

        /// <summary>
        /// A null selection means no home location was picked: IsChanged is cleared and the caller
        /// is told that creation failed.
        /// </summary>
        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                CreateNewItem(selection.Id);
                OnCreateNewResult(true);
            }
            else
            {
                IsChanged = false;
                OnCreateNewResult(false);
            }
        }

        public EmployeeLocationsVM LocationsEditor { get; }

        public EmployeeGroupsVM GroupsEditor { get; }

        public EmployeeSubscriptionsVM SubscriptionsEditor { get; }

        public AttachmentsVM AttachmentsVM { get; }

        public ICommand CustodyTransferIssuedToolsCommand { get; }

        private bool mCurrentEmployeeCanCustodyTransfer;
        /// <summary>
        /// Id of the signed-in employee the cached result belongs to; the initial -1 forces the
        /// first check, and a different signed-in employee forces a recheck.
        /// </summary>
        private int mCurrentEmployeeCustodyTransferPermissionChecked = -1;

        /// <summary>
        /// A new, unsaved employee can't be used for a transfer; otherwise View, Edit and
        /// CustodyTransfer are combined as flags in a single PermissionCheck without a location.
        /// </summary>
        private bool CustodyTransferIssuedToolsCommandCanExecute()
        {
            if (IsNew)
            {
                return false;
            }
            if (mCurrentEmployeeCustodyTransferPermissionChecked != Info.CurrentEmployee.Id)
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    mCurrentEmployeeCanCustodyTransfer =
                        new LocationTreeDb(dbConnection).PermissionCheck(Info.CurrentEmployee.Id, Permissions.View | Permissions.Edit | Permissions.CustodyTransfer);
                    mCurrentEmployeeCustodyTransferPermissionChecked = Info.CurrentEmployee.Id;
                }
            }
            return mCurrentEmployeeCanCustodyTransfer;
        }

        private void CustodyTransferIssuedToolsCommandExecute()
        {
            // Stays -1 when the GUI type is not in the devices table, when the current device has
            // no record, or when it has no inventory location.
            int forQuatebexDeviceLocationId = -1;
            if (Info.GuiType.IsInDevicesTable())
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    WcfDeviceGetter devices = new WcfDeviceGetter(dbConnection);
                    forQuatebexDeviceLocationId = devices.GetForCurrentDevice()?.InventoryLocationId ?? forQuatebexDeviceLocationId;
                }
            }

            // The overlay is launched first and is then given the employee whose issued tools are
            // to be transferred.
            var overlay = new CustodyBulkTransferVM(Info, null, null, forQuatebexDeviceLocationId);
            overlay.Launch();
            overlay.TransferCustody(InfoEditor.Employee);

        }
    }
}
