/*
 * Checks one battery record's serial number, dates and slot, collecting every failure rather than
 * stopping at the first. Errors are keyed by the battery's slot number instead of a record id, so
 * an invalid slot is reported under that same slot value.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfBattery"/> objects.
    /// </summary>
    public static class WcfBatteryValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">item to be validated.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfBattery item)
        {
            item.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();

            // Strings are cleaned beforehand, so the length is taken after cleanup. A null serial
            // makes the conditional access yield null, which is not 15, so it is reported too.
            if (item.SerialNumber?.Length != 15)
            {
                validationErrors.Add(new ValidationError(
                    item.Slot,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.SerialNumber,
                    item.SerialNumber));
            }

            // For both dates, only the lower SQL datetime bound is checked; the default DateTime
            // (year 1) fails it.
            if (item.ManufacturingDate < SqlDateTime.MinValue.Value)
            {
                validationErrors.Add(new ValidationError(
                    item.Slot,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.ManufacturingDate,
                    item.ManufacturingDate.ToShortDateString()));
            }

            if (item.LastUpdatedTime < SqlDateTime.MinValue.Value)
            {
                validationErrors.Add(new ValidationError(
                    item.Slot,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.LastUpdated,
                    item.LastUpdatedTime.ToLongTimeString()));
            }

            // Slots are numbered from 1, so 0 and negative values are rejected.
            if (item.Slot < 1)
                            {
                                validationErrors.Add(new ValidationError(
                                    item.Slot,
                                    ValidationErrorTypes.Invalid,
                                    FieldTypes.Slot,
                                    item.Slot.ToString()));
                            }

            return validationErrors;
        }
    }
}
