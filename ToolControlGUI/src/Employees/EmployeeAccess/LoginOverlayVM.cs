/*
 * Drives an administrator login. It resolves the authentication mode, reading it from the database
 * when none is passed, and then either logs in the current Windows user directly or opens a
 * credential getter sized for the display. Each set of credentials goes through Authenticate,
 * which hashes passwords in self-contained mode and calls the admin service. On failure the getter
 * is relaunched with feedback text, and in change mode when the service requires a new password,
 * looping until success or cancel. Finish then reports the authenticated user name, or null on
 * cancel, to the callback from a background task.
 */
using System;
using System.Data.Common;
using System.Security.Principal;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    public class LoginOverlayVM : AbstractOverlayVM
    {
        public string WaitMessage => GUIStrings.PleaseWait;

        private readonly string mInitialUserName;
        private readonly bool mUserNameIsLocked;
        private readonly IAdminClientService mServiceInterface;
        private readonly AuthenticationMode mAuthenticationMode;
        private readonly Action<string> mCallback;

        public LoginOverlayVM(IDisplayManagerInfo info,
            Action<string> callback,
            string initialUserName = null,
            bool userNameIsLocked = false,
            AuthenticationMode? mode = null)
            : base(info)
        {
            // Without an explicit mode the constructor opens a database connection to read the
            // authentication parameters, so database exceptions propagate out of construction.
            if (mode == null)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    mode = new ServiceParametersDb(conn).GetAuthenticationParams().Mode;
                }
            }

            mServiceInterface = info.ServiceInterface;
            mCallback = callback;
            mAuthenticationMode = mode.Value;
            mInitialUserName = initialUserName;
            mUserNameIsLocked = userNameIsLocked;
        }

        public override void Activate()
        {
            // base.Activate runs only when a prompt is shown; the automatic Windows login path
            // skips it.
            void ShowCredentialPrompt()
            {
                base.Activate();
                LaunchCredentialInputGetter(mInitialUserName);
            }

            if (mAuthenticationMode == AuthenticationMode.CurrentWindowsUser)
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                // NOTE - Security officer recommends against checking for impersonation status.  Just do the user authentication.

                if (!identity.IsAuthenticated || identity.IsAnonymous)
                {
                    Log.Write($"Windows identity {identity} is not authenticated or is anonymous.  Forcing login credential entry");
                    ShowCredentialPrompt();
                    return;
                }

                string fullyQualifiedUserName = identity.Name;
                // The Windows name is checked against a supplied user name only when one was given
                // and the name can be split; if splitting fails, the check is skipped and login
                // proceeds.
                if (mInitialUserName != null)
                {
                    if (Authenticator.GetCurrentWindowsUserNameAndDomain(fullyQualifiedUserName, out string id, out _))
                    {
                        if (!string.Equals(id, mInitialUserName, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Write($"Windows identity user name {id} does not match provided username {mInitialUserName}.  Forcing login credential entry");
                            ShowCredentialPrompt();
                            return;
                        }
                    }
                }

                // Passes the full Windows name with no passwords; on success Authenticate trims it
                // to the bare user id.
                OnCredentialsProvided((fullyQualifiedUserName, null, null));
            }
            else
            {
                ShowCredentialPrompt();
            }
        }

        private void LaunchCredentialInputGetter(string initialUserName = null, string feedbackText = null, bool isChangePasswordMode = false)
        {
            // Large displays get the HiRes getter and others the LoRes one, with the same
            // arguments. User name editing is off when the name is locked or a password change is
            // required.
            if (Info.GuiType.DisplayIsLarge())
            {
                new LoginInfoGetterHiResVM(Info,
                                           OnCredentialsProvided,
                                           initialUserName,
                                           userNameCanEdit: !(mUserNameIsLocked || isChangePasswordMode),
                                           feedbackText: feedbackText,
                                           isChangePasswordMode: isChangePasswordMode)
                .Launch();
            }
            else
            {
                new LoginInfoGetterLoResVM(Info,
                                           OnCredentialsProvided,
                                           initialUserName,
                                           userNameCanEdit: !(mUserNameIsLocked || isChangePasswordMode),
                                           feedbackText: feedbackText,
                                           isChangePasswordMode: isChangePasswordMode)    
                .Launch();
            }
        }

        private void OnCredentialsProvided((string username, string password, string newpassword) credentials)
        {
            // A null user name from the getter means the user cancelled, so the login ends with a
            // null result.
            if (credentials.username == null)
            {
                Finish(null);
                return;
            }

            AuthenticationResult authenticationResult = Authenticate(credentials.username, credentials.password, credentials.newpassword, out string authenticatedUserName);
            if (authenticationResult == AuthenticationResult.Authenticated)
            {
                Finish(authenticatedUserName);
                return;
            }

            // Any other result reopens the getter with the same user name and a message for the
            // result. PasswordChangeRequired switches the getter into change mode, so the next
            // tuple carries a new password.
            LaunchCredentialInputGetter(credentials.username, ConvertResultToFeedbackText(authenticationResult), authenticationResult == AuthenticationResult.PasswordChangeRequired);
        }

        internal static string ConvertResultToFeedbackText(AuthenticationResult authenticationResult)
        {
            // Every result the service can return needs a case here; an unlisted value throws.
            switch (authenticationResult)
            {
                case AuthenticationResult.Authenticated:
                    return GUIStrings.Success;

                case AuthenticationResult.PasswordChangeRequired:
                    return GUIStrings.PasswordChangeRequired;

                case AuthenticationResult.NotAuthenticated:
                    return GUIStrings.LoginFailed;

                case AuthenticationResult.AuthenticatedButNotInSystem:
                    return GUIStrings.NotSystemUser;

                case AuthenticationResult.NewPasswordCannotBeBlank:
                    return GUIStrings.PasswordBlank;

                case AuthenticationResult.NewPasswordCannotMatchOldPassword:
                    return GUIStrings.PasswordCantMatchOld;

                case AuthenticationResult.NewPasswordTooShort:
                    return GUIStrings.PasswordTooShort;

                case AuthenticationResult.Error:
                    return GUIStrings.ErrorAtService;

                default:
                    throw new NotImplementedException();
            }
        }

        private AuthenticationResult Authenticate(string logInUserName, string password, string newPassword, out string authenticatedUserName)
        {
            authenticatedUserName = null;
            Log.Write("Authenticating user login");

            // In self-contained mode the service receives salted hashes instead of the passwords
            // as typed.
            if (mAuthenticationMode == AuthenticationMode.SelfContained)
            {
                string salt = "PASSWORD_SALT_PLACEHOLDER";

                string hashedPassword = SaltedHasher.GetHash(password, salt);
                string hashedNewPassword = null;
                // A blank new password is sent as null. A non-blank one shorter than 6 characters,
                // e.g. "abc12" (5), returns NewPasswordTooShort without calling the service.
                if (!string.IsNullOrWhiteSpace(newPassword))
                {
                    if(newPassword.Length < 6)
                    {
                        return AuthenticationResult.NewPasswordTooShort;
                    }
                    hashedNewPassword = SaltedHasher.GetHash(newPassword, salt);
                }

                password = hashedPassword;
                newPassword = hashedNewPassword;
            }

            AuthenticationResult serviceResult;
            try
            {
                serviceResult = mServiceInterface.AdminLogIn(logInUserName, password, newPassword);
                Log.Write($"Result {serviceResult}");
            }
            catch (Exception ex)
            {
                // Service exceptions are logged and reported as Error, so the user gets the retry
                // prompt instead of an unhandled exception.
                Log.Write(ex);
                serviceResult = AuthenticationResult.Error;
            }

            if (serviceResult == AuthenticationResult.Authenticated)
            {
                // Only the password-less Windows path reduces the name to its user id part; every
                // other path returns the name as entered.
                if (mAuthenticationMode == AuthenticationMode.CurrentWindowsUser && string.IsNullOrEmpty(password))
                {
                    Authenticator.GetCurrentWindowsUserNameAndDomain(logInUserName, out string id, out _);
                    authenticatedUserName = id;
                }
                else
                {
                    authenticatedUserName = logInUserName;
                }
            }

            return serviceResult;
        }

        private void Finish(string userNameResult)
        {
            // OnFinished and the callback run through the background task helper, so the callback
            // should not assume it runs on the calling thread.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                OnFinished();
                mCallback?.Invoke(userNameResult);
            });
        }
    }
}
