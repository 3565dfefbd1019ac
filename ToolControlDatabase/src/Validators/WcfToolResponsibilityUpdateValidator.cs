/*
 * Checks a request to move responsibility for a set of tools onto one device and returns every
 * rule it breaks as a list of validation errors, without stopping at the first one. It loads the
 * named tools, their master tools, the target device and, when needed, the issued tool ids once up
 * front, then runs each rule over those lists. Rules that apply to all requests come first. A
 * release request then checks ownership, consumables and issue state, while any other request
 * checks where each tool currently sits.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolResponsibilityUpdateValidator
    {

        /// <summary>
        /// Extension method on the update; deviceLocationId is the inventory location of the device
        /// that is meant to take over the tools.
        /// </summary>
        public static List<ValidationError> Validate(this WcfToolResponsibilityUpdate update,
            DbConnection dbConnection, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            var validationErrors = new List<ValidationError>();
            new LocationDb(dbConnection, false);
            var locationGetter = new WcfLocationGetter(dbConnection);
            var toolGetter = new WcfToolGetter(dbConnection);
            // Ids that match no tool are dropped here, so the checks below that run over tools
            // skip them; only the release ownership check reports them.
            var tools = update.ToolIds.Select(id => toolGetter.GetByPrimaryKey(id)).Where(t => t != null).ToList();
            var thisDevice = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(deviceLocationId);
            var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
            // Distinct master tool ids mean one lookup per master tool, not one per tool.
            var masterTools = tools.Select(t => t.MasterToolID).Distinct().Select(mt => masterToolGetter.GetByPrimaryKey(mt)).ToList();

            List<int> issuedToolIds = null;
            // Issued ids are loaded only when one of the two issue checks below will run, and both
            // of those checks read this list.
            if (!update.AllowIssue || !update.AllowIssuedChild)
                issuedToolIds = new WcfIssuedToolGetter(dbConnection).GetAll().Select(it => it.ToolId).ToList();


            var parentChildGetter = new WcfToolsParentChildGetter(dbConnection);
            var deviceLocation = locationGetter.GetByPrimaryKey(deviceLocationId);
            // The target must exist and must be a device location that is a valid tool home; the
            // error is reported against the first requested tool id.
            if (deviceLocation == null || !deviceLocation.LocationType.IsDevice() || !deviceLocation.LocationType.IsValidToolHome())
            {
                validationErrors.Add(new ValidationError(
                    update.ToolIds.First(), ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                    deviceLocationId.ToString(),
                    "Device location not found or not a device"));
            }

            // Every requested id below 100000 gets its own error.
            validationErrors.AddRange(update.ToolIds.Where(id => id < 100000)
                .Select(id => new ValidationError(id, ValidationErrorTypes.Invalid, FieldTypes.ToolId, string.Empty,
                    "Cannot transfer tool that hasn't been added to service")));

            // cannot have repeated tool updates
            validationErrors.AddRange(update.ToolIds.GroupBy(u => u).Where(u => u.Count() > 1).Select(u => new ValidationError(u.Key, ValidationErrorTypes.Invalid,
                    FieldTypes.ToolId, update.AdminLocationId.ToString(), "Duplicate toolID updates")));

            // tools must not be kit children
            validationErrors.AddRange(tools.Where(t => t.ParentToolID.HasValue)
                .Select(t => new ValidationError(t.ID, ValidationErrorTypes.Invalid, FieldTypes.ToolId, t.ParentToolID.ToString(),
                    "Tool cannot be a kit child")));

            // tools must not have pockets
            validationErrors.AddRange(tools.Where(t => t.PocketID.HasValue)
                .Select(t => new ValidationError(t.ID, ValidationErrorTypes.Invalid, FieldTypes.ToolId, t.PocketID.ToString(),
                    "Tool cannot have a pocket")));

            // get device compartments
            var compartments =
                new WcfCompartmentGetter(dbConnection).FilterByDeviceLocation(deviceLocationId);

            // tools must not have compartments
            validationErrors.AddRange(tools.GroupBy(t => compartments.FirstOrDefault(c => c.ToolID == t.ID)).Where(x => x.Key != null)
                .SelectMany(x => x.Select(t =>
                    new ValidationError(t.ID, ValidationErrorTypes.Invalid, FieldTypes.CompartmentNumber,
                        $"D:{deviceLocationId}/#:{x.Key.CompartmentNumber}", "Tool cannot be assigned to a compartment"))));

            // cannot move device tool
            validationErrors.AddRange(update.ToolIds.Where(id => id == thisDevice?.ToolId)
                .Select(id => new ValidationError(id, ValidationErrorTypes.Invalid, FieldTypes.ToolId, thisDevice.SerialNumber,
                    "Cannot modify the 'device tool'")));

            if (!update.AllowIssuedChild)
            {
                // kit must not have issued children prior to transfer
                foreach (var toolId in update.ToolIds)
                {
                    // A kit fails if any child id from its parent-child rows also appears in the
                    // issued list; it gets one error however many children are issued.
                    if (parentChildGetter.FilterByParentId(toolId).Select(k => k.ChildId.Value).Intersect(issuedToolIds)
                            .Count() != 0)
                    {
                        validationErrors.Add(new ValidationError(toolId, ValidationErrorTypes.Invalid, FieldTypes.ToolId, string.Empty,
                            "Kit must not have issued children prior to transfer to specified device"));
                    }
                }
            }

            if (update.IsReleasing)
            {
                // A missing admin location yields 0 before it is compared with the org location
                // type.
                if ((int) (locationGetter.GetByPrimaryKey(update.AdminLocationId)?.LocationType ?? 0) != (int)LocationTypes.OrgLocation)
                {
                    validationErrors.Add(new ValidationError(
                         update.ToolIds.First(), ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                        update.AdminLocationId.ToString(),
                        "Admin location not found or not an org location"));
                }

                // tools must be controlled by this device
                validationErrors.AddRange(update.ToolIds.Select(id => new {toolId = id, tool = tools.FirstOrDefault(t => t.ID == id) })
                    .Where(x => x.tool == null || x.tool.DeviceLocationID != deviceLocationId)
                    .Select(x => new ValidationError(x.toolId, ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                        deviceLocationId.ToString(), "Tool controlled by different device")));

                // cannot release consumables
                validationErrors.AddRange(update.ToolIds.Select(id => new { toolId = id, tool = tools.FirstOrDefault(t => t.ID == id) })
                    .Where(x => masterTools.FirstOrDefault(mt => mt.Id == x.tool?.MasterToolID && !mt.IssueBehavior.IsDurable()) != null)
                    .Select(x => new ValidationError(x.toolId, ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                        deviceLocationId.ToString(), "Cannot transfer consumables")));

                // tools must already be issued
                if (!update.AllowIssue)
                {
                    // Every id not in the issued list fails, including ids that match no tool.
                    validationErrors.AddRange(update.ToolIds.Where(id => !issuedToolIds.Contains(id))
                        .Select(id => new ValidationError(id, ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                            string.Empty,"Tool must already be issued when transferring from this interface")));
                }
            }
            else // tools held by an active location must be at an admin location
            {
                // Tools with no record look up location -1; when no location is found, Deactivated
                // == false is false and no error is raised, and deactivated locations or org
                // locations pass as well.
                validationErrors.AddRange(update.ToolIds.Select(id => new { toolId = id, loc = locationGetter.GetByPrimaryKey(
                        tools.FirstOrDefault(t => t.ID == id)?.DeviceLocationID ?? -1) })
                    .Where(org => org.loc?.Deactivated == false && org.loc.LocationType != LocationTypes.OrgLocation)
                    .Select(org => new ValidationError(
                        org.toolId, ValidationErrorTypes.Invalid, FieldTypes.ToolId,
                        org.loc?.Id.ToString(),
                        "Cannot request tool from non-admin location")));
            }
            // An empty list means the update passed every rule.
            return validationErrors;
        }
    }
}
