using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;




namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Checks a device before it is saved; the connection and service flag are accepted but not
    /// used by the current checks.
    /// </summary>
    public static class WcfDeviceValidator
    {

        /// <summary>
        /// Validates all of the items fields aside from SQL.
        /// AKA Validation that can/should happen without hitting the database.
        /// </summary>
        /// <param name="item">The device to validate.</param>
        /// <returns>A list of validation errors that should be reported to the sender, one for each field in error.</returns>
        public static List<ValidationError> Validate(this WcfDevice item, DbConnection dbConnection, bool isServiceDb)
        {
            //first, some SQL-agnostic normalization;
            //Strip any whitespace off string properties and replace nulls with string.empty
            item.CleanUpStringProperties();

            List<ValidationError> errs = new List<ValidationError>();

            // Runs after the cleanup call, so a serial number of only spaces counts as missing;
            // the error is keyed by the inventory location id rather than a device id.
            if (string.IsNullOrWhiteSpace(item.SerialNumber))
            {
                errs.Add(new ValidationError(item.InventoryLocationId, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.SerialNumber, string.Empty));
            }
            return errs;
        }
    }
}
