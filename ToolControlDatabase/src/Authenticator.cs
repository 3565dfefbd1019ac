using System;
using System.Linq;
using ToolControlDatabase.Update;
using System.Data.Common;
using ToolControlOperations;
using System.Text.RegularExpressions;

namespace ToolControlDatabase
{
    public class Authenticator
    {
        /// <summary>
        /// Both constructors start this in SelfContained mode; UserDomains feeds the domain-based
        /// and current-Windows-user checks.
        /// </summary>
        public ToolControlSystem.Wcf.AuthenticationParameters AuthenticationParametersCurrent { get; set; }

        private IDomainAuthenticator mDomainAuthenticator;

        public Authenticator()
        {
            this.AuthenticationParametersCurrent = new ToolControlSystem.Wcf.AuthenticationParameters { Mode = ToolControlSystem.Enums.AuthenticationMode.SelfContained };

            this.mDomainAuthenticator = new DomainAuthenticator();
        }

        /// <summary>
        /// Lets the domain check be supplied from outside instead of the default
        /// DomainAuthenticator.
        /// </summary>
        public Authenticator(IDomainAuthenticator domainAuthenticator)
        {
            this.AuthenticationParametersCurrent = new ToolControlSystem.Wcf.AuthenticationParameters { Mode = ToolControlSystem.Enums.AuthenticationMode.SelfContained };

            this.mDomainAuthenticator = domainAuthenticator;
        }

        /// <summary>
        /// employeeId starts at -1 and is overwritten by whichever lookup runs. An empty or null
        /// userName is rejected before the mode is consulted.
        /// </summary>
        public ToolControlSystem.Enums.AuthenticationResult AuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            employeeId = -1;

            if (string.IsNullOrEmpty(userName))
            {
                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            switch (this.AuthenticationParametersCurrent.Mode)
            {
                case ToolControlSystem.Enums.AuthenticationMode.SelfContained:
                    return StandardAuthenticateUser(userName, password, dbConnection, out employeeId);
                // In this mode a supplied password is sent to the domain check, and only an empty
                // password lets the identity string alone decide.
                case ToolControlSystem.Enums.AuthenticationMode.CurrentWindowsUser:
                    if (string.IsNullOrEmpty(password))
                    {
                        return CurrentWindowsUserAuthenticateUser(userName, dbConnection, out employeeId);
                    }

                    return DomainAuthenticateUser(userName, password, dbConnection, out employeeId);
                case ToolControlSystem.Enums.AuthenticationMode.DomainBased:
                    return DomainAuthenticateUser(userName, password, dbConnection, out employeeId);
                // Any mode value not handled above throws.
                default:
                    throw new NotImplementedException(string.Format("Authentication mode {0} not implemented", this.AuthenticationParametersCurrent.Mode));
            }
        }

        private ToolControlSystem.Enums.AuthenticationResult StandardAuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            employeeId = -1;

            // An empty password is rejected before any database access.
            if (string.IsNullOrEmpty(password))
            {
                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            var employeeDb = new EmployeeDb(dbConnection, true);

            employeeId = employeeDb.GetIdForUserName(userName);

            if (employeeId == -1)
            {
                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            var employeeAccessDb = new EmployeeAccessDb(dbConnection);

            var employeeAccess = employeeAccessDb.GetById(employeeId);

            if (employeeAccess == null)
            {
                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            // The salt comes from the user's access row, and the second query then needs both the
            // name and the resulting hash to match.
            string hashedPassword = SaltedHasher.GetHash(password, employeeAccess.PwSalt);

            var authenticatedEmployeeAccess = employeeAccessDb.GetForAuthenticatedUser(userName, hashedPassword);

            if (authenticatedEmployeeAccess == null)
            {
                // A failed login is recorded only on a hash mismatch, not when the user or access
                // row is missing.
                employeeAccessDb.UpdateForFailedLogin(employeeId);

                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            employeeId = authenticatedEmployeeAccess.EmployeeId;

            // A forced password change returns before success is recorded, with employeeId already
            // set.
            if (authenticatedEmployeeAccess.ForcePwChange)
            {
                return ToolControlSystem.Enums.AuthenticationResult.PasswordChangeRequired;
            }

            employeeAccessDb.UpdateForSuccessfulLogin(employeeId);

            return ToolControlSystem.Enums.AuthenticationResult.Authenticated;
        }

        private ToolControlSystem.Enums.AuthenticationResult DomainAuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            if (!this.mDomainAuthenticator.Authenticate(this.AuthenticationParametersCurrent.UserDomains, userName, password))
            {
                employeeId = -1;

                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            // Domain acceptance does not need an employee row, so this separate result lets
            // callers tell a valid account with no record apart from a rejection.
            employeeId = new EmployeeDb(dbConnection, true).GetIdForUserName(userName);

            if (employeeId == -1)
            {
                return ToolControlSystem.Enums.AuthenticationResult.AuthenticatedButNotInSystem;
            }

            return ToolControlSystem.Enums.AuthenticationResult.Authenticated;
        }

        /// <summary>
        /// The regex pattern matches a single backslash, so "CORP\jdoe" gives domain "CORP" and
        /// user "jdoe", and "A\b\c" keeps only "A" and "b". Input with no backslash returns false
        /// with both outputs null.
        /// </summary>
        public static bool GetCurrentWindowsUserNameAndDomain(string windowsIdentity, out string userName, out string domainName)
        {
            var userNameSplit = Regex.Split(windowsIdentity, "\\\\");

            if (userNameSplit.Count() < 2)
            {
                userName = null;
                domainName = null;
                return false;
            }

            domainName = userNameSplit[0];
            userName = userNameSplit[1];

            return true;
        }

        private ToolControlSystem.Enums.AuthenticationResult CurrentWindowsUserAuthenticateUser(string userNamePlusDomain, DbConnection dbConnection, out int employeeId)
        {
            string userName;
            string domainName;

            if (GetCurrentWindowsUserNameAndDomain(userNamePlusDomain, out userName, out domainName))
            {
                employeeId = CurrentWindowsUserAuthenticateUser(userName, domainName, dbConnection);
            }
            else
            {
                employeeId = -1;
            }

            if (employeeId == -1)
            {
                return ToolControlSystem.Enums.AuthenticationResult.NotAuthenticated;
            }

            return ToolControlSystem.Enums.AuthenticationResult.Authenticated;
        }

        private int CurrentWindowsUserAuthenticateUser(string userName, string domainName, DbConnection dbConnection)
        {
            // The domain is compared against the allowed list ignoring case, so "corp" matches
            // "CORP". A domain outside the list returns -1 without touching the database.
            if (!this.AuthenticationParametersCurrent.UserDomains.Any(ud => string.Equals(ud, domainName, StringComparison.OrdinalIgnoreCase)))
            {
                return -1;
            }

            return new EmployeeDb(dbConnection, true).GetIdForUserName(userName);
        }

    }
}
