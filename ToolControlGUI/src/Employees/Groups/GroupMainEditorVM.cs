/*
 * Builds the group editor screen from six child editors, each registered through AddChildEditor as
 * soon as it is created. Saving bundles the info tab's group with the site-profile and member
 * lists from the other two tabs into one WcfGroupUpdate, wrapped in a GroupGuiUpdater. Deleting
 * and restoring use the same updater type but change only the group's deactivated flag. Creating a
 * group first settles on a home site, either the current site or one chosen in a picker overlay,
 * and then reports the outcome through the caller's callback.
 */
using System;
using System.Data.Common;
using System.Windows;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.AdminClient;
using Common;
using ToolControlGUI.Locations;
using ToolControlDatabase.Update;
using ToolControlDatabase.Getters;
using ToolControlDatabase;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Group editor screen: owns the tab editors and bundles their data into one group update.
    /// </summary>
    public class GroupMainEditorVM : AbstractMainEditorVM
    {
        public GroupInfoEditorVM InfoEditor { get; }
        public GroupIdCardVM IdCard { get; }

        public GroupEmployeesVM EmployeesEditor { get; }
        public GroupLocationsVM LocationsEditor { get; }
        public GroupSubscriptionsVM SubscriptionsEditor { get; }
        public Shared.FileManagement.Attachments.AttachmentsVM AttachmentsVM { get; }

        public GroupMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            IdCard = new GroupIdCardVM(info);
            AddChildEditor(IdCard);
            InfoEditor = new GroupInfoEditorVM(info);
            AddChildEditor(InfoEditor);
            LocationsEditor = new GroupLocationsVM(info);
            AddChildEditor(LocationsEditor);
            EmployeesEditor = new GroupEmployeesVM(info);
            AddChildEditor(EmployeesEditor);
            SubscriptionsEditor = new GroupSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);
            AttachmentsVM = new Shared.FileManagement.Attachments.AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Group, Permissions.Update);
            AddChildEditor(AttachmentsVM);
        }        

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Group is the info editor's own object, so edits made in that tab are sent as they
            // stand. A tab that returns null for its list leaves that part of the group unchanged.
            var update = new WcfGroupUpdate
            {
                Group = InfoEditor.Group,
                LocationProfiles = LocationsEditor?.GetUpdateData(),
                Employees = EmployeesEditor?.GetUpdateData()
            };
            // The caller receives the updater through the callback.
            callback.Invoke(new GroupGuiUpdater(update));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            
            var update = new WcfGroupUpdate();
            // This is the same instance the info editor holds, so the Deactivated change below is
            // also seen through InfoEditor.Group.
            update.Group = InfoEditor.Group;
            // Deleting or restoring changes only the deactivated flag, so site profiles and
            // members are left untouched.
            update.LocationProfiles = null;
            update.Employees = null;
            // restore true clears Deactivated; false (delete) sets it.
            update.Group.Deactivated = !restore; // restore = true, not deactivated !

            return new GroupGuiUpdater(update);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Any selection that is not a WcfGroup, including null, gives -1.
            if (newSelection is not WcfGroup group)
                return -1;
            return group.HomeLocationId;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                var perms = new LocationTreeDb(conn);
                var locGetter = new WcfLocationGetter(conn);
                var currentLoc = locGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
                // The current site is used directly only when the user may create there and its
                // type can be a group home; otherwise a site is picked.
                if (perms.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.Create)
                   && currentLoc.LocationType.IsValidGeneralHomeLocation())
                {
                    // The int overload sets up the new item for the given site, which becomes the
                    // new group's home site.
                    CreateNewItem(Info.CurrentLocation.Id);
                    OnCreateNewResult(true);
                } 
                else
                {
                    // OnCreateNewResult is captured so the picker's callback can report the
                    // outcome; this branch reports nothing itself.
                    var callback = new Action<LocationTreeDisplay>((x) => OnHomeLocationPicked(x, OnCreateNewResult));
                    // No startIndex is passed, unlike the home-site picker in the info tab. The
                    // list is limited by the Create permission, the same right checked for the
                    // current site above.
                    var overlay = new LocationTreePickerOverlayVM(
                        info: Info,
                        permission: Permissions.Create,
                        callback: callback,
                        msg: ToolControlSystem.LocalizedText.GUIStrings.SelectHomeLocation);
                    overlay.Launch();
                }
            }
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // No permissions loaded yet means adding or removing is not allowed.
            return mPermissions?[(int)Permissions.Create] ?? false;
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                // The picked site's id is used as the new group's home site, and success is
                // reported.
                CreateNewItem(selection.Id);
                OnCreateNewResult(true);
            } 
            else
            {
                // Cancelling the picker leaves nothing pending and reports that nothing was
                // created.
                IsChanged = false;
                OnCreateNewResult(false);
            }
        }
    }
}
