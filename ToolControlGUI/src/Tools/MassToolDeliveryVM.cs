/*
 * Runs a mass "deliver" edit over selected tools, turning each target into either a delivery item
 * or an item carrying the reason it cannot be delivered. Before the base confirmation, the user
 * first picks a delivery location, then a recipient and a courier from employees filtered for that
 * location. If either picker returns null, the operation ends. The chosen location, recipient and
 * courier are kept in fields and sent with the tool and personal-tool IDs in one service call.
 */
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Locations;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools
{
    public class MassToolDeliveryVM : AbstractMassToolEditVM, IStandardDeviceOverlay
    {
        /// <summary>
        /// Holds the updates given to PromptUserToConfirmOperation so the base confirmation can
        /// resume with them after the picker callbacks.
        /// </summary>
        private List<IMassEditItem> mUpdates;
        /// <summary>
        /// These three are set by the picker callbacks and read in SendUpdate, and they stay null
        /// until both pickers complete.
        /// </summary>
        protected LocationTreeDisplay mSelectedLocation;
        protected WcfEmployee mSelectedRecipient;
        protected WcfEmployee mSelectedCourier;

        public MassToolDeliveryVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId) { }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            // Personal tools come from the service rather than the database connection. Any
            // exception from that lookup is reported as ItemNotFound instead of aborting the whole
            // batch.
            if (target is PersonalToolMassEditTarget)
            {
                WcfPersonalTool pTool = null;
                try
                {
                    ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.ItemListToolDeliveryPersonal, () => pTool = mInfo.ServiceInterface.GetPersonalTool(target.Id));
                }
                catch (Exception)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.ItemNotFound);
                }
                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, pTool);
            }

            // The issued-tool and tool records are both looked up by the target's Id. A target
            // with no issued record cannot be delivered.
            WcfIssuedTool issuedTool = new WcfIssuedToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            if (issuedTool == null)
                return new MassEditItem<int>(ChangeProhibitedReasons.CantDeliverNonIssuedTool);
            WcfTool tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            // Outcomes are checked in this order: an active tool gets the consumable check and
            // then a delivery item; a missing tool gives ItemNotFound; any remaining tool is
            // deactivated and gives AlreadyDeactivated.
            if (tool != null && !tool.Deactivated)
            {
                WcfMasterTool master = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(tool.MasterToolID);
                // Tools whose master is consumable are rejected, and CantDeactivateDevice is the
                // reported reason.
                if (master.IssueBehavior == IssueBehavior.Consumable)
                    return new MassEditItem<int>(ChangeProhibitedReasons.CantDeactivateDevice);
                return new ToolDeliveryMassEditItem(homeLocationId, target.Id, issuedTool, tool);
            }
            if (tool == null)
                return new MassEditItem<int>(ChangeProhibitedReasons.ItemNotFound);
            return new MassEditItem<int>(ChangeProhibitedReasons.AlreadyDeactivated);
        }

        protected override string GetUserPromptToConfirm()
        {
            // Puts the Deliver text in front of the base class prompt.
            return GUIStrings.Deliver + base.GetUserPromptToConfirm();
        }


        /// <summary>
        /// Replaces the immediate confirmation with the picker chain, so the base confirmation runs
        /// only from OnEmployeesPicked.
        /// </summary>
        protected override void PromptUserToConfirmOperation(List<IMassEditItem> updates)
        {
            mUpdates = updates;
            ToolDeliveryLocationPickerOverlayVM locationSelect =
                new ToolDeliveryLocationPickerOverlayVM(mInfo,
                                                        GUIStrings.SelectToolDeliveryLocation,
                                                        EventLog.ROOT_LOCATION_ID,
                                                        OnLocationPicked);
            locationSelect.Launch();
        }

        private void OnLocationPicked(LocationTreeDisplay location)
        {
            // A null location means the picker was dismissed, so the operation finishes without
            // confirming.
            if (location == null)
            {
                OnFinished();
                return;
            }
            mSelectedLocation = location;
            List<WcfEmployee> managers = new List<WcfEmployee>();
            List<WcfEmployee> technicians = new List<WcfEmployee>();
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                LocationTreeDb locationTreeBusiness = new LocationTreeDb(dbConnection);
                List<int> modifiableLocations = new List<int> { location.Id };

                // Managers need DropOffOverride and technicians need TakeCheckOutTool at the
                // chosen location, so one employee can appear in both lists.
                List<WcfEmployee> modifiableEmployeesManager = new WcfEmployeeGetter(dbConnection).FilterByPermissionAtAllLocations(Permissions.DropOffOverride, modifiableLocations);
                List<WcfEmployee> modifiableEmployeesTechnician = new WcfEmployeeGetter(dbConnection).FilterByPermissionAtAllLocations(Permissions.TakeCheckOutTool, modifiableLocations);
                // Candidates are grouped by home location, and a group is kept only if the current
                // employee passes ProfileCheck for that home location. For example, with managers
                // homed at 3, technicians homed at 3 and 5, and the check passing only for 5, the
                // result is no managers and only the technicians homed at 5. A lookup has no entry
                // for a missing key and yields an empty sequence, so AddRange then adds nothing.
                List<int> validLocationIds = modifiableEmployeesManager.Union(modifiableEmployeesTechnician).Select(e => e.HomeLocationId).Distinct().ToList();

                ILookup<int, WcfEmployee> modEmpLocManager = modifiableEmployeesManager.ToLookup(e => e.HomeLocationId);
                ILookup<int, WcfEmployee> modEmpLocTechnician = modifiableEmployeesTechnician.ToLookup(e => e.HomeLocationId);
                foreach (int id in validLocationIds)
                {
                    if (locationTreeBusiness.ProfileCheck(mInfo.CurrentEmployee.Id, id))
                    {
                        managers.AddRange(modEmpLocManager[id]);
                        technicians.AddRange(modEmpLocTechnician[id]);
                    }
                }

                // Both lists are sorted by display name before they go to the picker.
                managers = managers.OrderBy(x => x.DisplayName).ToList();
                technicians = technicians.OrderBy(x => x.DisplayName).ToList();
            }

            ToolDeliveryEmployeeSelectOverlayVM employeeSelect = new ToolDeliveryEmployeeSelectOverlayVM(mInfo, managers, technicians, OnEmployeesPicked);
            employeeSelect.Launch();

        }

        private void OnEmployeesPicked(WcfEmployee recipient, WcfEmployee courier)
        {
            // Both a recipient and a courier are required, and missing either one cancels the
            // operation.
            if (recipient == null || courier == null)
            {
                OnFinished();
                return;
            }
            mSelectedRecipient = recipient;
            mSelectedCourier = courier;
            base.PromptUserToConfirmOperation(mUpdates);
        }


        protected override void SendUpdate(int deviceLocationId, List<IMassEditItem> updates)
        {
            // Each update adds its Tool ID to the first list or its PersonalTool ID to the second,
            // depending on which constructor built it, and null IDs are dropped. The last argument
            // reports whether this GUI runs as a device.
            ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.ItemListToolDelivery,
                () => mInfo.ServiceInterface.DeliveringTools(
                    updates.Select(u => (u as ToolDeliveryMassEditItem).Tool?.ID)
                        .Where(x => x.HasValue)
                        .Select(x => x.Value)
                        .ToList(),
                    updates.Select(u => (u as ToolDeliveryMassEditItem).PersonalTool?.Id)
                        .Where(x => x.HasValue)
                        .Select(x => x.Value)
                        .ToList(),
                    mSelectedCourier.Id, mSelectedRecipient.Id,
                    mSelectedLocation.Id, mInfo.GuiType.IsDevice()
                    ));
        }
    }
}
