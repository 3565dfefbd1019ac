/*
 * Validates proposed authentication settings and returns every problem found as a list, rather
 * than stopping at the first. It first checks that the mode is a defined enum value and that any
 * mode other than SelfContained has at least one domain. Those domains come from the item or, when
 * the item carries none, from the stored domain list. Then, only for the Service database and
 * unless BypassLoginCheck is set, it compares the proposal with the stored settings. If the mode
 * changed or a stored domain was dropped, the named employee must prove they can still log in
 * under the new settings. The item's EmployeeUserName is rewritten in place.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;


namespace ToolControlDatabase.Validators
{
	public static class AuthenticationParametersValidator
	{

    public static List<ValidationError> Validate(this AuthenticationParameters item, DbConnection dbConnection, bool isServiceDb)
    {
      var validationErrors = new List<ValidationError>();

      // Cleaned before any check so later comparisons and the authentication attempt use the
      // cleaned name; the caller's object keeps the change.
      item.EmployeeUserName = item.EmployeeUserName.CleanUpString();

      if (!typeof(AuthenticationMode).IsEnumDefined(item.Mode))
      {
        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, item.Mode.ToString(), "AuthenticationMode"));
      }

      if (item.Mode != AuthenticationMode.SelfContained)
      {
        var userDomainsValid = true;

        // A null list means the stored domains are used, while an empty array is an explicit
        // request for none, which is rejected.
        if (item.UserDomains != null)
        {
          if (item.UserDomains.Length == 0)
          {
            userDomainsValid = false;
          }
        }
        else
        {
          userDomainsValid = new UserDomainsDb(dbConnection).GetListOfAll().Count > 0;
        }

        if (!userDomainsValid)
        {
          validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.AuthenticationDomains, string.Empty));
        }
      }

      if (!item.BypassLoginCheck && isServiceDb)
      {
        var currentParams = new ServiceParametersDb(dbConnection).GetAuthenticationParams();

        // Only removals count as a domain change: with stored {A, B}, a proposal of {A, B, C} is
        // unchanged but {A} is changed. If either list is null, only the mode comparison matters.
        var modeOrUserDomainsChanged = currentParams.Mode != item.Mode || (currentParams.UserDomains != null && item.UserDomains != null && currentParams.UserDomains.Any(ud => !item.UserDomains.Contains(ud)));

        if (modeOrUserDomainsChanged)
        {
          if (!item.EmployeeId.HasValue)
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.UserName, "EmployeeId", GUIStrings.CredentialsRequired));
          }
          else if (string.IsNullOrWhiteSpace(item.EmployeeUserName))
          {
            validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.UserName, string.Empty));
          }
          else
          {
            // The username must belong to the employee with this id; only after that does the
            // mode-specific credential check run.
            if (!WcfEmployeeValidator.ValidateUserName(item.EmployeeUserName, item.EmployeeId.Value, dbConnection, isServiceDb, out var userError))
            {
              validationErrors.Add(userError);
            }
            else
            {              
              switch (item.Mode)
              {
                case AuthenticationMode.SelfContained:
                  // For this mode Login holds the password and may not be empty.
                  if (string.IsNullOrEmpty(item.Login))
                  {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Password, string.Empty));
                  }
                  break;
                case AuthenticationMode.DomainBased:
                  var authenticator = new Authenticator();
                  // The authenticator is pointed at the proposed domains, falling back to the
                  // stored ones, so the login is tried against the settings being saved rather
                  // than the current ones.
                  var authenticationParametersCurrent = new AuthenticationParameters() { Mode = AuthenticationMode.DomainBased, UserDomains = item.UserDomains ?? new UserDomainsDb(dbConnection).GetListOfAll().ToArray() };
                  authenticator.AuthenticationParametersCurrent = authenticationParametersCurrent;

                  var authenticationResult = authenticator.AuthenticateUser(item.EmployeeUserName, item.Login, dbConnection, out int _);

                  // A user accepted by the domain but absent from this system still passes, since
                  // only the credentials are being proven.
                  if (authenticationResult != AuthenticationResult.Authenticated && authenticationResult != AuthenticationResult.AuthenticatedButNotInSystem)
                  {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, string.Empty, GUIStrings.LoginFailed));
                  }

                  break;
                case AuthenticationMode.CurrentWindowsUser:
                  // Here Login carries a domain name, which must appear, ignoring case, in the
                  // proposed list or, when that is null, the stored list.
                  if (string.IsNullOrEmpty(item.Login))
                  {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.AuthenticationDomains, string.Empty, EnumStrings.AuthenticationMode_CurrentWindowsUser));
                  }

                  if (item.UserDomains != null)
                  {
                    if (!item.UserDomains.Any(ud => string.Equals(ud, item.Login, System.StringComparison.OrdinalIgnoreCase)))
                    {
                      validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.AuthenticationDomains, item.Login, EnumStrings.AuthenticationMode_CurrentWindowsUser));
                    }
                  }
                  else
                  {
                    if (!new UserDomainsDb(dbConnection).GetListOfAll().Any(ud => string.Equals(ud, item.Login, System.StringComparison.OrdinalIgnoreCase)))
                    {
                      validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.AuthenticationDomains, item.Login, EnumStrings.AuthenticationMode_CurrentWindowsUser));
                    }
                  }

                  break;
                // A Mode outside the listed values, including an undefined one already reported
                // above, throws here instead of adding an error.
                default:
                  throw new System.NotImplementedException("Mode type " + item.Mode + " not implemented");
              }
            }
          }
        }
      }

      return validationErrors;
    }
	}
}
