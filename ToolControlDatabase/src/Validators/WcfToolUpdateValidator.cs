/*
 * Validates a batch of tool updates and collects every error found across all of them. Each update
 * first has its strings normalized. Any nested tool record is validated, and when a source
 * location is given, the tool is checked to see whether another active, non-org device is
 * responsible for it. Last, an issued tool value sent without its update flag is rejected.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolUpdateValidator
    {
        public static List<ValidationError> Validate(this List<ToolControlSystem.Wcf.WcfToolUpdate> updates,
            DbConnection dbConnection, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache, int? updateSourceLocationId = null)
        {
            var validationErrors = new List<ValidationError>();
            var toolGetter = new WcfToolGetter(dbConnection);

            // Updates are checked in order, and errors from all of them go into one list.
            foreach (var update in updates)
            {
                //always clean up the strings to normalize potential embedded vbt characters
                update.CleanUpStringProperties();

                if (update.Tool != null)
                    validationErrors.AddRange(update.Tool.Validate(dbConnection, isServiceDb, udfCache));

                // Fail to transfer when not the responsible device
                if (updateSourceLocationId != null)
                {
                    var tool = toolGetter.GetByPrimaryKey(update.ToolID);
                    if (tool != null)
                    {
                        var toolDevice = new WcfLocationGetter(dbConnection).GetByPrimaryKey(tool.DeviceLocationID);
                        // The update is refused only when the tool's device location is active, is
                        // not the source and is not an org location; for example, a tool held by
                        // active device 7 is refused when the source is 9.
                        if (!toolDevice.Deactivated && toolDevice.Id != updateSourceLocationId &&
                            toolDevice.LocationType != LocationTypes.OrgLocation)
                        {
                            validationErrors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.ChangeProhibited,
                                FieldTypes.LocationId, toolDevice.Id.ToString(),
                                "The tool is the responsibility of another device. " + toolDevice.DisplayName));
                        }
                    }
                }

                // An issued tool value counts only when UpdateIssuedTool is set, so sending one
                // without the flag is an error.
                if (update.IssuedTool != null && !update.UpdateIssuedTool)
                    validationErrors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.Invalid,
                        FieldTypes.ToolId, string.Empty, "Issued tool has value with no UpdateIssuedTool flag"));
            }
            
            return validationErrors;
        }

    }
}
