/*
 * Checks a caller's array of user defined field values against the fields defined for one target
 * table, pairing them by position: value i is judged by definition i. The definitions come from
 * the supplied cache when there is one, otherwise from a database query on the given connection.
 * Structural mismatches stop validation with a single error: an index array out of step with the
 * definitions, or more values than definitions. After that, each value is type-checked against its
 * definition's data type and all problems are collected. Text values are written back into the
 * caller's array in cleaned form, so the array is changed as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class used to validate a list of user defined field instances.
    /// </summary>
    public static class UserDefinedFieldInstanceValidator
    {
        /// <summary>
        /// Validate an array of user defined field values with an array of field ids.
        /// </summary>
        /// <param name="userDefinedFieldValues"> Array of user defined field values. </param>
        /// <param name="userDefinedFieldIndeces"> Array of user defined field ids. </param>
        /// <param name="tableType"> Table type from which the user defined fields span. </param>
        /// <returns> Collection of validation errors.</returns>
        public static List<ValidationError> Validate(
            this object[] userDefinedFieldValues,
            int[] userDefinedFieldIndeces,
            int objectId,
            IUserDefinedFieldCacheProvider udfCache,
            DbConnection dbConnection,
            UserDefinedFieldTargets tableType)
        {

            var errors = new List<ValidationError>();

            // A null or empty value array means there is nothing to check. It returns the empty
            // list before any definitions are loaded, so no cache or database access happens.
            if (userDefinedFieldValues == null || userDefinedFieldValues.Length == 0)
            {
                return errors;
            }

            // The cache is preferred, and dbConnection is used only when udfCache is null. The
            // order of this list defines the positional pairing used by both the index check and
            // the value loop.
            var wcfUserDefinedFieldList = udfCache != null
                ? udfCache.GetUserDefinedFieldCache(tableType)
                : new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(tableType);

            // The index array is optional. When it is null, the positional pairing is assumed and
            // only the count and types of the values are checked.
            if (userDefinedFieldIndeces != null)
            {
                // Ids must match the definitions exactly, in the same count and the same order.
                // For example, definitions with ids [5, 7] accept indices [5, 7], but reject [7,
                // 5] at i = 0 and reject [5] by count.
                if (userDefinedFieldIndeces.Length == wcfUserDefinedFieldList.Count)
                {
                    for (int i = 0; i < userDefinedFieldIndeces.Length; ++i)
                    {
                        if (userDefinedFieldIndeces[i] != wcfUserDefinedFieldList[i].ID)
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                tableType.GetUserFacingObjectTypeName()));
                            // Returning here means no value-level errors are reported once the id
                            // layout is wrong.
                            return errors;
                        }
                    }
                }
                else
                {
                    errors.Add(new ValidationError(
                        objectId,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.UserDefinedFields,
                        tableType.GetUserFacingObjectTypeName()));
                    return errors;
                }
            }

            // Fewer values than definitions are allowed. With three definitions and two values,
            // only the first two definitions are checked; four values would hit this error and
            // return.
            if (userDefinedFieldValues.Length > wcfUserDefinedFieldList.Count)
            {
                errors.Add(new ValidationError(
                    objectId,
                    ValidationErrorTypes.ExceedsMaxLength,
                    FieldTypes.UserDefinedFields,
                    "Number of provided fields exceeds defined number"));
                return errors;
            }
            
            // From here on, errors accumulate. Each value adds at most one error, since each case
            // takes only one branch.
            for (int i = 0; i < userDefinedFieldValues.Length; ++i)
            {
                WcfUserDefinedField wcfUserDefinedField = wcfUserDefinedFieldList[i];
                object value = userDefinedFieldValues[i];
                // Data types without a case here pass with no check. Every case lets a null value
                // through, so a field can be left empty whatever its type.
                switch (wcfUserDefinedField.DataType)
                {
                    case UserDefinedFieldDataTypes.Text:
                        if (value == null)
                        {
                            break;
                        }

                        // The as cast gives null for non-string objects such as a boxed int, which
                        // then lands in the not-string branch.
                        string valueString = value as string;
                        if (valueString != null)
                        {
                            // The cleaned string replaces the caller's entry, but the 255 limit
                            // below is measured on valueString, the value as it was passed in.
                            userDefinedFieldValues[i] = valueString.CleanUpString();
                            if (valueString.Length > 255)
                            {
                                errors.Add(new ValidationError(
                                    objectId,
                                    ValidationErrorTypes.ExceedsMaxLength,
                                    FieldTypes.UserDefinedFields,
                                    valueString,
                                    wcfUserDefinedField.NameText.ToString()));
                            }
                        }
                        else
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Value is not string",
                                wcfUserDefinedField.NameText.ToString()));
                        }

                        break;

                    case UserDefinedFieldDataTypes.Date:
                        if (value == null)
                        {
                            break;
                        }

                        if (value is DateTime)
                        {
                            DateTime dateTime = (DateTime)value;
                            // The bounds are the SQL datetime range, 1753-01-01 through
                            // 9999-12-31. For example, DateTime.MinValue (year 1) gets the
                            // out-of-range error here.
                            if (dateTime >= System.Data.SqlTypes.SqlDateTime.MinValue.Value && dateTime <= System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                            {
                                break;
                            }

                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Date out of range",
                                wcfUserDefinedField.NameText.ToString()));
                        }
                        else
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Value is not date",
                                wcfUserDefinedField.NameText.ToString()));
                        }

                        break;

                    case UserDefinedFieldDataTypes.Boolean:
                        if (value == null)
                        {
                            break;
                        }

                        // Only a boxed bool passes. Strings such as "true" and numbers such as 1
                        // are reported as not true/false.
                        if (!(value is bool))
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Value is not true/false",
                                wcfUserDefinedField.NameText.ToString()));
                        }

                        break;

                    case UserDefinedFieldDataTypes.Integer:
                        if (value == null)
                        {
                            break;
                        }

                        // The type test is exact, so a boxed long or short with a small value
                        // still fails it and gets the not-integer error.
                        if (value is int)
                        {
                            int intValue = (int)value;

                            if (intValue >= int.MinValue && intValue <= int.MaxValue)
                            {
                                break;
                            }

                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Integer out of range",
                                wcfUserDefinedField.NameText.ToString()));
                        }
                        else
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Value is not integer",
                                wcfUserDefinedField.NameText.ToString()));
                        }

                        break;

                    case UserDefinedFieldDataTypes.Decimal:
                        // This case applies the same pattern in one condition. Null passes, and
                        // anything other than a boxed decimal, such as a double 1.5, is rejected.
                        if (value != null && !(value is decimal))
                        {
                            errors.Add(new ValidationError(
                                objectId,
                                ValidationErrorTypes.Invalid,
                                FieldTypes.UserDefinedFields,
                                "Value is not decimal",
                                wcfUserDefinedField.NameText.ToString()));
                        }

                        break;
                }
            }

            // Reaching here means the structure matched, so the list holds only per-value errors
            // and may be empty.
            return errors;
        }
    }
}
