/*
 * Validates SMTP settings after cleaning their strings in place. When Enable is set it checks the
 * port range, the sender address, the host and, under SSL, the user name and any new password.
 * When Enable is clear, every text field and any new password must be blank.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Mail;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;


namespace ToolControlDatabase.Validators
{
  public static class SmtpParametersValidator
  {
    public static List<ValidationError> Validate(this SmtpParameters item, string updatedPassword, DbConnection dbConnection, bool isServiceDb)
    {
      var validationErrors = new List<ValidationError>();

      var mailAddressIsInvalid = false;

      item.FromAddress = item.FromAddress.CleanUpString();
      item.FromName = item.FromName.CleanUpString();
      item.HostName = item.HostName.CleanUpString();
      item.UserName = item.UserName.CleanUpString();

      if (item.Enable)
      {
        if (item.HostPort < 1 || item.HostPort > 65535)
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
            FieldTypes.HostPort, item.HostPort.ToString()));
        }

        // The MailAddress constructor throws on an address it cannot parse; only the outcome is
        // kept. It is reported only when the address is not blank, so a blank address yields one
        // blank error rather than two.
        try
        {
          _ = new MailAddress(item.FromAddress);
        }
        catch
        {
          mailAddressIsInvalid = true;
        }

        if (string.IsNullOrWhiteSpace(item.FromAddress))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.SmtpFromAddress, item.FromAddress));
        }
        else if (mailAddressIsInvalid)
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
            FieldTypes.SmtpFromAddress, item.FromAddress));
        }

        if (string.IsNullOrWhiteSpace(item.HostName))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.SmtpHost, item.HostName));
        }

        if (item.UseSsl && string.IsNullOrWhiteSpace(item.UserName))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.UserName, item.UserName));
        }

        // A null updatedPassword means the stored password is kept and is not checked; only a
        // supplied blank value is rejected.
        if (item.UseSsl && updatedPassword is not null && string.IsNullOrWhiteSpace(updatedPassword))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank,
            FieldTypes.Password, string.Empty));
        }
      }
      else
      {
        // Disabled settings must be fully cleared; any remaining non-blank value, including a new
        // password, yields one general error.
        if (!string.IsNullOrWhiteSpace(item.FromAddress) ||
            !string.IsNullOrWhiteSpace(item.FromName) || !string.IsNullOrWhiteSpace(item.HostName) ||
            !string.IsNullOrWhiteSpace(updatedPassword) || !string.IsNullOrWhiteSpace(item.UserName))
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid,
            FieldTypes.GeneralMember, string.Empty, "Clear settings flag is set without clearing settings"));
        }
      }

      return validationErrors;
    }
  }
}
