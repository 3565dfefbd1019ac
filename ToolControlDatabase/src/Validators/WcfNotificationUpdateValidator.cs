/*
 * Checks that a notification update has exactly one recipient, an employee or a group, and at
 * least one reason to send. Every error uses -1 as the item id and the general field type.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfNotificationUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfNotificationUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            ExtensionMethods.CleanUpStringProperties(item);

            var errors = new List<ValidationError>();
            // Neither destination and both destinations are separate errors, so only exactly one
            // destination passes.
            if (item.DestEmployeeId == null && item.DestGroupId == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty));
            }
            if (item.DestEmployeeId != null && item.DestGroupId != null)
            {
                errors.Add (new ValidationError (-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty));
            }
            // Any of the four flags, or a non-empty email or text event list, is enough. Null
            // event arrays count as empty, so all flags false with one text event still passes.
            if(!(item.EmailAllStatuses || item.EmailAlerts || item.TextAllStatuses || item.TextAlerts 
                  || (item.EmailEvents?.Length ?? 0) > 0 || (item.TextEvents?.Length ?? 0) > 0))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, GUIStrings.Status));
            }
                
            return errors;
        }
    }
}
