/*
 * Checks that a WcfShift has a non-blank name that no other shift uses, and returns any problems
 * as a list of ValidationError. The uniqueness lookup through WcfShiftGetter runs only when the
 * name has content.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfShiftValidator
    {
        public static List<ValidationError> Validate(this WcfShift item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            var errs = new List<ValidationError>();
            var db = new ShiftsDb(dbConnection, isServiceDb);

            // Whitespace-only names count as blank here, so "   " fails and no uniqueness lookup
            // takes place.
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                // Name must be specified
                errs.Add(new ValidationError(item.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name, item.Name));
            }
            else
            {
                // Is Name unique
                var getter = new WcfShiftGetter(dbConnection, null, null);
                var dupeNameShift = getter.GetByName(item.Name);
                // A match with the same Id is the shift being edited, so keeping its own name is
                // allowed.
                if (dupeNameShift != null && dupeNameShift.Id != item.Id)
                {
                    errs.Add(new ValidationError(item.Id, FieldTypes.Name, dupeNameShift.Id, item.Name));
                }
            }

            return errs;
        }
    }
}
