/*
 * Checks a location update against the database and returns every problem found as a list of
 * errors instead of stopping at the first. The update's strings are cleaned first. The stored
 * location, if the update names one, is then loaded once and reused in three places: it is the old
 * value for the location validator, it decides whether favorites may be set, and it supplies the
 * current parent for the parent-type check. Which deactivation rules apply depends on whether the
 * location is a device and whether this update is part of a device's deactivation.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.DataObjects;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    public static class WcfLocationUpdateValidator
    {
        /// <summary>
        /// isSubUpdateOfDeviceDeactivation marks an update raised while a containing device is
        /// being deactivated, and it switches which deactivation checks apply below. An update that
        /// passes gets an empty list back.
        /// </summary>
        public static List<ValidationError> Validate(this WcfLocationUpdate update, DbConnection dbConnection, bool isServiceDb, bool isSubUpdateOfDeviceDeactivation = false)
        {
            // Cleanup runs before any lookup or check, so everything below sees the cleaned
            // strings.
            ExtensionMethods.CleanUpStringProperties(update);

            // A null dbLocation is treated further down as a location that is not stored yet, for
            // example in the favorites check.
            LocationWithRelationshipInfo dbLocation = update.Location == null ? null : new LocationWithRelationshipInfoGetter(dbConnection).GetByPrimaryKey(update.Location.Id);

            List<ValidationError> errors = new List<ValidationError>();
            if (update.Location == null)
            {
                // -1 stands in for the item id here, as in the other update-level errors of this
                // method.
                errors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.GeneralMember, string.Empty, "Location"));
            }
            else
            {
                // For a location with no stored row, dbLocation?.Location passes null, so the
                // location validator skips its type-change comparison.
                errors.AddRange(update.Location.Validate(dbLocation?.Location, dbConnection, isServiceDb));
            }
            if (update.Configuration != null)
            {
                errors.AddRange(update.Configuration.Validate(dbConnection, isServiceDb));
            }
            // The ?? false makes a missing location count as not deactivated, so update.Location
            // is non-null everywhere inside this block.
            if (update.Location?.Deactivated ?? false)
            {
                if (update.Location.LocationType.IsDevice())
                {
                    // A device may be deactivated directly but not as part of another device's
                    // deactivation; the message tells the user to move the sub-device to an org
                    // location first.
                    if (isSubUpdateOfDeviceDeactivation)
                    {
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.ChangeProhibited, FieldTypes.GeneralMember, update.Location.Name + " (" + update.Location.Id + ")", "Cannot deactivate device inside of another device ... move sub-device to org location first"));
                    }
                }
                else if (!isSubUpdateOfDeviceDeactivation)
                {
                    // A non-device deactivated directly cannot ask to deactivate a device's tools.
                    // When the deactivation is a sub-update, none of these non-device checks run.
                    if (update.DeactivateToolsOfDeactivatedDevice)
                    {
                        errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, "Cannot deactivate tools of device on non-device"));
                    }
                    else
                    {
                        // Only types that can be a tool home are checked, and every tool with this
                        // home counts. For example, 3 tools give a detail of the localized Tools
                        // label followed by ": 3".
                        if (update.Location.LocationType.IsValidToolHome())
                        {
                            List<WcfTool> toolsWithThisHome = new WcfToolGetter(dbConnection).FilterByHomeLocationId(update.Location.Id);
                            if (toolsWithThisHome.Count > 0)
                            {
                                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, GUIStrings.Tools + ": " + toolsWithThisHome.Count, "Cannot deactivate location that is the home for any tools (including deactivated)"));
                            }
                        }
                    }
                }
            }
            if (update.ToolQuantityMonitors != null)
            {
                errors.AddRange(update.ToolQuantityMonitors.Validate());
            }
            if (update.LocationFavoriteIds != null)
            {
                // A location with no stored row cannot have favorites yet.
                if (dbLocation == null)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.LocationId, GUIStrings.Favorites ?? "", "Cannot add favorites to a new location"));
                }
                else
                {
                    // The known ids are every child id (Id2) in the parent-child tree, plus the
                    // root location id, which is added explicitly.
                    List<int> existingIds = new LocationTreeDb(dbConnection).GetParentChildList().Select(link => link.Id2).Concat(new List<int>() { EventLog.ROOT_LOCATION_ID }).ToList();
                    // Except returns distinct values, so a repeated unknown id yields one error.
                    // For example, favorites [5, 9, 9] with only 5 known give a single NotFound
                    // error for 9.
                    errors.AddRange(update.LocationFavoriteIds.Except(existingIds).Select((int id) => new ValidationError(update.Location.Id, ValidationErrorTypes.NotFound, FieldTypes.LocationId, id.ToString(), "Favorite Location does not exist")));
                }
            }
            // This runs only when a parent is given and it differs from the stored one. For a new
            // location, dbLocation?.ParentId is null, so any given parent is checked.
            if (update.Location != null && update.ParentId != null && update.ParentId != dbLocation?.ParentId)
            {
                WcfLocation parent = new WcfLocationGetter(dbConnection).GetByPrimaryKey((int)update.ParentId);
                // The child's type decides which parent types it may have; the message names both
                // types.
                if (!update.Location.LocationType.IsParentTypeValid(parent.LocationType))
                    errors.Add(new ValidationError(update.Location.Id, ValidationErrorTypes.Invalid, FieldTypes.LocationType, string.Empty, string.Format("Cannot set location of type {0} as a child of type {1}.",update.Location.LocationType, parent.LocationType)));
            }
            return errors;
        }
    }
}
