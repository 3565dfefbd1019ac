/*
 * Checks tool quantity monitor thresholds, reporting a minimum above the maximum and any negative
 * value among minimum, maximum, reorder point and reorder quantity. The array overload adds up the
 * errors of each item. The single-item overload passes the monitor's own values to the override
 * overload, which lets a caller test proposed values while still using the monitor's master tool
 * id and location path in the errors.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfToolQuantityMonitorValidator
    {
        public static List<ValidationError> Validate(this WcfToolQuantityMonitor[] items)
        {
            var errors = new List<ValidationError>();
            foreach (var qtyMon in items)
            {
                errors.AddRange(Validate(qtyMon));
            }
            return errors;
        }

        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon)
        {
            return Validate(qtyMon, qtyMon.Minimum, qtyMon.Maximum, qtyMon.ReorderPoint, qtyMon.ReorderQuantity);
        }

        public static List<ValidationError> Validate(this WcfToolQuantityMonitor qtyMon, decimal? minimumOverride,
            decimal? maximumOverride, decimal? reorderPointOverride, decimal? reorderQuantityOverride)
        {
            var errors = new List<ValidationError>();

            int masterToolID = qtyMon.MasterToolID;
            string path = qtyMon.LocationPath;
                
            // Lifted nullable comparison: if either bound is null the result is false and no error
            // is added. For example minimum 5 and maximum 3 gives one error naming the path.
            if (minimumOverride > maximumOverride)
            {
                errors.Add(new ValidationError(masterToolID, ValidationErrorTypes.Invalid, FieldTypes.Minimum,
                    minimumOverride.ToString(), $"{path}: {FieldTypes.Minimum} ({minimumOverride}) > {FieldTypes.Maximum} ({maximumOverride})"));
            }
            // Each field is checked independently, so one monitor can yield several errors.
            errors.AddRange(ValidationHelper.CheckForNegative(minimumOverride, masterToolID, FieldTypes.Minimum, path));
            errors.AddRange(ValidationHelper.CheckForNegative(maximumOverride, masterToolID, FieldTypes.Maximum, path));
            errors.AddRange(ValidationHelper.CheckForNegative(reorderPointOverride, masterToolID, FieldTypes.ReorderPoint, path));
            errors.AddRange(ValidationHelper.CheckForNegative(reorderQuantityOverride, masterToolID, FieldTypes.ReorderQuantity, path));
            return errors;

        }
    }
}
