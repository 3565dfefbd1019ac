using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class providing basic validation functions.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Checks a struct value to ensure that it is not negative.
        /// </summary>
        /// <typeparam name="T"> Type of the given value. Is constrained to only accept value types.</typeparam>
        /// <param name="value"> Value to be checked against negativity. </param>
        /// <param name="itemId"> The id of the source; used in formatting the error. </param>
        /// <param name="fType"> The type of the field being checked; used in formatting the error. </param>
        /// <param name="details"> The details of the error, if any. </param>
        /// <returns> Returns the collection of errors. </returns>
        public static List<ValidationError> CheckForNegative<T>(T value, int itemId, FieldTypes fType, string details) where T : struct, IComparable
        {
            // A new list is returned on every call, so callers can AddRange the result freely.
            List<ValidationError> errors = new List<ValidationError>();
            // The value is compared with default(T), which is zero for numeric types, so zero
            // passes and only values below it fail.
            if (Comparer<T>.Default.Compare(value, default(T)) < 0)
            {
                errors.Add(new ValidationError(itemId, ValidationErrorTypes.CannotBeNegative, fType, value.ToString(), details));
            }

            return errors;
        }

        /// <summary>
        /// Checks a struct value to ensure that it is not negative.
        /// </summary>
        /// <typeparam name="T"> Type of the given value. Is constrained to only accept value types.</typeparam>
        /// <param name="value"> Value to be checked against negativity. </param>
        /// <param name="itemId"> The id of the source; used in formatting the error. </param>
        /// <param name="fType"> The type of the field being checked; used in formatting the error. </param>
        /// <param name="details"> The details of the error, if any. </param>
        /// <returns> Returns the collection of errors. </returns>
        public static List<ValidationError> CheckForNegative<T>(T? value, int itemId, FieldTypes fType, string details) where T : struct, IComparable
        {
            // A null value is treated as absent and yields an empty list.
            List<ValidationError> errors = new List<ValidationError>();
            if (value.HasValue)
            {
                errors.AddRange(CheckForNegative(value.Value, itemId, fType, details));
            }

            return errors;
        }
    }
}
