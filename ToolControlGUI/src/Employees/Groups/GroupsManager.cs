/*
 * Drives the group list in the admin client. It configures the base display manager with the group
 * editor, a name filter, the group update event and the AddToGroup permission, then supplies the
 * groups the signed-in employee may see. Listing takes the groups whose home location is at or
 * under the current location and keeps those whose home location passes a View check. Loading a
 * single group runs that check first. A location update re-triggers the item update when it
 * concerns the selected group's home location.
 */
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Common;
using ToolControlGUI.AdminClient;
using Microsoft.Practices.Composite.Presentation.Events;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupsManager : BaseDisplayManager
    {
        public GroupsManager(IDisplayManagerInfo info) : base(info
            , new AdminDisplayManagerConfig()
            {
                DetailsControl = new GroupMainEditorVM(info),
                FilterChoices = new List<string>{GUIStrings.Name},
                ObjectUpdateEvent = info.EventManager.GetEvent<GroupUpdateEvent>(),
                AddPermission = Permissions.AddToGroup
            }, ConditionLocations.GroupsManager, ConditionLocations.GroupsManagerAddButton, ConditionLocations.GroupsManagerRemoveButton, ConditionLocations.GroupsManagerUndoButton, ConditionLocations.GroupsManagerApplyButton, ConditionLocations.GroupsManagerShowDeactivatedCheckBox, true)
        {
            // A strong subscription on the UI thread; Dispose unsubscribes before calling the base
            // Dispose.
            info.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread, true);
        }

        /// <summary>
        /// Updates to other locations, and selections that are not groups, are ignored.
        /// </summary>
        private void OnLocationUpdated(int locationId)
        {
            WcfGroup group = SelectedScreenObject as WcfGroup;
            if (group != null && group.HomeLocationId == locationId)
            {
                Common.Log.Write("Group home location updated, triggering update");
                OnItemUpdated(group.Id);
            }
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            base.Dispose();
        }

        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // - get all the groups whose home locatons are at or under employee's selected locations
            // - filter out any groups whose home locations employee doesn't have permission to view
            List<IScreenObject> result = new List<IScreenObject>();
            var locTree = new LocationTreeDb(dbConnection);
            var groupDb = new WcfGroupGetter(dbConnection);
            var locations = groupDb.FilterByHomeLocationAncestor(mInfo.CurrentLocation.Id);
            // Grouping by home location means one PermissionCheck per distinct location instead of
            // per group; for example, five groups spread over two locations cost two checks, and
            // every group at a passing location is kept.
            var locations2 = locations.GroupBy(x => x.HomeLocationId);
            foreach (var group in locations2)
            {
                if (locTree.PermissionCheck(mInfo.CurrentEmployee.Id, group.Key, Permissions.View))
                {
                    foreach (var g in group)
                    {
                        result.Add(g);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when there is no signed-in employee or current location, when the id is
        /// unknown, or when View is denied at the group's home location. Otherwise the group is
        /// fetched again through GetByIdAndHomeLocationAncestor with the current location, which
        /// matches the scope of the list.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            WcfGroupGetter groupGetter = new WcfGroupGetter(dbConnection);
            WcfGroup group = groupGetter.GetByPrimaryKey(itemId);
            LocationTreeDb locTree = new LocationTreeDb(dbConnection);
            if (mInfo.CurrentEmployee != null && mInfo.CurrentLocation != null && group != null &&
                locTree.PermissionCheck(mInfo.CurrentEmployee.Id, group.HomeLocationId, Permissions.View))
            {
                return groupGetter.GetByIdAndHomeLocationAncestor(group.Id, mInfo.CurrentLocation.Id);
            }
            else
            {
                return null;
            }
        }
    }
}
