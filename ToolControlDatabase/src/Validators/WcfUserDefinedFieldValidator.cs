/*
 * Validates a user defined field before it is inserted, updated or deleted, and returns every
 * problem found. An existing field may not change its target table or data type, while a new one
 * must use defined enum values and cannot be marked for deletion. The name is checked for length,
 * and when enforceUniqueNames is set also for clashes with other fields of the same target and for
 * the limit of 20 fields per target.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfUserDefinedFieldValidator
    {
        public static List<ValidationError> Validate(this WcfUserDefinedField item, DbConnection dbConnection, bool enforceUniqueNames, List<WcfUserDefinedField> otherItems = null)
        {
            item.CleanUpStringProperties();

            var errors = new List<ValidationError>();

            var dbUdf = new WcfUserDefinedFieldGetter(dbConnection).GetByPrimaryKey(item.ID);
            if (dbUdf != null)
            {
                if (dbUdf.TargetTable != item.TargetTable)
                {
                    errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ChangeProhibited, FieldTypes.TargetTable, dbUdf.TargetTable.ToString(), null));
                }

                if (dbUdf.DataType != item.DataType)
                {
                    errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ChangeProhibited, FieldTypes.DataType, dbUdf.DataType.ToString(), null));
                }
            }
            else
            {
                // inserting a new udf
                if (item.Delete)
                {
                    // Deleting a field that is not in the database is reported as not found.
                    errors.Add(new ValidationError(item.ID, ValidationErrorTypes.NotFound, FieldTypes.GeneralMember, nameof(WcfUserDefinedField.ID), null));
                }

                // Enum.IsDefined catches integer values that match no named member, such as an
                // out-of-range number cast to the enum.
                if (!Enum.IsDefined(typeof(UserDefinedFieldTargets), item.TargetTable))
                {
                    errors.Add(new ValidationError(item.ID, ValidationErrorTypes.Invalid, FieldTypes.TargetTable, item.TargetTable.ToString(), null));
                }

                if (!Enum.IsDefined(typeof(UserDefinedFieldDataTypes), item.DataType))
                {
                    errors.Add(new ValidationError(item.ID, ValidationErrorTypes.Invalid, FieldTypes.DataType, item.DataType.ToString(), null));
                }
            }

            if (item.NameText == null)
            {
                errors.Add(new ValidationError(item.ID, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, "", null));
            }
            else
            {
                // Names are limited to 50 characters.
                errors.AddRange(WcfCustomTextValidator.Validate(item.NameText, FieldTypes.Name, item.ID, 50));

                if (!item.Delete && enforceUniqueNames)
                {
                    // Do not consider name uniqueness for marked for delete.

                    // Verify that the localized names do not collide with existing names for the same field type.
                    if (otherItems == null)
                    {
                        // When the caller passes no list, the stored fields for the same target
                        // are loaded and used for both the name and the count checks.
                        otherItems = new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(item.TargetTable);
                    }

                    foreach (var udf in otherItems)
                    {
                        // Skipping its own ID keeps the item from clashing with its stored copy;
                        // the break means only the first clash is reported.
                        if (item.ID != udf.ID && item.NameText.IsNotUnique(udf.NameText, out var collidingLanguage))
                        {
                            // For a localized name the alternative text also shows the colliding
                            // language.
                            string collisionAlt = udf.NameText.Localized ? $"{udf.NameText}: {collidingLanguage}" : null;
                            errors.Add(new ValidationError(item.ID, FieldTypes.Name,
                                udf.ID, item.NameText.ToString(collidingLanguage.ToCultureString()), collisionAlt));
                            break;
                        }
                    }

                    // limit to 20 of each type
                    if (otherItems.Count + (otherItems.Exists(u => u.ID == item.ID) ? 0 : 1) > 20)
                    {
                        errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ItemLimitExceeded, FieldTypes.GeneralMember, item.TargetTable.GetUserFacingObjectTypeName(), 20.ToString()));
                    }
                }
            }

            return errors;
        }
    }
}
