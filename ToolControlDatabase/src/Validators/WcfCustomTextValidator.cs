using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="ToolControlSystem.Wcf.WcfCustomText"/> objects.
    /// </summary>
    public static class WcfCustomTextValidator
    {
        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">item being validated.</param>
        /// <param name="field">type of field represented by the item.</param>
        /// <param name="itemId">item id.</param>
        /// <param name="maximumTextLength">maximum text length.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfCustomText item, FieldTypes field, int itemId, int maximumTextLength = 255)
        {
            // Cleanup runs first so the checks below see the cleaned strings.
            var validationErrors = new List<ValidationError>();
            item.CleanUpStringProperties();

            // All nine languages must be filled in; a single blank one produces one
            // MissingRequired error.
            if (string.IsNullOrWhiteSpace(item.de) ||
                string.IsNullOrWhiteSpace(item.en) ||
                string.IsNullOrWhiteSpace(item.es) ||
                string.IsNullOrWhiteSpace(item.fr) ||
                string.IsNullOrWhiteSpace(item.it) ||
                string.IsNullOrWhiteSpace(item.ja) ||
                string.IsNullOrWhiteSpace(item.ko) ||
                string.IsNullOrWhiteSpace(item.pt) ||
                string.IsNullOrWhiteSpace(item.zh))
            {
                validationErrors.Add(new ValidationError(itemId, ValidationErrorTypes.FieldCannotBeBlank, field, String.Empty));
            }

            // Text that is not localized must be identical in all languages, so only de is checked
            // for length.
            if (!item.Localized)
            {
                // The comparison is ordinal and case-sensitive, so "Tool" and "tool" count as
                // different.
                if (item.de != item.en ||
                item.de != item.es ||
                item.de != item.fr ||
                item.de != item.it ||
                item.de != item.ja ||
                item.de != item.ko ||
                item.de != item.pt ||
                item.de != item.zh)
                {
                    validationErrors.Add(new ValidationError(itemId, ValidationErrorTypes.CustomTextNotIdentical, field, String.Empty));
                }

                // CleanUpStringProperties has turned a null de into "", so this and the
                // language lengths in the localized branch read no null.
                if (item.de.Length > maximumTextLength)
                {
                    validationErrors.Add(new ValidationError(itemId, ValidationErrorTypes.ExceedsMaxLength, field, null, $"({maximumTextLength})"));
                }
            }
            else if (item.en.Length > maximumTextLength
                || item.es.Length > maximumTextLength
                || item.fr.Length > maximumTextLength
                || item.it.Length > maximumTextLength
                || item.de.Length > maximumTextLength
                || item.pt.Length > maximumTextLength
                || item.ja.Length > maximumTextLength
                || item.ko.Length > maximumTextLength
                || item.zh.Length > maximumTextLength)
            {
                validationErrors.Add(new ValidationError(itemId, ValidationErrorTypes.ExceedsMaxLength, field, null, $"({maximumTextLength})"));
            }

            return validationErrors;
        }
    }
}
