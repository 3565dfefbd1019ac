/*
 * Checks a service-settings object and collects every problem into one list: its nested SMTP,
 * device service and authentication sets, two numeric range settings, two tool display formatting
 * blocks and the badge scanner format. Each nested part is checked by its own Validate and only
 * when present. The two range helpers are public and return a bool plus an out error, so callers
 * can use them alone. They build their range text from the static bounds declared here.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Validators
{
    /// <summary>
    /// Validates service settings; nested parameter sets are checked only when present and their
    /// errors are merged into one list.
    /// </summary>
    public static class WcfServiceParametersValidator
    {
        /// <summary>
        /// The default equals the minimum, so a default delay of 30 seconds passes the range check.
        /// </summary>
        public static readonly int MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 30;
        public static readonly int DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 30;
        public static readonly int MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 600;

        /// <summary>
        /// 1440 minutes per day divided by 144 gives a 10-minute minimum; the maximum 44640 minutes
        /// is 31 days.
        /// </summary>
        public static readonly int MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES = (24 * 60) / 144;
        public static readonly int MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES = (24 * 60 * 31);
        public static List<ValidationError> Validate(this WcfServiceParameters item, string updatedSmtpPassword, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            // Errors appear in the order the checks run: SMTP, device service, authentication,
            // past-due length, shutdown delay, primary and details formatting, then badge format.
            var errs = new List<ValidationError>();
            if (item.SmtpParams != null)
            {
                // Only the SMTP check receives the updated password; the other nested sets get
                // just the connection and the service-database flag.
                errs.AddRange(item.SmtpParams.Validate(updatedSmtpPassword, dbConnection, isServiceDb));
            }

            if (item.DeviceServiceParams != null)
            {
                errs.AddRange(item.DeviceServiceParams.Validate(dbConnection, isServiceDb));
            }

            if (item.AuthenticationParams != null)
            {
                errs.AddRange(item.AuthenticationParams.Validate(dbConnection, isServiceDb));
            }

            // Both range helpers assign this on every path, so the second call never sees an error
            // left over from the first.
            ValidationError error;
            // A null past-due length or shutdown delay means the setting is not being changed and
            // is not checked; the helpers themselves reject null.
            if (item.IssuedToolsPastDueTimeLength != null && !ValidateIssuedToolsPastDueTimeLength(item.IssuedToolsPastDueTimeLength, out error))
            {
                errs.Add(error);
            }

            if (item.DeviceBatteryControlShutdownDelaySeconds != null && !ValidateDeviceBatteryControlShutdownDelay(item.DeviceBatteryControlShutdownDelaySeconds, out error))
            {
                errs.Add(error);
            }

            if (null != item.ToolDisplayFormattingPrimary)
            {
                // Primary and details formatting go through the same static ToolDisplayFormatting
                // check, each on its own.
                errs.AddRange(ToolDisplayFormatting.Validate(item.ToolDisplayFormattingPrimary));
            }

            if (null != item.ToolDisplayFormattingDetails)
            {
                errs.AddRange(ToolDisplayFormatting.Validate(item.ToolDisplayFormattingDetails));
            }

            if (item.BadgeScannerFormat != null)
            {
                errs.AddRange(item.BadgeScannerFormat.Validate());
            }

            return errs;
        }

        /// <summary>
        /// Accepts 30 to 600 seconds inclusive; null fails. The error is reported under the
        /// IssuedToolsPastDueTimeLength field type with the range text "30 - 600".
        /// </summary>
        public static bool ValidateDeviceBatteryControlShutdownDelay(
            int? deviceBatteryControlShutdownDelay,
            out ValidationError error)
            {
                // Both bounds are inclusive: 30 and 600 pass, while 29 and 601 fail.
                if (deviceBatteryControlShutdownDelay != null &&
                    deviceBatteryControlShutdownDelay.Value >= MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS &&
                    deviceBatteryControlShutdownDelay.Value <= MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS)
                {
                    error = null;
                    return true;
                }
                else
                {
                    // The error carries Id -1 and is tagged with
                    // FieldTypes.DeviceShutdownPoweroffDelay. Its value text is null for null
                    // input, and its range text reads "30 - 600".
                    error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DeviceShutdownPoweroffDelay,
                        deviceBatteryControlShutdownDelay == null ? null : deviceBatteryControlShutdownDelay.ToString(),
                        $"{MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS} - {MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS}");
                    return false;
                }
            }

        /// <summary>
        /// Accepts 0 or 10 to 44640 minutes inclusive; null fails, and 1 to 9 fall in the gap and
        /// fail.
        /// </summary>
        public static bool ValidateIssuedToolsPastDueTimeLength(
            int? issuedToolsPastDueTimeLength,
            out ValidationError error)
        {
            // Zero is accepted on its own, outside the range. For example, 0 passes, 5 fails, 10
            // passes, 44640 passes and 44641 fails.
            if (issuedToolsPastDueTimeLength != null &&
                (issuedToolsPastDueTimeLength == 0 ||
                 (issuedToolsPastDueTimeLength >= MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES &&
                  issuedToolsPastDueTimeLength <= MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES)))
            {
                error = null;
                return true;
            }
            else
            {
                // The range text reads "10 - 44640" and does not mention that 0 is also accepted.
                error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.IssuedToolPastDue,
                    issuedToolsPastDueTimeLength == null ? null : issuedToolsPastDueTimeLength.ToString(),
                    $"{MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES} - {MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES}");
                return false;
            }
        }
    }
}
