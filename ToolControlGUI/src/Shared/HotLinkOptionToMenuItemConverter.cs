/*
 * Builds the hot-link context menu for a set of selected grid items. It takes raw HotLinkOption
 * records, fills in any missing home locations, drops the ones the current employee lacks
 * permission for, and turns the rest into a tree of HotLinkMenuItemVM entries. The first phase,
 * fill-in and filtering, runs on one database connection. The second phase opens short-lived
 * connections per menu group as needed and reuses the status type list loaded in the first. Some
 * lookups go through the WCF service interface instead of the database; failures there are logged
 * and treated as a missing record. The caller's option objects are changed in place, because
 * resolved home locations are written back onto them.
 */
using System.Data.Common;
using System.Collections.Generic;
using System;
using System.Linq;

using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;

using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Printer;

using Common;
using ToolControlGUI.Tools;

namespace ToolControlGUI.Shared
{
    //Converts HotLink options gathered from database to the human-readable menu tree
    //Prepared based on permissions of the system user.
    //Currently only two levels of menu, but this could be recursed to build any number of levels
    public static class HotLinkOptionToMenuItemConverter
    {
        /// <summary>
        /// Returns the top-level menu items, with group headers carrying their children as submenu
        /// lists. selectedItemsCount only controls the leading count header. info supplies the
        /// client type, connection string, current employee, service interface, printers and field
        /// cache. The result is never empty: when the client type has no hot-link support, or when
        /// every option is filtered out or skipped, the list holds only the NoOptions placeholder.
        /// </summary>
        public static List<HotLinkMenuItemVM> Convert(List<HotLinkOption> options, int selectedItemsCount, IDisplayManagerInfo info)
        {
            // Jump-link handling both appends to retVal and inserts headers at index 0, so the
            // final order depends on where the JumpLink group falls among the groups.
            List<HotLinkMenuItemVM> retVal = new List<HotLinkMenuItemVM>();

            if (info.GuiType.SupportsHotLinks())
            {
                List<HotLinkOption> allowedOptions = new List<HotLinkOption>();
                // Loaded once here and read again after this connection closes: by the ClearStatus
                // labels and by every WcfToolDisplayGetter in the menu-building phase.
                List<WcfStatusType> wcfStatuses = null;

                // This connection serves only the home-location fill-in and the permission
                // filtering, and it is disposed before any menu item is built.
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    wcfStatuses = new WcfStatusTypeGetter(conn).GetAll();
                    // profileDb serves one combined permission lookup per distinct home location
                    // in the filtering loop below.
                    ProfileDb profileDb = new ProfileDb(conn);


                    //Home Locations not in the HotLinkOption -
                    //We only need to know the home location when we check to see if we should exclude the current tool by permissions.
                    //When it doesn't fall under that category the value shouldn't be used and having them -1 for this reason is perfectly fine.
                    foreach (var needsHomeLocationOption in options.Where(o => o.HomeLocationId == -1).ToList())
                    {
                        // Only options still marked -1 are resolved, from a snapshot taken with
                        // ToList. Each branch writes the resolved id onto the option itself. A
                        // lookup that returns null leaves -1, which later excludes the option.
                        // Object types without a case here, such as MasterTool, keep -1.
                        switch (needsHomeLocationOption.ObjectType)
                        {
                            case HotLinkObjectTypes.Employee:
                                // Employees and groups carry their own home location, read by
                                // primary key; the ?? -1 keeps the option unresolved when the
                                // record is gone.
                                needsHomeLocationOption.HomeLocationId = new WcfEmployeeGetter(conn).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1;
                                break;
                            case HotLinkObjectTypes.Group:
                                needsHomeLocationOption.HomeLocationId = new WcfGroupGetter(conn).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1;
                                break;
                            case HotLinkObjectTypes.Location:
                                // A location option is its own home location, so its Id is copied
                                // without any lookup.
                                needsHomeLocationOption.HomeLocationId = needsHomeLocationOption.Id;
                                break;
                            case HotLinkObjectTypes.Tool:
                                // Tools read their home location straight from the tool record,
                                // with the same -1 fallback when no tool is found.
                                needsHomeLocationOption.HomeLocationId = new WcfToolGetter(conn).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationID ?? -1;
                                break;
                            case HotLinkObjectTypes.PersonalTool:
                                // The personal tool record comes from the service, and the owner's
                                // home location stands in as the option's home location. For
                                // example, a personal tool owned by employee 12, whose home
                                // location is 4, gets HomeLocationId 4.
                                WcfPersonalTool personalTool = null;
                                try
                                {
                                    ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.LoadInfo, () =>
                                    {
                                        personalTool = info.ServiceInterface.GetPersonalTool(needsHomeLocationOption.Id);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    // A failed service call leaves personalTool null. That flows
                                    // through to -1 below and so hides the option from the menu,
                                    // as the log text states.
                                    Log.Write(Log.Type.ERROR, $@"Error pulling personal tool from service ... assume insufficient permission to exclude from list: {ex}");
                                }
                                // With no personal tool or no owner, -1 is used as the employee
                                // key. The home location only becomes something other than -1 if
                                // an employee record comes back for that key.
                                int employeeId = personalTool?.OwnerId ?? -1;
                                needsHomeLocationOption.HomeLocationId = new WcfEmployeeGetter(conn).GetByPrimaryKey(employeeId)?.HomeLocationId ?? -1;
                                break;
                            case HotLinkObjectTypes.DeviceTransaction:
                                // The only time this occurs is for the History grid which does not use permissions for access. 
                                // Since there is no perms check, set the HomeLocationId to the root
                                // Everything in the system is connected to the root so permissions will never fail.
                                // -1 results in permissions failing.
                                needsHomeLocationOption.HomeLocationId = 1;
                                break;
                        }
                    }

                    //filter out any options the employee does not have permission to see
                    foreach (var locationGroup in options.GroupBy(o => o.HomeLocationId))
                    {
                        // Options whose home location is still -1 are dropped here without any
                        // permission lookup, so they can never reach the menu.
                        if (locationGroup.Key != -1)
                        {
                            // The array is indexed by Permissions enum values. It is fetched once
                            // per distinct home location, so ten options spread over two locations
                            // cost two lookups.
                            bool[] currentEmployeePermissions = profileDb.GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, locationGroup.Key);
                            foreach (var option in locationGroup)
                            {
                                // Each GroupMenuType maps to one test against the location's
                                // permission array. UpdateToolQuantity and PrintTag pass without a
                                // check, and any GroupMenuType without a case here is dropped.
                                switch (option.GroupMenuType)
                                {
                                    case HotLinkMenuGroupTypes.ClearStatus:
                                        // SubId acts as a 1-based offset from ToolStatus in the
                                        // permission array. SubId 1 tests the ToolStatus entry
                                        // itself, and SubId 3 tests the entry two places after it.
                                        // The per-status permissions must therefore sit in that
                                        // order directly after ToolStatus.
                                        if (currentEmployeePermissions[(int)Permissions.ToolStatus + option.SubId - 1])
                                        {
                                            allowedOptions.Add(option);
                                        }
                                        break;
                                    case HotLinkMenuGroupTypes.Scrap:
                                    case HotLinkMenuGroupTypes.DeliverTo:
                                    case HotLinkMenuGroupTypes.CompleteProcess:
                                        // Scrap, DeliverTo and CompleteProcess all share the
                                        // DeactivateTool permission at the option's home location.
                                        if (currentEmployeePermissions[(int)Permissions.DeactivateTool])
                                        {
                                            allowedOptions.Add(option);
                                        }
                                        break;
                                    case HotLinkMenuGroupTypes.UpdateToolQuantity:
                                        allowedOptions.Add(option);
                                        break;
                                    case HotLinkMenuGroupTypes.TransferHomeLocation:
                                        // Changing a home location needs ChangeToolHomeLocation at
                                        // the tool's current home location.
                                        if (currentEmployeePermissions[(int)Permissions.ChangeToolHomeLocation])
                                        {
                                            allowedOptions.Add(option);
                                        }
                                        break;
                                    case HotLinkMenuGroupTypes.PrintTag:
                                        allowedOptions.Add(option);
                                        break;
                                    case HotLinkMenuGroupTypes.JumpLink:
                                        // Jump links choose a permission by object type.
                                        // ViewHistory stays as the fallback for object types
                                        // without a case, and forceAdd skips the final array test
                                        // entirely.
                                        Permissions needsPerm = Permissions.ViewHistory;
                                        bool forceAdd = false;
                                        switch (option.ObjectType)
                                        {
                                            case HotLinkObjectTypes.Employee:
                                                // Employee jumps test the Permissions.None entry of
                                                // the array rather than a specific right.
                                                needsPerm = Permissions.None;
                                                break;
                                            case HotLinkObjectTypes.Group:
                                                needsPerm = Permissions.EditGroup;
                                                break;
                                            case HotLinkObjectTypes.Location:
                                                needsPerm = Permissions.EditLocation;
                                                break;
                                            case HotLinkObjectTypes.Tool:
                                                needsPerm = Permissions.ViewTool;
                                                break;
                                            case HotLinkObjectTypes.PersonalTool:
                                                needsPerm = Permissions.ViewTool;
                                                break;
                                            case HotLinkObjectTypes.DeviceTransaction:
                                                // Device transaction jumps are always allowed,
                                                // matching the root home location assigned to them
                                                // above.
                                                forceAdd = true;
                                                break;
                                            case HotLinkObjectTypes.MasterTool:
                                                // A MasterTool jump is allowed by EditTool at the
                                                // option's home location. Failing that, it is
                                                // allowed by a tree-wide check at HomeLocationId2,
                                                // then at SubId. If all three fail, needsPerm is
                                                // still ViewHistory, so the option can still pass on
                                                // ViewHistory in the test after this switch.
                                                if (currentEmployeePermissions[(int)Permissions.EditTool])
                                                {
                                                    forceAdd = true;
                                                }
                                                else
                                                {
                                                    // One stop to get combined t/f of all locations related to target - sorry it is a bit confusing why this is here
                                                    forceAdd = new LocationTreeDb(conn).PermissionCheck(info.CurrentEmployee.Id, option.HomeLocationId2, Permissions.EditTool);

                                                    // Only check if we still don't have it ( or else this would undo the check )
                                                    if (!forceAdd)
                                                    {
                                                        // Here SubId is passed as a location id to the
                                                        // tree-wide EditTool check.
                                                        forceAdd = new LocationTreeDb(conn).PermissionCheck(info.CurrentEmployee.Id, option.SubId, Permissions.EditTool);
                                                    }
                                                }

                                                break;
                                        }
                                        // This is the single exit for every jump link: either one
                                        // of the checks above forced it, or the chosen entry of
                                        // the location's permission array grants it.
                                        if (forceAdd || currentEmployeePermissions[(int)needsPerm])
                                        {
                                            allowedOptions.Add(option);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                //add details to menu item and build nested VM menu
                if (selectedItemsCount > 1)
                {
                    // With several items selected, a header item with an empty child list leads
                    // the menu. For 3 selected items it reads "(3 ", the localized SelectedItems
                    // text, then ")".
                    retVal.Add(new HotLinkMenuItemVM($@"({selectedItemsCount} {GUIStrings.SelectedItems})", new List<HotLinkMenuItemVM>(0)));
                }
                // GroupBy yields groups in the order their first option appears in allowedOptions,
                // which sets the order of the appended top-level entries.
                foreach (var typeGroup in allowedOptions.GroupBy(o => o.GroupMenuType))
                {
                    switch (typeGroup.Key)
                    {
                        case HotLinkMenuGroupTypes.JumpLink:
                            // Jump targets fill two submenus side by side: JumpTo for navigation
                            // and Forensics for history views. Employees, groups, locations and
                            // tools add to both; the other object types add only to JumpTo.
                            List<HotLinkMenuItemVM> jumpToSubmenuItems = new List<HotLinkMenuItemVM>();
                            List<HotLinkMenuItemVM> forensicsSubmenuItems = new List<HotLinkMenuItemVM>();

                            // A fresh connection is opened because the filtering connection has
                            // already been disposed.
                            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                conn.Open();
                                foreach (var jumpTarget in typeGroup)
                                {
                                    switch (jumpTarget.ObjectType)
                                    {
                                        case HotLinkObjectTypes.Employee:
                                            // Employees, groups and locations whose records no
                                            // longer exist are skipped, so no entry is produced
                                            // for them.
                                            WcfEmployee emp = new WcfEmployeeGetter(conn).GetByPrimaryKey(jumpTarget.Id);
                                            if (emp != null)
                                            {
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(emp.DisplayName,
                                                                                             HotLinkTargetTypes.EmployeesTab,
                                                                                             jumpTarget.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                                // The Forensics entry differs from the JumpTo entry
                                                // only in its target type and in the
                                                // EventLogDataTypes value naming the record kind,
                                                // which is Employees here.
                                                forensicsSubmenuItems.Add(new HotLinkMenuItemVM(emp.DisplayName,
                                                                                                HotLinkTargetTypes.HistoryTabForensics,
                                                                                                jumpTarget.Id,
                                                                                                true,
                                                                                                EventLogDataTypes.Employees));
                                            }
                                            break;
                                        case HotLinkObjectTypes.MasterTool:
                                            // Master tool jumps do no lookup. They pass a null
                                            // display name and forward SubId as an extra
                                            // constructor argument.
                                            jumpToSubmenuItems.Add(new HotLinkMenuItemVM(null,
                                                                                         HotLinkTargetTypes.ToolsTab,
                                                                                         jumpTarget.Id,
                                                                                         true,
                                                                                         EventLogDataTypes.Empty,
                                                                                         jumpTarget.SubId));
                                            break;
                                        case HotLinkObjectTypes.Group:
                                            WcfGroup group = new WcfGroupGetter(conn).GetByPrimaryKey(jumpTarget.Id);
                                            if (group != null)
                                            {
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(group.DisplayName,
                                                                                             HotLinkTargetTypes.GroupsTab,
                                                                                             jumpTarget.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                                forensicsSubmenuItems.Add(new HotLinkMenuItemVM(group.DisplayName,
                                                                                                HotLinkTargetTypes.HistoryTabForensics,
                                                                                                jumpTarget.Id,
                                                                                                true,
                                                                                                EventLogDataTypes.Groups));
                                            }
                                            break;
                                        case HotLinkObjectTypes.Location:
                                            WcfLocation loc = new WcfLocationGetter(conn).GetByPrimaryKey(jumpTarget.Id);
                                            if (loc != null)
                                            {
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(loc.DisplayName,
                                                                                             HotLinkTargetTypes.LocationsTab,
                                                                                             jumpTarget.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                                forensicsSubmenuItems.Add(new HotLinkMenuItemVM(loc.DisplayName,
                                                                                                HotLinkTargetTypes.HistoryTabForensics,
                                                                                                jumpTarget.Id,
                                                                                                true,
                                                                                                EventLogDataTypes.Locations));
                                                // A location that is a device also gets links for
                                                // the tool stored in it: the tool overlay, its
                                                // master tool on the Tools tab, and the managed-out
                                                // issued sub-tab when items were issued or managed
                                                // out from this device.
                                                if (loc.LocationType.IsDevice())
                                                {
                                                    // The device is found by inventory location id. A
                                                    // missing device, or one with no ToolId, adds
                                                    // nothing further.
                                                    int? toolId = new WcfDeviceGetter(conn).GetByInventoryLocationId(jumpTarget.Id)?.ToolId;
                                                    if (toolId.HasValue)
                                                    {
                                                        jumpToSubmenuItems.Add(new HotLinkMenuItemVM(loc.DisplayName,
                                                                                                     HotLinkTargetTypes.ToolsOverlay,
                                                                                                     toolId.Value,
                                                                                                     true,
                                                                                                     EventLogDataTypes.Empty));

                                                        // The master tool is resolved from the tool id so
                                                        // that the Tools tab entry can show its part number
                                                        // and target its id.
                                                        WcfMasterTool masterTool = new WcfMasterToolGetter(conn, info.UserDefinedFieldCache).GetByToolId(toolId.Value);
                                                        jumpToSubmenuItems.Add(new HotLinkMenuItemVM(masterTool.PartNumber,
                                                                                                     HotLinkTargetTypes.ToolsTab,
                                                                                                     masterTool.Id,
                                                                                                     true,
                                                                                                     EventLogDataTypes.Empty));
                                                        // Only a positive count of issued and managed-out
                                                        // items for this location adds the managed-out
                                                        // entry.
                                                        if (new IssuedToolDb(conn).GetCountOfIssuedAndManagedOutFromDevice(jumpTarget.Id) > 0)
                                                        {
                                                            jumpToSubmenuItems.Add(new HotLinkMenuItemVM(loc.DisplayName,
                                                                                                         HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut,
                                                                                                         jumpTarget.Id,
                                                                                                         true,
                                                                                                         EventLogDataTypes.Empty));
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case HotLinkObjectTypes.Tool:
                                            List<WcfStatusType> localWcfStatuses = wcfStatuses;
                                            // One read returns the tool, master tool, pocket,
                                            // issued state and home location together. A missing
                                            // tool adds no entries at all.
                                            WcfToolDisplay toolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, localWcfStatuses).GetByPrimaryKey(jumpTarget.Id);
                                            if (toolDisplay != null)
                                            {
                                                // Both entries are labelled with the part number.
                                                // The overlay targets the individual tool id, and
                                                // the Tools tab targets the master tool id.
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber,
                                                                                             HotLinkTargetTypes.ToolsOverlay,
                                                                                             toolDisplay.Tool.ID,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber,
                                                                                             HotLinkTargetTypes.ToolsTab,
                                                                                             toolDisplay.MasterTool.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));

                                                // The device location type and the pocket drawer
                                                // travel with the Forensics entry. An unknown device
                                                // location gives Undefined, and a tool with no
                                                // pocket gives drawer -1.
                                                LocationTypes deviceType = new WcfLocationGetter(conn).GetByPrimaryKey(toolDisplay.Tool.DeviceLocationID)?.LocationType ?? LocationTypes.Undefined;


                                                forensicsSubmenuItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber,
                                                                                                HotLinkTargetTypes.HistoryTabForensics,
                                                                                                toolDisplay.Tool.ID,
                                                                                                true,
                                                                                                EventLogDataTypes.Tools,
                                                                                                toolDisplay.Tool.DeviceLocationID,
                                                                                                deviceType,
                                                                                                toolDisplay.Pocket?.Drawer ?? -1));

                                                // An issued tool links to whoever holds it. A tool
                                                // that is not issued and not durable gets a
                                                // quantity-update entry instead.
                                                if (toolDisplay.IssuedTool != null)
                                                {
                                                    LocationTreeDb treeDb = new LocationTreeDb(conn);
                                                    if (toolDisplay.IssuedTool.Employee != null)
                                                    {
                                                        // Holders were not part of the earlier filtering, so
                                                        // each is checked here against the location tree.
                                                        // The result is passed as the item's flag instead of
                                                        // true. Employee holders are checked with
                                                        // Permissions.None at their home location.
                                                        bool hasPerm = treeDb.PermissionCheck(info.CurrentEmployee.Id, toolDisplay.IssuedTool.Employee.HomeLocationId, Permissions.None);
                                                        jumpToSubmenuItems.Add(new HotLinkMenuItemVM(toolDisplay.IssuedTool.Employee.DisplayName,
                                                                                                     HotLinkTargetTypes.EmployeesTab,
                                                                                                     toolDisplay.IssuedTool.Employee.Id,
                                                                                                     hasPerm,
                                                                                                     EventLogDataTypes.Empty));
                                                    }
                                                    if (toolDisplay.IssuedTool.Location != null)
                                                    {
                                                        // Location holders need EditLocation at that
                                                        // location for the flag to be set.
                                                        bool hasPerm = treeDb.PermissionCheck(info.CurrentEmployee.Id, toolDisplay.IssuedTool.Location.Id, Permissions.EditLocation);
                                                        jumpToSubmenuItems.Add(new HotLinkMenuItemVM(toolDisplay.IssuedTool.Location.DisplayName,
                                                                                                     HotLinkTargetTypes.LocationsTab,
                                                                                                     toolDisplay.IssuedTool.Location.Id,
                                                                                                     hasPerm,
                                                                                                     EventLogDataTypes.Empty));
                                                    }
                                                }
                                                else if (!toolDisplay.MasterTool.IssueBehavior.IsDurable())
                                                {
                                                    // This entry goes straight into retVal rather than a
                                                    // submenu, so it appears at top level. Its flag is
                                                    // the DeactivateTool check at the tool's home
                                                    // location.
                                                    bool hasPerm = new LocationTreeDb(conn).PermissionCheck(info.CurrentEmployee.Id, toolDisplay.HomeLocation.Id, Permissions.DeactivateTool);
                                                    retVal.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber,
                                                                                     HotLinkTargetTypes.ToolQuantityUpdate,
                                                                                     toolDisplay.Tool.ID,
                                                                                     hasPerm,
                                                                                     EventLogDataTypes.Empty));
                                                }
                                            }
                                            break;
                                        case HotLinkObjectTypes.DeviceTransaction:
                                            // For a device transaction, the option Id is read as a
                                            // master tool key, and only a Tools tab link is
                                            // offered.
                                            WcfMasterTool transactionMasterTool = new WcfMasterToolGetter(conn, info.UserDefinedFieldCache).GetByPrimaryKey(jumpTarget.Id);
                                            if (transactionMasterTool != null)
                                            {
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM(transactionMasterTool.PartNumber,
                                                                                             HotLinkTargetTypes.ToolsTab,
                                                                                             transactionMasterTool.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                            }
                                            break;
                                        case HotLinkObjectTypes.PersonalTool:
                                            // The personal tool comes from the service. A failure
                                            // is logged and leaves item null, so no entry is added
                                            // for it.
                                            WcfPersonalTool item = null;
                                            try
                                            {
                                                ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.LoadPersonalTool, () =>
                                                {
                                                    item = info.ServiceInterface.GetPersonalTool(jumpTarget.Id);
                                                });
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(Log.Type.ERROR, $@"Error pulling personal tool from service: {ex}");
                                            }

                                            if (item != null)
                                            {
                                                // The label is the description and the owner's
                                                // display name joined by " - ", and the entry opens
                                                // the personal tools overlay.
                                                jumpToSubmenuItems.Add(new HotLinkMenuItemVM($@"{item.Description} - {item.OwnerDisplayName}",
                                                                                             HotLinkTargetTypes.PersonalToolsOverlay,
                                                                                             item.Id,
                                                                                             true,
                                                                                             EventLogDataTypes.Empty));
                                            }
                                            break;
                                    }
                                }
                            }

                            // Clients without tab navigation lose every item whose navigation
                            // target is a tab type. Items with no navigation operation are kept,
                            // because ?? false treats them as non-tab.
                            if (!info.GuiType.SupportsHotLinkTabNavigation())
                            {
                                // Only show standard jump-to links for the classic client
                                jumpToSubmenuItems.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() ?? false);
                                forensicsSubmenuItems.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() ?? false);
                            }

                            //Only add Forensics when we have items to navigate to
                            if (forensicsSubmenuItems.Count > 0)
                            {
                                // Forensics is inserted at 0 first and JumpTo second, so JumpTo
                                // ends up first and Forensics second. Both land ahead of the
                                // selected-items header and anything added by earlier groups. An
                                // empty submenu adds no header.
                                retVal.Insert(0, new HotLinkMenuItemVM(GUIStrings.Forensics, forensicsSubmenuItems));
                            }
                            if (jumpToSubmenuItems.Count > 0)
                            {
                                retVal.Insert(0, new HotLinkMenuItemVM(GUIStrings.JumpTo, jumpToSubmenuItems));
                            }

                            break;
                        case HotLinkMenuGroupTypes.ClearStatus:
                            // Status options are grouped by SubId, the status type id, giving one
                            // submenu entry per status with its count. For example, three options
                            // with SubId 4 and one with SubId 7 give two entries, labelled with
                            // each status name followed by "(3)" and "(1)".
                            List<HotLinkMenuItemVM> statusGroupSubmenuItems = new List<HotLinkMenuItemVM>();
                            foreach (var statusTypeGroup in typeGroup.GroupBy(tg => tg.SubId))
                            {
                                // The name comes from the status list loaded in the first phase.
                                // First needs a matching status type for every SubId, and it
                                // throws when none matches.
                                statusGroupSubmenuItems.Add(new HotLinkMenuItemVM($@"{wcfStatuses.First(st => st.Id == statusTypeGroup.Key).DisplayName} ({statusTypeGroup.Count()})",
                                                                                 HotLinkMenuGroupTypes.ClearStatus,
                                                                                 statusTypeGroup.Key,
                                                                                 statusTypeGroup.Select(stg => new MassEditTarget(stg.Id, stg.HomeLocationId, stg.HomeLocationId2)).ToList()));
                            }
                            // The header joins the localized Clear and Status strings with a
                            // trailing colon, and the per-status entries become its submenu.
                            retVal.Add(new HotLinkMenuItemVM($@"{GUIStrings.Clear} {GUIStrings.Status}:", statusGroupSubmenuItems));
                            break;
                        case HotLinkMenuGroupTypes.UpdateToolQuantity:
                            // Only a group with exactly one option yields an entry; with two or
                            // more, nothing is added for this group.
                            if (typeGroup.Count() == 1)
                            {
                                int startToolId = typeGroup.First().Id;
                                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                                {
                                    conn.Open();
                                    // The single option's Id, held in startToolId, is read as an
                                    // employee key, and a found employee becomes an Employees tab
                                    // link.
                                    WcfEmployee emp = new WcfEmployeeGetter(conn).GetByPrimaryKey(startToolId);
                                    if (emp != null)
                                    {
                                        retVal.Add(new HotLinkMenuItemVM(emp.DisplayName, HotLinkTargetTypes.EmployeesTab, emp.Id, true, EventLogDataTypes.Empty));
                                    }
                                }
                                break;
                            }
                            break;
                        case HotLinkMenuGroupTypes.Scrap:
                            int deactivateCount = typeGroup.Count();
                            string deactivateHeader;
                            // One scrap option is checked against its tool record and gets the
                            // part number in the header. Several options skip those checks and get
                            // a count header, such as the localized "Deactivate: (4 Tools)".
                            if (deactivateCount == 1)
                            {
                                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                                {
                                    conn.Open();
                                    WcfToolDisplay toolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, wcfStatuses).GetByPrimaryKey(typeGroup.First().Id);
                                    // The single tool is skipped when it is missing, already
                                    // deactivated, stored in a pocket, or consumable.
                                    if (toolDisplay == null || toolDisplay.Tool.Deactivated || toolDisplay.Pocket != null || toolDisplay.MasterTool.IssueBehavior == IssueBehavior.Consumable)
                                    {
                                        // This break leaves the whole Scrap case once the using
                                        // block has disposed the connection. No item is added, and
                                        // deactivateHeader is never read while unassigned.
                                        break;
                                    }
                                    deactivateHeader = $@"{GUIStrings.Deactivate} {toolDisplay.MasterTool.PartNumber}";
                                }
                            }
                            else
                            {
                                deactivateHeader = $@"{GUIStrings.Deactivate}: ({deactivateCount} {GUIStrings.Tools})";
                            }
                            // Scrap targets carry the tool id and home location, with -1 for the
                            // second location. The item itself gets -1 as its id.
                            retVal.Add(new HotLinkMenuItemVM(deactivateHeader,
                                                             HotLinkMenuGroupTypes.Scrap,
                                                             -1,
                                                             typeGroup.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList()));
                            break;
                        case HotLinkMenuGroupTypes.DeliverTo:
                            // Deliver options are split by object type, and tools and personal
                            // tools become different target classes below.
                            List<HotLinkOption> deliverTools = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.Tool).ToList();
                            List<HotLinkOption> deliverPersonalTools = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();
                            WcfToolDisplay deliverToolDisplay = null;
                            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                conn.Open();
                                // Without any active delivery locker location type, this break
                                // leaves the DeliverTo case and no item is offered.
                                if (!new LocationDb(conn).HasActiveLocationType(LocationTypes.DeliveryLocker))
                                {
                                    break;
                                }
                                // Only the first tool's display is loaded, because it is read only
                                // when the group holds exactly one option.
                                HotLinkOption firstTool = deliverTools.FirstOrDefault();
                                if (firstTool != null)
                                {
                                    deliverToolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, wcfStatuses).GetByPrimaryKey(firstTool.Id);
                                }
                            }
                            // The count covers the whole group, so two tools and one personal tool
                            // give a localized "Deliver: (3 Tools)" header.
                            int deliverCount = typeGroup.Count();
                            string deliverHeader;
                            if (deliverCount == 1)
                            {
                                // A single option that is not a tool is handled as a personal tool
                                // and looked up through the service.
                                if (deliverTools.Count == 1)
                                {
                                    // A single tool is skipped when it is missing, deactivated or
                                    // consumable.
                                    if (deliverToolDisplay == null || deliverToolDisplay.Tool.Deactivated || deliverToolDisplay.MasterTool.IssueBehavior == IssueBehavior.Consumable)
                                    {
                                        break;
                                    }
                                    deliverHeader = $@"{GUIStrings.Deliver} {deliverToolDisplay.MasterTool.PartNumber}";
                                }
                                else
                                {
                                    WcfPersonalTool item = null;
                                    try
                                    {
                                        ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.LoadPersonalTool, () =>
                                        {
                                            item = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(Log.Type.ERROR, $@"Error pulling personal tool from service: {ex}");
                                    }
                                    if (item == null)
                                    {
                                        // A personal tool that cannot be loaded yields no Deliver
                                        // item.
                                        break;
                                    }
                                    deliverHeader = $@"{GUIStrings.DeliverPersonalTool} {item.PartNumber}";
                                }
                            }
                            else
                            {
                                deliverHeader = $@"{GUIStrings.Deliver}: ({deliverCount} {GUIStrings.Tools})";
                            }
                            List<MassEditTarget> deliverTargets = new List<MassEditTarget>();
                            deliverTargets.AddRange(deliverTools.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)));
                            // Tool targets come first, then personal tools as
                            // PersonalToolMassEditTarget, all in one list typed as MassEditTarget.
                            deliverTargets.AddRange(deliverPersonalTools.Select(ptg => new PersonalToolMassEditTarget(ptg.Id, ptg.HomeLocationId, -1)));
                            // With no service interface, the header gets an Offline suffix and the
                            // final constructor argument is false, but the item is still added.
                            if (info.ServiceInterface == null)
                            {
                                deliverHeader = $@"{deliverHeader} ({GUIStrings.Offline})";
                            }
                            retVal.Add(new HotLinkMenuItemVM(deliverHeader, HotLinkMenuGroupTypes.DeliverTo, -1, deliverTargets, info.ServiceInterface != null));
                            break;
                        case HotLinkMenuGroupTypes.CompleteProcess:
                            // Follows the DeliverTo pattern without the delivery locker check, and
                            // it also loads the first tool's status records.
                            List<HotLinkOption> processTools = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.Tool).ToList();
                            List<HotLinkOption> processPersonalTools = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();
                            WcfToolDisplay processToolDisplay = null;
                            List<WcfToolStatus> processToolStatuses = null;
                            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                conn.Open();
                                HotLinkOption firstTool = processTools.FirstOrDefault();
                                if (firstTool != null)
                                {
                                    processToolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, wcfStatuses).GetByPrimaryKey(firstTool.Id);
                                    // Statuses are loaded for the same first tool, so
                                    // processToolStatuses is set whenever processTools has an
                                    // entry.
                                    processToolStatuses = new WcfToolStatusGetter(conn).FilterByToolId(firstTool.Id);
                                }
                            }
                            int processCount = typeGroup.Count();
                            string processHeader;
                            if (processCount == 1)
                            {
                                if (processTools.Count == 1)
                                {
                                    if (processToolDisplay == null || processToolDisplay.Tool.Deactivated)
                                    {
                                        break;
                                    }
                                    // A single tool is offered only when at least one of its
                                    // statuses, cast from StatusID to ToolStatuses, is a process
                                    // status.
                                    if (!processToolStatuses.Any(ts => ((ToolStatuses)ts.StatusID).IsToolProcessStatus()))
                                    {
                                        break;
                                    }
                                    processHeader = $@"{GUIStrings.Complete}: {GUIStrings.Process} {processToolDisplay.MasterTool.PartNumber}";
                                }
                                else
                                {
                                    WcfPersonalTool item = null;
                                    try
                                    {
                                        ServiceOperationWrapper.TryServiceOp_Exception(info, ConditionLocations.LoadPersonalTool, () =>
                                        {
                                            item = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(Log.Type.ERROR, $@"Error pulling personal tool from service: {ex}");
                                    }
                                    if (item == null)
                                    {
                                        // A personal tool that cannot be loaded yields no Complete
                                        // Process item.
                                        break;
                                    }
                                    processHeader = $@"{GUIStrings.Complete}: {GUIStrings.Process} {item.PartNumber}";
                                }
                            }
                            else
                            {
                                // Several options skip the per-tool checks and show only the
                                // count, such as "(5 Tools)" after the localized Complete and
                                // Process words.
                                processHeader = $@"{GUIStrings.Complete}: {GUIStrings.Process} ({processCount} {GUIStrings.Tools})";
                            }
                            List<MassEditTarget> processTargets = new List<MassEditTarget>();
                            processTargets.AddRange(processTools.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)));
                            processTargets.AddRange(processPersonalTools.Select(ptg => new PersonalToolMassEditTarget(ptg.Id, ptg.HomeLocationId, -1)));
                            if (info.ServiceInterface == null)
                            {
                                processHeader = $@"{processHeader} ({GUIStrings.Offline})";
                            }
                            // Offline handling matches DeliverTo: a suffix on the header and false
                            // as the final argument.
                            retVal.Add(new HotLinkMenuItemVM(processHeader, HotLinkMenuGroupTypes.CompleteProcess, -1, processTargets, info.ServiceInterface != null));
                            break;
                        case HotLinkMenuGroupTypes.TransferHomeLocation:
                            int homeLocationCount = typeGroup.Count();
                            string homeLocationHeader;
                            if (homeLocationCount == 1)
                            {
                                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                                {
                                    conn.Open();
                                    WcfToolDisplay toolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, wcfStatuses).GetByPrimaryKey(typeGroup.First().Id);
                                    // A single transfer is skipped when the tool is missing, has a
                                    // parent tool, or is consumable.
                                    if (toolDisplay == null || toolDisplay.Tool.ParentToolID.HasValue || toolDisplay.MasterTool.IssueBehavior == IssueBehavior.Consumable)
                                    {
                                        // This break leaves the TransferHomeLocation case after
                                        // the connection is disposed, so no item is added.
                                        break;
                                    }
                                    homeLocationHeader = $@"{GUIStrings.ChangeHomeLocation} {toolDisplay.MasterTool.PartNumber}";
                                }
                            }
                            else
                            {
                                homeLocationHeader = $@"{GUIStrings.ChangeHomeLocation}: ({homeLocationCount} {GUIStrings.Tools})";
                            }
                            // Transfer targets, like Scrap targets, carry the tool id and home
                            // location with -1 for the second location.
                            retVal.Add(new HotLinkMenuItemVM(homeLocationHeader,
                                                             HotLinkMenuGroupTypes.TransferHomeLocation,
                                                             -1,
                                                             typeGroup.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList()));
                            break;
                        case HotLinkMenuGroupTypes.PrintTag:
                            string printUnsupportedReason;
                            // Printing is offered only when IsPrintSupported accepts
                            // info.Printers; otherwise this group adds nothing.
                            if (BarcodeLabelMaker.IsPrintSupported(info.Printers, out printUnsupportedReason))
                            {
                                int typeCount = typeGroup.Count();
                                if (typeCount == 1)
                                {
                                    using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                                    {
                                        conn.Open();
                                        List<WcfStatusType> localWcfStatuses = wcfStatuses;
                                        WcfToolDisplay toolDisplay = new WcfToolDisplayGetter(conn, info.UserDefinedFieldCache, localWcfStatuses).GetByPrimaryKey(typeGroup.First().Id);
                                        // For one tool, MassToolPrintTagsVM builds the entry from
                                        // the tool and master tool, and a null result adds
                                        // nothing.
                                        HotLinkMenuItemVM menuItem = MassToolPrintTagsVM.GetHotLinkMenuItem(toolDisplay.Tool, toolDisplay.MasterTool);
                                        if (menuItem != null)
                                        {
                                            retVal.Add(menuItem);
                                        }
                                    }
                                }
                                else
                                {
                                    List<HotLinkOption> tools = typeGroup.ToList();
                                    // Several tools are passed on as the raw options, and the
                                    // returned item is added as it comes back.
                                    retVal.Add(MassToolPrintTagsVM.GetHotLinkMenuItem(tools));
                                }
                            }
                            break;
                    }
                }
            }

            // This placeholder covers both the unsupported client type and a menu left empty after
            // filtering and skipping.
            if (retVal.Count == 0)
            {
                retVal.Add(new HotLinkMenuItemVM($@"({GUIStrings.NoOptions})", new List<HotLinkMenuItemVM>(0)));
            }

            return retVal;
        }
    }
}
