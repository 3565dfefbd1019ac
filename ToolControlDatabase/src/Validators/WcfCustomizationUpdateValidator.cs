/*
 * Validates a customization update. The wrapped customization must exist, and its name and
 * serialized data must be non-blank. The update may not target both an employee and a location,
 * and the employee and location id lists must be absent. On a service database, the customization
 * type of an existing record may not change. All checks after the null test run, so several errors
 * can be returned together; errors carry the customization's ID, or -1 when there is no
 * customization to take it from.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfCustomizationUpdate"/> objects.
    /// </summary>
    public static class WcfCustomizationUpdateValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="update">item to be validated.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfCustomizationUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            // The whole update is cleaned before the blank checks, so those checks see the cleaned
            // values.
            update.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();
            if (update.Customization == null)
            {
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, String.Empty, "WcfCustomization"));
            }
            else
            {
                // Because of the Trim comparison, whitespace-only names count as blank, as do null
                // ones.
                if ((update.Customization.Name == null) || (update.Customization.Name.Trim() == string.Empty))
                {
                    validationErrors.Add(new ValidationError(update.Customization.ID, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, String.Empty));
                }

                if ((update.Customization.SerializedData == null) || (update.Customization.SerializedData.Trim() == string.Empty))
                {
                    validationErrors.Add(new ValidationError(update.Customization.ID, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, String.Empty, "SerializedData"));
                }

                // Either target alone, or neither, is accepted; only both set at once is an error.
                if (update.EmployeeId != null)
                {
                    if (update.LocationId != null)
                    {
                        validationErrors.Add(new ValidationError(update.Customization.ID, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, GUIStrings.Invalid, "multiple default targets"));
                    }
                }

                // Any non-null list is refused, even an empty one.
                if (update.EmployeeIds != null)
                {
                    validationErrors.Add(new ValidationError(update.Customization.ID, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, GUIStrings.Invalid, "device only field (employeeIds)"));
                }

                if (update.LocationIds != null)
                {
                    validationErrors.Add(new ValidationError(update.Customization.ID, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, GUIStrings.Invalid, "device only field (locationIds)"));
                }

                // The database is read only for a service database. A customization with no stored
                // record passes, since there is nothing to compare its type with.
                if (isServiceDb)
                {
                    var existingCustomization = new WcfCustomizationGetter(dbConnection).GetByPrimaryKey(update.Customization.ID);
                    if (existingCustomization != null &&
                        existingCustomization.CustomizationType != update.Customization.CustomizationType)
                    {
                        validationErrors.Add(new ValidationError(
                            update.Customization.ID,
                            ValidationErrorTypes.ChangeProhibited,
                            FieldTypes.GeneralMember,
                            GUIStrings.ChangeProhibited, "CustomizationType"));

                    }
                }
            }

            return validationErrors;
        }
    }
}
