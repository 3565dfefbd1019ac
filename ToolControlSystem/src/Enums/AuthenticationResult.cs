namespace ToolControlSystem.Enums
{
    /// <summary>
    ///     This needs to stay consistent with the Enterprise.dll version of this class
    /// </summary>
    public enum AuthenticationResult
    {
        /// <summary>
        ///     Indicates that the credentials could not be authenticated.
        /// </summary>
        NotAuthenticated,

        /// <summary>
        ///     Indicates that the credentials identify the user as an authenticated ToolCrib-only user.
        /// </summary>
        Authenticated,

        /// <summary>
        ///     Indicates that the credentials identify the user as an authenticated server user
        ///     but not in this facility/workstation.
        /// </summary>
        AuthenticatedButNotInSystem,

        /// <summary>
        ///     Can throw this in API to get the app to try again, but only shows
        ///     info style message that the password cannot be the same as the current password.
        /// </summary>
        NewPasswordCannotMatchOldPassword,

        /// <summary>
        ///     Can throw this in API to get the app to try again, but only shows
        ///     info style message that the password cannot be empty.
        /// </summary>
        NewPasswordCannotBeBlank,

        /// <summary>
        ///     Can throw this in API to get the app to try again, but only shows
        ///     info style message that the password needs to be longer.
        /// </summary>
        NewPasswordTooShort,

        /// <summary>
        ///     Indicates that the user account's password is expired and must be changed.
        /// </summary>
        PasswordChangeRequired,

        /// <summary>
        ///     Indicates that an error occurred while attempting authentication.
        /// </summary>
        Error
    }
}
