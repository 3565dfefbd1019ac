using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Checks a group update; the group's own fields are checked by WcfGroupValidator.
    /// </summary>
    public static class WcfGroupUpdateValidator
    {
        /// <summary>
        /// Validates all of the items fields aside from SQL.
        /// AKA Validation that can/should happen without hitting the database.
        /// </summary>
        /// <returns>A list of validation errors that should be reported to the sender, one for each field in error.</returns>
        public static List<ValidationError> Validate(this WcfGroupUpdate groupUpdate, DbConnection dbConnection, bool isServiceDb)
        {
            //first, some SQL-agnostic normalization
            groupUpdate.CleanUpStringProperties(); //Strip any whitespace off string properties and replace nulls with string.empty

            var errors = new List<ValidationError>();

            // A missing group is reported with -1 as the id, as no group id is available.
            if (groupUpdate.Group == null)
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, nameof(groupUpdate.Group)));
            else
                errors.AddRange(WcfGroupValidator.Validate(groupUpdate.Group, dbConnection, isServiceDb));

            return errors;
        }
    }
}
