/*
 * Checks that master tool data belongs to the master tool being saved. For example, masterToolId 5
 * with item.MasterToolId 7 gives one Invalid error keyed by 5, with value "7". A null masterToolId
 * skips the check entirely.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfMasterToolDataValidator
    {
        public static List<ValidationError> Validate(this WcfMasterToolData item, int? masterToolId)
        {
            var validationErrors = new List<ValidationError>();

            if (masterToolId.HasValue && item.MasterToolId != masterToolId)
            {
                validationErrors.Add(new ValidationError(masterToolId.Value, ValidationErrorTypes.Invalid, FieldTypes.MasterToolId, item.MasterToolId.ToString(), nameof(WcfMasterToolData) + "." + nameof(item.MasterToolId) + " != " + nameof(WcfMasterTool) + "." + nameof(WcfMasterTool.Id)));
            }

            return validationErrors;
        }
    }
}
