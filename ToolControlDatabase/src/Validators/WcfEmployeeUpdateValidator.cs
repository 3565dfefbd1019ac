/*
 * Checks an employee update in two separate passes, each returning a list of errors rather than
 * throwing. Validate checks the data: it hands the embedded employee to
 * WcfEmployeeValidator.Validate. It then refuses changes that would leave no active employee able
 * to edit profiles, and refuses employees deactivating themselves. ValidateAuthorization loads the
 * stored update by employee id and compares it with the incoming one. Each changed area must be
 * allowed by the permissions of the acting employee, logInfo.EmployeeId. ValidateAuthorization
 * reads update.Employee without a null check, so it relies on the employee being present, which
 * Validate reports when it is missing.
 */
using Common;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfEmployeeUpdateValidator
    {
        /// <summary>
        /// Validates all of the item's fields.
        /// </summary>
        /// <returns>A list of validation errors that should be reported to the sender, one for each field in error.</returns>
        public static List<ValidationError> Validate(this WcfEmployeeUpdate update, LogInfo logInfo, bool isServiceDb)
        {
            //Strip any whitespace off string properties and replace nulls with string.empty
            update.CleanUpStringProperties();

            // Validation errors from the employee validator and from the checks below are
            // collected in this one list.
            var errors = new List<ValidationError>();

            // Every later check reads update.Employee, so a missing employee ends validation with
            // a single error.
            if (update.Employee == null)
            {
                // There is no employee to take an id from, so -1 stands in for the item id.
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, nameof(update.Employee)));
                return errors;
            }
            else
                errors.AddRange(WcfEmployeeValidator.Validate(update.Employee, logInfo.DbConnection, isServiceDb));

            // The lockout check runs only against the service database, and only when the update
            // deactivates the employee, deletes their admin access, or sends a new set of location
            // profiles. Any other update skips the database query.
            if (isServiceDb && (update.Employee.Deactivated || update.EmployeeAccess?.Delete == true || update.LocationProfiles != null))
            {
                // this is complicated, so LYK...
                // if we're going to deactivate this employee, or check their user name, or change the Root Profile, check if we're doing something disastrous
                var empIds = new EmployeeDb(logInfo.DbConnection, isServiceDb).GetActiveEmployeeIdsWhoCanEditProfiles();

                // There is only a risk when the employee being updated is the sole active employee
                // who can edit profiles. With two or more such employees, or when this employee is
                // not among them, nothing is reported.
                if (empIds.Count == 1 && empIds.First() == update.Employee.Id)
                {
                    // The first reason that applies wins, in this order: deactivation, then admin
                    // access deletion, then profile change. So a deactivation that also changes
                    // profiles reports only the deactivation.
                    string otherReason = null;
                    if (update.Employee.Deactivated)
                        otherReason = GUIStrings.DeactivationProhibited;
                    else if (update.EmployeeAccess?.Delete == true)
                        otherReason = $"{GUIStrings.AdminLogin} - {GUIStrings.ClearProhibited}";
                    else if (update.LocationProfiles != null)
                    {
                        // The profile list is treated as complete. If it has no entry for the root
                        // location, the root profile is being removed.
                        var root = update.LocationProfiles.FirstOrDefault(p => p.TargetID == EventLog.ROOT_LOCATION_ID);
                        if (root == null)
                            otherReason = $"{GUIStrings.Profile} - {GUIStrings.ClearProhibited}";
                        else
                        {
                            // The profile now assigned at the root location must grant
                            // EditProfiles. If the profile is not found, has no permissions, lacks
                            // that task, or has Allowed false, the change counts as prohibited.
                            var profile = new ToolControlDatabase.Getters.WcfProfileGetter(logInfo.DbConnection).GetByPrimaryKey(root.ProfileID);
                            if (profile?.Permissions?.FirstOrDefault(p => p.Task == Permissions.EditProfiles)?.Allowed != true)
                                otherReason = $"{GUIStrings.Profile} - {GUIStrings.ChangeProhibited}";
                        }
                    }

                    // A null reason means the change keeps this employee able to edit profiles, so
                    // no error is added.
                    if (otherReason != null)
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, string.Empty, $"{otherReason} ({GUIStrings.MustHaveEmployeeWithEditProfilesPermission})"));
                }
            }

            // Deactivating yourself is refused whether or not this is the service database. It is
            // checked on its own, so the same update can also carry the lockout error above.
            if (update.Employee.Deactivated && logInfo.EmployeeId == update.Employee.Id)
            {
                errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember,
                    string.Empty, $"{GUIStrings.DeactivationProhibited}: {GUIStrings.EmployeeCantDeactivateHimself}"));
            }

            // The caller receives every error found. An empty list means the update passed.
            return errors;
        }

        public static List<ValidationError> ValidateAuthorization(this WcfEmployeeUpdate update, LogInfo logInfo)
        {
            // Each denied permission adds its own error and writes a log line. Checking continues,
            // so one call can report several denials.
            var errors = new List<ValidationError>();
            var profileDb = new ProfileDb(logInfo.DbConnection, false);
            // A null result means no stored employee with this id exists, and the update is
            // treated as creating one.
            var original = new ToolControlDatabase.Getters.WcfEmployeeUpdateGetter(logInfo.DbConnection).GetByPrimaryKey(update.Employee.Id);
            var originalEmployee = original?.Employee;
            // Permissions are looked up at the stored home location, or at the incoming one for a
            // new employee. The array is indexed by casting a Permissions value to int.
            bool[] perm = profileDb.GetEmployeeCombinedPermissions(logInfo.EmployeeId, originalEmployee?.HomeLocationId ?? update.Employee.HomeLocationId);
            // Creating an employee, or switching Deactivated either way, needs EmployeeAddRemove
            // alone. The field-by-field checks in the else branch are then skipped.
            if (originalEmployee == null || originalEmployee.Deactivated != update.Employee.Deactivated)
            {
                if (!perm[(int)Permissions.EmployeeAddRemove])
                {
                    errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                        + GUIStrings.ChangeProhibited + ": EmployeeAddRemove permission"));
                    Log.Write($"Employee didn't have permission for add/removal of employees.");
                }
            }
            else
            {
                // A badge change needs BadgeEdit. The comparison is ordinal string inequality, so
                // a change in case alone counts as a change.
                if (originalEmployee.Badge != update.Employee.Badge && !perm[(int)Permissions.BadgeEdit])
                {
                    errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                        + GUIStrings.ChangeProhibited + ": BadgeEdit permission"));
                    Log.Write($"Employee didn't have permission for changing badge.");
                }
                // Changing the admin user name is governed by AdminAccessEdit rather than by the
                // personal-info permission.
                if (originalEmployee.UserName != update.Employee.UserName && !perm[(int)Permissions.AdminAccessEdit])
                {
                    errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                        + GUIStrings.ChangeProhibited + ": AdminAccessEdit permission"));
                    Log.Write($"Employee didn't have permission for changing admin user name.");
                }
                // Any difference in first, middle, last name, title or customer id needs the one
                // EmployeeInfoEdit permission, and produces a single error however many of these
                // fields changed.
                if (originalEmployee.FirstName != update.Employee.FirstName || originalEmployee.LastName != update.Employee.LastName ||
                    originalEmployee.MiddleInitial != update.Employee.MiddleInitial || originalEmployee.Title != update.Employee.Title ||
                    originalEmployee.CustomerId != update.Employee.CustomerId)
                {
                    if (!perm[(int)Permissions.EmployeeInfoEdit])
                    {
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                            + GUIStrings.ChangeProhibited + ": EmployeeInfoEdit permission"));
                        Log.Write($"Employee didn't have permission edit personal info of employees.");
                    }
                }
                // Phone, email and carrier are grouped together under ContactInfoEdit.
                if (originalEmployee.CellPhone != update.Employee.CellPhone || originalEmployee.Email != update.Employee.Email || originalEmployee.Carrier != update.Employee.Carrier)
                {
                    if (!perm[(int)Permissions.ContactInfoEdit])
                    {
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                            + GUIStrings.ChangeProhibited + ": ContactInfoEdit permission"));
                        Log.Write($"Employee didn't have permission to edit contact info of employees.");
                    }
                }
                // A move to another home location needs EmployeeAddRemove at both the stored and
                // the new home location.
                if (originalEmployee.HomeLocationId != update.Employee.HomeLocationId && (!perm[(int)Permissions.EmployeeAddRemove]
                    || !profileDb.GetEmployeeCombinedPermissions(logInfo.EmployeeId, update.Employee.HomeLocationId)[(int)Permissions.EmployeeAddRemove]))
                {
                    // The second lookup runs only when the first location grants the permission,
                    // because || stops at the first true operand.
                    errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty, GUIStrings.Profile + " - "
                        + GUIStrings.ChangeProhibited + ": EmployeeAddRemove permission for home location"));
                    Log.Write($"Employee didn't have permission to edit home location of employees.");
                }
            }

            // One location tree accessor serves both the group and the profile checks below.
            LocationTreeDb locTreeDb = new LocationTreeDb(logInfo.DbConnection);
            // A null Groups list means membership is not part of this update, so no group check is
            // made.
            if (update.Groups != null)
            {
                // With no stored employee, every requested group counts as newly added.
                List<int> origGroups = original == null ? new List<int>() : original.Groups.ToList();
                List<int> newGroups = update.Groups.ToList();

                // This is the symmetric difference of the two lists. Example: stored {1, 2} and
                // requested {2, 3} give {1, 3}, so both the removal from group 1 and the addition
                // to group 3 are checked, and group 2 is not.
                var modifiedGroups = origGroups.Except(newGroups).Union(newGroups.Except(origGroups));
                var getterGroup = new ToolControlDatabase.Getters.WcfGroupGetter(logInfo.DbConnection);
                foreach (var groupId in modifiedGroups)
                {
                    // Permission is checked at the group's own home location, not at the
                    // employee's.
                    var groupData = getterGroup.GetByPrimaryKey(groupId);

                    if (!locTreeDb.PermissionCheck(logInfo.EmployeeId, groupData.HomeLocationId, Permissions.GroupMemberChange))
                    {
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.GeneralMember, string.Empty,
                            $"{GUIStrings.Group} - {GUIStrings.ChangeProhibited}: GroupMemberChange permission group id = {groupId}"));
                        Log.Write($"Employee didn't have permission to modify group membership, group id = {groupId}.");
                    }
                }
            }
            if (update.LocationProfiles != null)
            {
                // This works like the group check, but it relies on how WcfProfileRelation
                // compares for equality to decide which relations changed.
                List<WcfProfileRelation> origLocationProfiles = original == null ? new List<WcfProfileRelation>() : original.LocationProfiles.ToList();
                List<WcfProfileRelation> newLocationProfiles = update.LocationProfiles.ToList();

                var modifiedLocationProfiles = origLocationProfiles.Except(newLocationProfiles).Union(newLocationProfiles.Except(origLocationProfiles));
                var profilesGrantingDb = new ProfilesGrantingDb(logInfo.DbConnection);
                foreach (var locProfile in modifiedLocationProfiles)
                {
                    // Both checks below run for every changed relation, so one relation can
                    // produce two errors.
                    if (!locTreeDb.PermissionCheck(logInfo.EmployeeId, locProfile.TargetID, Permissions.LocationInfoView))
                    {
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.LocationId, locProfile.ProfileID.ToString(),
                            $"{GUIStrings.Profile} - {GUIStrings.ChangeProhibited}: LocationInfoView permission, location id = {locProfile.TargetID}"));
                        Log.Write($"Employee didn't have permission to view profiles at that location. location id = {locProfile.TargetID}");
                    }
                    // Viewing the location is not enough. The profile itself must be among those
                    // the acting employee may grant at that location.
                    if (!profilesGrantingDb.GetProfilesGrantableByEmployeeAtLocation(logInfo.EmployeeId, locProfile.TargetID).Exists(x => x.Id == locProfile.ProfileID))
                    {
                        errors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.UserNotAuthorized, FieldTypes.LocationId, locProfile.ProfileID.ToString(),
                            $"{GUIStrings.Profile} - {GUIStrings.ChangeProhibited}: no permission to grant profile type at location id = {locProfile.TargetID}"));
                        Log.Write($"Employee didn't have permission to grant the desired profile type at that location. location id = {locProfile.TargetID}");
                    }
                }
            }

            // Authorization errors are returned separately from the data errors produced by
            // Validate.
            return errors;
        }

    }
}
