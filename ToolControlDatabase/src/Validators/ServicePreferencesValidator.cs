/*
 * Validates service preferences: listening ports, the HTTPS host name, database connection fields,
 * the file server path and database credentials, returning all errors found. Ports of every
 * enabled endpoint are gathered into one list first, so each port check can test both its range
 * and whether another enabled endpoint uses the same number. The TCP and HTTPS service endpoints
 * are skipped when the service model is overridden by config files, while the two API endpoints
 * are checked whenever enabled. DbInfoValidate can also be called alone to check just the database
 * server, name and user. String properties are cleaned in place before any check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Common;
using Newtonsoft.Json;

namespace ToolControlDatabase.Validators
{
  public static class ServicePreferencesValidator
  {
    public static List<ValidationError> Validate(this ServicePreferences item)
    {
      item.CleanUpStringProperties();

      var validationErrors = new List<ValidationError>();

      // Holds one entry per enabled port, so a number appearing twice means two enabled endpoints
      // collide.
      var portsUsedByService = new List<int>();

      if(!item.IsServiceModelOverriddenByConfigFiles)
      {
        if (item.IsTcpServiceEnabled)
        {
          portsUsedByService.Add(item.ServicePort);
          portsUsedByService.Add(item.ServiceStreamingPort);
        }
        
        if (item.IsHttpsServiceEnabled)
        {
          portsUsedByService.Add(item.ServiceHttpsPort);
        }
      }

      if(item.IsApiHttpEnabled)
      {
        portsUsedByService.Add(item.ApiHttpPort);
      }

      if(item.IsApiHttpsEnabled)
      {
        portsUsedByService.Add(item.ApiHttpsPort);
      }
      
      // ServicePort is range-checked even when TCP is off or the model is overridden.
      if (!IsValidPortNumber(item.ServicePort))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
          FieldTypes.ServicePort, item.ServicePort.ToString()));
      }
      // The count includes ServicePort only when TCP is enabled and not overridden; with TCP off,
      // one other endpoint on the same number counts 1 and passes. With TCP on, ServicePort 8000
      // and ApiHttpPort 8000 make a count of 2 and both fields are flagged.
      if (IsPortUsedMoreThanOnce(item.ServicePort, portsUsedByService))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique,
          FieldTypes.ServicePort, item.ServicePort.ToString()));
      }

      if(!item.IsServiceModelOverriddenByConfigFiles)
      {
        // Unless config files take over, at least one of TCP or HTTPS must be on; the error is
        // attached to ServicePort.
        if (!item.IsHttpsServiceEnabled && !item.IsTcpServiceEnabled)
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.ServicePort, string.Empty, GUIStrings.CannotBeBlank));
        }

        if (item.IsTcpServiceEnabled)
        {
          if (!IsValidPortNumber(item.ServiceStreamingPort))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
              FieldTypes.StreamingPort, item.ServiceStreamingPort.ToString()));
          }
          if (IsPortUsedMoreThanOnce(item.ServiceStreamingPort, portsUsedByService))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique,
              FieldTypes.StreamingPort, item.ServiceStreamingPort.ToString()));
          }
        }
      
        if (item.IsHttpsServiceEnabled)
        {
          // CheckHostName returns Unknown for an empty, null or malformed name, so all three are
          // reported as invalid.
          if (Uri.CheckHostName(item.ServiceHttpsHostName) == UriHostNameType.Unknown)
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
              FieldTypes.ServiceHttpsHostName, item.ServiceHttpsHostName));
          }

          if (!IsValidPortNumber(item.ServiceHttpsPort))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
              FieldTypes.ServiceHttpsPort, item.ServiceHttpsPort.ToString()));
          }

          if (IsPortUsedMoreThanOnce(item.ServiceHttpsPort, portsUsedByService))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique,
              FieldTypes.ServiceHttpsPort, item.ServiceHttpsPort.ToString()));
          }
        }
      }
      
      if(item.IsApiHttpEnabled)
      {
        if (!IsValidPortNumber(item.ApiHttpPort))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
            FieldTypes.ApiHttpPort, item.ApiHttpPort.ToString()));
        }

        if (IsPortUsedMoreThanOnce(item.ApiHttpPort, portsUsedByService))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique,
            FieldTypes.ApiHttpPort, item.ApiHttpPort.ToString()));
        }
      }

      if(item.IsApiHttpsEnabled)
      {
        if (!IsValidPortNumber(item.ApiHttpsPort))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
            FieldTypes.ApiHttpsPort, item.ApiHttpsPort.ToString(), "Legacy web service port"));
        }

        if (IsPortUsedMoreThanOnce(item.ApiHttpsPort, portsUsedByService))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NotUnique,
            FieldTypes.ApiHttpsPort, item.ApiHttpsPort.ToString(), "Legacy web service port"));
        }
      }

      // Database server, name and user checks live in DbInfoValidate so they can also run on their
      // own.
      validationErrors.AddRange(item.DbInfoValidate());

      // Null means no file server path is set and skips the checks; whitespace only counts as
      // blank rather than as a path.
      if (item.FileServerPath != null)
      {
        if (string.IsNullOrWhiteSpace(item.FileServerPath))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.FileServerPath, item.FileServerPath));
        }
        else 
        {
          if (!IsValidPath(item.FileServerPath, out var pathException))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
              FieldTypes.FileServerPath, item.FileServerPath, pathException.Message));
          }
        }
      }

      // With SQL authentication, both the user and the password must be present.
      if (!item.DatabaseUseWindowsAuthentication)
      {
        if (string.IsNullOrWhiteSpace(item.DatabaseUser))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.UserName, string.Empty));
        }

        if (string.IsNullOrWhiteSpace(item.DatabasePassword_V9_0_6_X))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.Password, string.Empty));
        }
      }

      return validationErrors;
    }
    private static bool IsValidPortNumber(int portNumber)
    {
      // Valid TCP port numbers are 1 through 65535; 0 and negatives fail.
      return portNumber is > 0 and <= 65535;
    }

    private static bool IsPortUsedMoreThanOnce(int portNumber, List<int> usedPorts)
    {
      return usedPorts.Count(p => p == portNumber) > 1;
    }

    /// <summary>
    /// Checks only database server, name and user; the name and user must be non-empty, at most 128
    /// characters and match the identifier pattern, each reporting just the first rule that fails.
    /// </summary>
    public static List<ValidationError> DbInfoValidate(this ServicePreferences item)
    {
      var validationErrors = new List<ValidationError>();

      if (string.IsNullOrEmpty(item.DatabaseServer))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.DatabaseServer, item.DatabaseServer));
      }

      if (string.IsNullOrEmpty(item.DatabaseName))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.DatabaseName, item.DatabaseName));
      }
      else if (item.DatabaseName.Length > 128)
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.DatabaseName, item.DatabaseName));
      }
      else if (!SqlServerIdentifierIsValid(item.DatabaseName))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DatabaseName, item.DatabaseName));
      }

      if (!item.DatabaseUseWindowsAuthentication)
      {
        if (string.IsNullOrEmpty(item.DatabaseUser))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.UserName, item.DatabaseUser));
        }
        else if (item.DatabaseUser.Length > 128)
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ExceedsMaxLength, FieldTypes.UserName, item.DatabaseUser));
        }
        else if (!SqlServerIdentifierIsValid(item.DatabaseUser))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.UserName, item.DatabaseUser));
        }
      }

      return validationErrors;
    }

    private static bool SqlServerIdentifierIsValid(string identifier)
    {
      // Requires a letter or underscore first, then up to 127 letters, digits, @, $, # or
      // underscores: "Tools_DB1" matches, while "1Tools" and "my-db" do not.
      if (!new Regex(@"^[\p{L}_][\p{L}\p{N}@$#_]{0,127}$").IsMatch(identifier))
        return false;
      else
        return true;
    }

    /// <summary>
    /// Calls Path.GetDirectoryName only to see whether it throws; the result is discarded and the
    /// exception's message becomes the error text.
    /// </summary>
    internal static bool IsValidPath(string thePath, out Exception exception)
    {
      try
      {
        Path.GetDirectoryName(thePath);
        exception = null;
        return true;
      }
      catch (Exception ex)
      {
        exception = ex;
        return false;
      }
    }
  }
}
