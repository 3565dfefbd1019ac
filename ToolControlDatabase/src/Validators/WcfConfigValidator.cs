/*
 * Validates location configuration settings. A delete request is handled first and refuses only
 * the deletion of the root location. Otherwise, enum settings are checked for defined values, five
 * timeouts go through one shared range check, and archive image quality must lie in a fixed range.
 * The per-field methods are public and report through a bool plus an out error that is null on
 * success, so they can be applied to single settings outside Validate.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Static class for validating <see cref="WcfConfig"/> objects.
    /// </summary>
    public static class WcfConfigValidator
    {
        /// <summary>
        /// These are inclusive JPEG quality bounds. Unlike the timeouts, quality has no zero
        /// exemption, so 0 fails.
        /// </summary>
        public static readonly int MIN_ARCHIVE_IMAGE_JPEG_QUALITY = 25;
        public static readonly int MAX_ARCHIVE_IMAGE_JPEG_QUALITY = 75;

        /// <summary>
        /// These are timeout bounds in seconds. Every maximum is int.MaxValue, so only the minimum
        /// can fail; the admin session needs at least 60 while the others need 15.
        /// </summary>
        public static readonly int MIN_INACTIVITY_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_INACTIVITY_TIMEOUT_SECONDS = int.MaxValue;

        public static readonly int MIN_DRAWER_OPEN_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_DRAWER_OPEN_TIMEOUT_SECONDS = int.MaxValue;

        public static readonly int MIN_CRIB_SESSION_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_CRIB_SESSION_TIMEOUT_SECONDS = int.MaxValue;

        public static readonly int MIN_ADMIN_SESSION_TIMEOUT_SECONDS = 60;
        public static readonly int MAX_ADMIN_SESSION_TIMEOUT_SECONDS = int.MaxValue;

        public static readonly int MIN_PORTAL_SESSION_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_PORTAL_SESSION_TIMEOUT_SECONDS = int.MaxValue;

        /// <summary>
        /// Validates the specified item.
        /// </summary>
        /// <param name="item">configuration to be validated.</param>
        /// <param name="dbConnection">database to check against.</param>
        /// <param name="isServiceDb">Is a service database.</param>
        /// <returns>A collection of the <see cref="ValidationError"/>s produced by validation.</returns>
        public static List<ValidationError> Validate(this WcfConfig item, DbConnection dbConnection, bool isServiceDb)
        {
            // Strings are cleaned before any check, and the item is changed in place.
            item.CleanUpStringProperties();
            var errors = new List<ValidationError>();

            // A delete skips every other check, so a config marked for deletion may carry any
            // setting values.
            if (item.Delete)
            {
                if (item.LocationId == EventLog.ROOT_LOCATION_ID)
                {
                    errors.Add(new ValidationError(item.LocationId, ValidationErrorTypes.ChangeProhibited, FieldTypes.LocationId, "Top Level"));
                }

                return errors;
            }

            // Enum.IsDefined rejects values cast from integers outside the named members, for
            // example (Languages)999, which an enum-typed property can still hold.
            if (!Enum.IsDefined(typeof(AudioAlertLevel), item.AudioAlertLevel))
            {
                errors.Add(new ValidationError(item.LocationId, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.AudioAlertLevel.ToString(), "AudioAlertLevel"));
            }

            if (!Enum.IsDefined(typeof(Languages), item.Language))
            {
                errors.Add(new ValidationError(item.LocationId, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.Language.ToString(), GUIStrings.Language));
            }

            if (!Enum.IsDefined(typeof(IssuedToolLockOutMode), item.IssuedToolLockOut))
            {
                errors.Add(new ValidationError(item.LocationId, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.IssuedToolLockOut.ToString(), GUIStrings.IssuedToolLockOut));
            }

            // One error variable is reused. Each call sets it either to a new error or to null,
            // and it is added only when the call returns false.
            ValidationError error;

            // Every setting check runs, so a config with several bad values returns one error per
            // bad setting.
            if (!ValidateDrawerOpenTimeout(item.DrawerOpenTimeoutSeconds, item.LocationId, out error))
            {
                errors.Add(error);
            }

            if (!ValidateInactivityTimeout(item.InactivityTimeoutSeconds, item.LocationId, out error))
            {
                errors.Add(error);
            }

            if (!ValidateCribSessionTimeout(item.CribSessionTimeoutSeconds, item.LocationId, out error))
            {
                errors.Add(error);
            }

            if (!ValidateAdminSessionTimeout(item.AdminSessionTimeoutSeconds, item.LocationId, out error))
            {
                errors.Add(error);
            }

            if (!ValidatePortalSessionTimeout(item.PortalSessionTimeoutSeconds, item.LocationId, out error))
            {
                errors.Add(error);
            }

            if (!ValidateArchiveImageQuality(item.ArchiveImageQuality, item.LocationId, out error))
            {
                errors.Add(error);
            }

            return errors;
        }

        public static bool ValidateArchiveImageQuality(int archiveImageQuality, int locationId, out ValidationError error)
        {
            // For example, 80 fails with the range text "25 - 75", while 25 and 75 pass.
            if (archiveImageQuality < MIN_ARCHIVE_IMAGE_JPEG_QUALITY || archiveImageQuality > MAX_ARCHIVE_IMAGE_JPEG_QUALITY)
            {
                error = new ValidationError(
                    locationId,
                    ValidationErrorTypes.Invalid,
                    FieldTypes.ArchiveImageQuality,
                    archiveImageQuality.ToString(),
                    $"{MIN_ARCHIVE_IMAGE_JPEG_QUALITY} - {MAX_ARCHIVE_IMAGE_JPEG_QUALITY}");

                return false;
            }

            error = null;
            return true;
        }

        public static bool ValidateInactivityTimeout(int inactivityTimeoutSeconds, int locationId, out ValidationError error)
        {
            return ValidateTimeout(inactivityTimeoutSeconds, locationId, MIN_INACTIVITY_TIMEOUT_SECONDS,
                MAX_INACTIVITY_TIMEOUT_SECONDS, FieldTypes.InactivityTimeout, out error);
        }

        public static bool ValidateDrawerOpenTimeout(int drawerOpenTimeoutSeconds, int locationId, out ValidationError error)
        {
            return ValidateTimeout(drawerOpenTimeoutSeconds, locationId, MIN_DRAWER_OPEN_TIMEOUT_SECONDS,
                MAX_DRAWER_OPEN_TIMEOUT_SECONDS, FieldTypes.DrawerOpenTimeout, out error);
        }

        public static bool ValidateCribSessionTimeout(int cribSessionTimeoutSeconds, int locationId, out ValidationError error)
        {
            return ValidateTimeout(cribSessionTimeoutSeconds, locationId, MIN_CRIB_SESSION_TIMEOUT_SECONDS,
                MAX_CRIB_SESSION_TIMEOUT_SECONDS, FieldTypes.CribSessionTimeout, out error);
        }

        public static bool ValidateAdminSessionTimeout(int adminSessionTimeoutSeconds, int locationId, out ValidationError error)
        {
            return ValidateTimeout(adminSessionTimeoutSeconds, locationId, MIN_ADMIN_SESSION_TIMEOUT_SECONDS,
                MAX_ADMIN_SESSION_TIMEOUT_SECONDS, FieldTypes.AdminSessionTimeout, out error);
        }

        /// <summary>
        /// Converts minutes to seconds before the admin check. For example, 2 minutes becomes 120
        /// and passes the 60-second minimum, while 0 stays 0 and is accepted.
        /// </summary>
        public static bool ValidateAdminSessionTimeout_Minutes(int adminSessionTimeoutMinutes, int locationId, out ValidationError error)
        {
            return ValidateAdminSessionTimeout(adminSessionTimeoutMinutes * 60, locationId, out error);
        }

        public static bool ValidatePortalSessionTimeout(int portalSessionTimeoutSeconds, int locationId, out ValidationError error)
        {
            return ValidateTimeout(portalSessionTimeoutSeconds, locationId, MIN_PORTAL_SESSION_TIMEOUT_SECONDS,
                MAX_PORTAL_SESSION_TIMEOUT_SECONDS, FieldTypes.PortalSessionTimeout, out error);
        }

        /// <summary>
        /// All the timeout validators share this method; the error text shows the allowed range
        /// built from the bounds passed in.
        /// </summary>
        private static bool ValidateTimeout(
            int timeoutSeconds,
            int locationId,
            int minValue,
            int maxValue,
            FieldTypes field,
            out ValidationError error)
        {
            // Zero bypasses the range check and is always accepted. For example, a drawer timeout
            // of 10 fails with "15 - 2147483647", but 0 passes.
            if (timeoutSeconds != 0)
            {
                if (timeoutSeconds < minValue || timeoutSeconds > maxValue)
                {
                    error = new ValidationError(
                        locationId,
                        ValidationErrorTypes.Invalid,
                        field,
                        timeoutSeconds.ToString(),
                        $"{minValue} - {maxValue}");

                    return false;
                }
            }

            // The out parameter must be assigned on every path, so success sets it to null.
            error = null;
            return true;
        }
    }
}
