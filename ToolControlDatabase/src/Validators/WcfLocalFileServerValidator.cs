/*
 * Validates a local file server record and returns its errors. The record's strings are cleaned up
 * in place first. A blank ServerPath gives a FieldCannotBeBlank error. Otherwise every stored
 * server is loaded and checked for another record with the same path.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfLocalFileServerValidator
    {
        public static List<ValidationError> Validate(this WcfLocalFileServer lfs, DbConnection dbConnection, bool isServiceDb)
        {
            lfs.CleanUpStringProperties();

            var validationErrors = new List<ValidationError>();

            if (string.IsNullOrWhiteSpace(lfs.ServerPath))
            {
                validationErrors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Path, lfs.ServerPath));
            }
            else
            {
                // Every server is loaded and filtered in memory, so this lookup grows with the
                // number of stored servers.
                var allLFS = new WcfLocalFileServerGetter(dbConnection, null, null).GetAll();
                // The string == operator is ordinal and case-sensitive, so paths that differ only
                // in letter case are not duplicates. A row with the same Id is this record itself.
                var duplicates = allLFS.FirstOrDefault(i => i.ServerPath == lfs.ServerPath && i.Id != lfs.Id);
                if (duplicates != null)
                {
                    // Only the first conflicting server is reported, even when several share the
                    // path.
                    validationErrors.Add(new ValidationError(lfs.Id, FieldTypes.Path, duplicates.Id, lfs.ServerPath));
                }

                validationErrors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.Invalid, FieldTypes.Path, lfs.ServerPath, "to do : validate path"));
            }
            return validationErrors;
        }
    }
}
