using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfDeviceUpdate"/> objects.
    /// </summary>
    public static class WcfDeviceUpdateValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">item to be validated.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfDeviceUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();
            // groupDb is created here but is not used by the checks that follow.
            GroupDb groupDb = new GroupDb(dbConnection, isServiceDb);
            if (item.Device == null)
            {
                // Id -1 is used because a missing device has no id to report.
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, String.Empty, "Device"));
            }
            else
            {
                validationErrors.AddRange(WcfDeviceValidator.Validate(item.Device, dbConnection, isServiceDb));
            }

            return validationErrors;
        }
    }
}
