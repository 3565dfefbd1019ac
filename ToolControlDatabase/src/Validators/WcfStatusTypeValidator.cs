/*
 * Checks a WcfStatusType before saving: the background color format, that its Id maps to a defined
 * ToolStatuses value, the name and abbreviation texts, and whether managed-out-of-box behavior is
 * permitted. Text checks are handed to WcfCustomTextValidator, and their errors are merged into
 * the same list, so the caller gets every problem in one pass.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Common;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfStatusTypeValidator
    {
        public static List<ValidationError> Validate(this WcfStatusType item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            var errs = new List<ValidationError>();
            var db = new StatusTypeDb(dbConnection, isServiceDb);
            if (item.Background == null)
            {
                // Background color must be specified
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Background, string.Empty));
            }
            else if (!BackgroundIsValid(item.Background))
            {
                // Background color must be specified by hexadecimal value at the beginning of the string
                // so that it can be used for both System.Drawing.Color and its object (Brush) for WPF.
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.Background, item.Background));
            }

            // The Id doubles as the ToolStatuses value, so a status type is accepted only if its
            // Id matches a defined enum member.
            if (!Enum.IsDefined(typeof(ToolStatuses), (ToolStatuses) item.Id))
            {
                // The ToolStatus ID must correspond to a defined ToolStatus value.
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.Id.ToString(), "ID not defined"));
            }

            if (item.NameText == null)
            {
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, string.Empty));
            }
            else
            {
                // The field type and Id are passed along so that any error from the text validator
                // is tagged as this status type's Name.
                errs.AddRange(WcfCustomTextValidator.Validate(item.NameText, FieldTypes.Name, item.Id, 255));
            }

            if (item.AbbrevText == null)
            {
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Abbreviation, string.Empty));
            }
            else
            {
                errs.AddRange(WcfCustomTextValidator.Validate(item.AbbrevText, FieldTypes.Abbreviation, item.Id, 255));
            }

            // Choosing ManagedOutOfBox is valid only when the item's own
            // AllowsManagedOutOfBoxBehavior check agrees, and the message comes from localized GUI
            // strings.
            if (item.Behavior == StatusTypeBehaviors.ManagedOutOfBox && !item.AllowsManagedOutOfBoxBehavior())
            {
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, GUIStrings.StatusTypeProtected_ManagedOutOfBoxError));
            }

            return errs;
        }

        private static bool BackgroundIsValid(string background)
        {
            // The pattern is anchored only at the start, so "#1E90FF" and "#1E90FF extra" both
            // match, while "1E90FF" and "#1E90F" do not.
            const string backgroundRegEx = "^#([0-9A-Fa-f]{6})";
            return new Regex(backgroundRegEx).IsMatch(background);
        }
    }
}
