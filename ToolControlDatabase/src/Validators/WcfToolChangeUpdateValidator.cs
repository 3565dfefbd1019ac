/*
 * Checks a batch of tool change updates against the stored tool records and returns every problem
 * found as a ValidationError rather than stopping at the first one. Each update is looked up by
 * its Id, and the stored tool, the proposed ToolChange and new master info are combined to decide
 * what the tool's state will be after the change. Tool, compartment, master tool and unit getters
 * all share the one database connection. Master tool data is fetched lazily, only when a rule
 * needs the issue behavior or unit.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolChangeUpdateValidator
    {
        /// <summary>
        /// The updates are read more than once, once by the foreach and again by the kit-parent
        /// search inside the loop, so a lazily generated sequence is enumerated again each time.
        /// </summary>
        public static List<ValidationError> Validate(this IEnumerable<WcfToolChangeUpdate> updates, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            // A modulus by 1 leaves only the fractional part, so a nonzero remainder marks a
            // non-integer quantity, and 1 is the only quantity accepted for a durable.
            const int tolerance = 1;

            var errors = new List<ValidationError>();
            var toolGetter = new WcfToolGetter(dbConnection);
            var compGetter = new WcfCompartmentGetter(dbConnection);

            foreach (var upd in updates)
            {
                // Strings are tidied before any check runs, so all rules below see the cleaned
                // values.
                upd.NewToolMasterInfo?.CleanUpStringProperties();
                upd.ToolChange?.CleanUpStringProperties();
                
                var oldTool = toolGetter.GetByPrimaryKey(upd.Id);
                var issueBehavior = (upd.NewToolMasterInfo as WcfDefaultTool)?.IssueBehavior;

                if (oldTool == null && upd.NewToolMasterInfo == null && upd.ToolChange == null)
                {
                    // Per the log text, ids below 100000 are treated as the local range; either
                    // branch still reports NotFound.
                    if (upd.Id < 100000)
                    {
                        Log.Write(Log.Type.Caution, $"Local range tool id {upd.Id} not found in database.  It's probably been sync'd to standard range by a service update");
                    }
                    else
                    {
                        Log.Write("Attempt to update a tool not in the device database. It's probably a phantom tool that will sort itself out shortly.");
                    }
                    errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.NotFound, FieldTypes.ToolId, string.Empty));
                }
                else
                {
                    bool CheckIssueBehaviorUnused() => false;
                    // The first call fills the captured issueBehavior from the master tool of
                    // ToolChange's MasterToolID, or else the stored tool's, so later calls reuse
                    // that value without another query.
                    IssueBehavior CheckIssueBehavior() 
                        => issueBehavior.HasValue ? issueBehavior.Value 
                            : (issueBehavior = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(upd.ToolChange?.MasterToolID ?? oldTool.MasterToolID).IssueBehavior).Value; 

                    // With no stored record the update creates a tool, so two creation rules
                    // apply: Device tools may not be created, and an explicit id other than -1
                    // must be 100000 or above.
                    if (oldTool == null)
                    {
                        // A new record may not be created for a device, which is a tool of its own.
                        if (CheckIssueBehavior() == IssueBehavior.Device)
                        {
                            errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.IssueBehavior, CheckIssueBehavior().ToString(),
                                "Cannot create new instance"));
                        }
                        if (upd.Id != -1 && upd.Id < 100000)
                        {
                            errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.ToolId, upd.Id.ToString(),
                                "New id in local range"));
                        }
                    }
                    // A deactivated tool may only be updated to reactivate it; with no ToolChange
                    // the ?? true turns the update into an error.
                    if (oldTool?.Deactivated == true)
                    {
                        if (upd.ToolChange?.Deactivated ?? true)
                        {
                            errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.Deactivated, string.Empty,
                                "Cannot update deactivated tool."));
                        }
                    }
                    // The effective deactivated flag comes from the change, else from the stored
                    // tool. The pocket comes from the change, else PocketIdUpdate, else the stored
                    // pocket of a tool that is still active. If either pocket source is set in the
                    // request, its value is reported; otherwise an empty value is.
                    if ((upd.ToolChange?.Deactivated ?? oldTool?.Deactivated ?? false) &&
                        (upd.ToolChange?.PocketID ?? upd.PocketIdUpdate ?? (oldTool?.Deactivated == false ? oldTool.PocketID : null)) != null)
                    {
                        errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.PocketId, (upd.ToolChange?.PocketID ?? upd.PocketIdUpdate).ToString(),
                                "Deactivated tool cannot be in a pocket."));   
                    }
                    // The compartment check runs only on the change from active to deactivated.
                    if ((upd.ToolChange?.Deactivated ?? false) && oldTool?.Deactivated == false)
                    {
                        var comp = compGetter.GetByToolId(upd.Id);
                        if (comp != null)
                        {
                            errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.CompartmentNumber, 
                                $"D:{comp.LocationID}/#:{comp.CompartmentNumber}",
                                "Deactivated tool cannot be in a compartment."));
                        }
                    }

                    // A QuantityChange takes precedence over the quantity inside ToolChange.
                    var newQuantity = upd.QuantityChange ?? upd.ToolChange?.Quantity;
                    if (newQuantity != null)
                    {
                        // For example 2.5 % 1 = 0.5 fails unless the tool's unit allows decimals,
                        // while 3 % 1 = 0 passes here but fails below if the tool is durable.
                        if (newQuantity % tolerance != 0)
                        {
                            var unit = new WcfUnitGetter(dbConnection)
                                .GetByMasterToolId(upd.ToolChange?.MasterToolID ?? oldTool.MasterToolID, udfCache);
                            if (unit?.AllowDecimals != true)
                            {
                                errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.Quantity,
                                    newQuantity.ToString(), "Non-integers are not allowed for this tool type"));
                            }
                        }
                        else if (newQuantity != tolerance && CheckIssueBehavior().IsDurable())
                        {
                            errors.Add(new ValidationError(upd.Id, ValidationErrorTypes.Invalid, FieldTypes.Quantity,
                                newQuantity.ToString(), "Can not change quantity of a durable"));
                        }
                    }

                    if (upd.KitTools != null)
                    {
                        // Kit members are checked against the proposed parent record when one is
                        // sent, otherwise against the stored one.
                        errors.AddRange(upd.KitTools.Validate(upd.ToolChange ?? oldTool, CheckIssueBehavior(), dbConnection, udfCache));
                    }
                    // Deactivating a kit member is allowed only if the same batch either
                    // deactivates the parent or sends the parent's kit list without this tool.
                    if (upd.ToolChange != null && upd.ToolChange.Deactivated)
                    {
                        int? parentToolID; 
                        if (oldTool != null)
                        {
                            parentToolID = oldTool.ParentToolID;
                        }
                        else
                        {
                            // this case should only occur if some logic elsewhere is faulty...
                            Log.Write(Log.Type.Caution, "Unexpected case during deactivate: " + upd.LogInfo());
                            parentToolID = upd.ToolChange.ParentToolID;
                        }
                        if (parentToolID != null && updates.FirstOrDefault(x => x.Id == upd.ToolChange.ParentToolID &&
                            ((x.KitTools != null && !x.KitTools.Any(kt => kt.Id == upd.ToolChange.ID))
                            || (x.ToolChange?.Deactivated ?? false))) == null)
                        {
                            errors.Add(new ValidationError(
                                upd.ToolChange.ID,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.Deactivated,
                                upd.ToolChange.ParentToolID.ToString(),
                                ToolControlSystem.LocalizedText.GUIStrings.MemberOfKit ?? ""));
                        }
                    }
                }
            }
            // An empty list means no rule failed for any update.
            return errors;
        }

    }
}
