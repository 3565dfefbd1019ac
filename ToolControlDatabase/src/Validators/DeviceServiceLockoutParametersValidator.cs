/*
 * Checks device-service lockout settings: the allowed attempt count must be 1 to 500 and the
 * lockout duration 1 to 120 minutes. Validate cleans the item's strings in place, runs both range
 * checks and gathers their errors. Each check can also be called alone and returns its error
 * through an out parameter.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ValidationError = ToolControlSystem.ValidationError;


namespace ToolControlDatabase.Validators
{
	public static class DeviceServiceLockoutParametersValidator
	{
    public static readonly int MIN_DEVICE_SERVICE_LOCKOUT_ATTEMPTS = 1;
    public static readonly int MAX_DEVICE_SERVICE_LOCKOUT_ATTEMPTS = 500;

    public static readonly int MIN_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES = 1;
    public static readonly int MAX_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES = 120;

    public static List<ValidationError> Validate(this DeviceServiceLockoutParameters item, DbConnection dbConnection, bool isServiceDb)
    {
      item.CleanUpStringProperties();

      var validationErrors = new List<ValidationError>();

      if (!ValidateDeviceServiceLockoutDuration(item.LockoutDuration, out var validationError))
      {
        validationErrors.Add(validationError);
      }

      if(!ValidateDeviceServiceLockoutAttempts(item.AllowedAttempts, out validationError))
      {
        validationErrors.Add(validationError);
      }
      
      return validationErrors;
    }

    public static bool ValidateDeviceServiceLockoutAttempts(int? deviceServiceLockoutAttempts, out ValidationError error)
    {
      error = null;
      
      // The bounds are literals equal to the MIN/MAX fields, which are used only for the message
      // text. Null fails: for example null or 0 both give an error whose range text reads "1 -
      // 500".
      if (deviceServiceLockoutAttempts is not null and >= 1 and <= 500)
      {
        return true;
      }
      
      error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Badge, deviceServiceLockoutAttempts?.ToString(), $"{MIN_DEVICE_SERVICE_LOCKOUT_ATTEMPTS} - {MAX_DEVICE_SERVICE_LOCKOUT_ATTEMPTS}");
      
      return false;
    }

    public static bool ValidateDeviceServiceLockoutDuration(int? deviceServiceLockoutDuration, out ValidationError error)
    {
      error = null;
      
      // Same pattern with the 1 to 120 bounds; a null duration fails and the error's value text is
      // null.
      if (deviceServiceLockoutDuration is not null and >= 1 and <= 120)
      {
        return true;
      }

      error = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.TemporaryBadge, deviceServiceLockoutDuration?.ToString(), $"{MIN_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES} - {MAX_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES}");
      
      return false;
    }
  }
}
