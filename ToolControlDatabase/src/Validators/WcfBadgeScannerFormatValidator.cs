using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating a <see cref="WcfBadgeScannerFormat"/>.
    /// </summary>
    public static class WcfBadgeScannerFormatValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">item to be validated.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfBadgeScannerFormat item)
        {
            var validationErrors = new List<ValidationError>();

            // Inactive formats are returned without any checks, and their timestamp is not
            // trimmed.
            if (item.Active)
            {
                // The timestamp is truncated to whole seconds on the item itself before the range
                // check, so the caller sees the trimmed value.
                item.ConfigFileTimeStamp = DateTimeTrimmer.TrimToSeconds(item.ConfigFileTimeStamp);
                if (item.ConfigFileTimeStamp < System.Data.SqlTypes.SqlDateTime.MinValue.Value
                    || item.ConfigFileTimeStamp > System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                {
                    validationErrors.Add(new ValidationError(
                        -1,
                        ValidationErrorTypes.Invalid,
                        FieldTypes.GeneralMember,
                        item.ConfigFileTimeStamp.ToString("MM/dd/yyyy hh:mm"),
                        "WcfBadgeScannerFormat.ConfigFileTimeStamp"));
                }
            }

            return validationErrors;
        }
    }
}
