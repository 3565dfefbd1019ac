namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Represents the kinds of credentials a user can authenticate with.
    /// </summary>
    public enum AuthenticationCredentialTypes
    {
        /// <summary>
        /// An employee or contractor ID.
        /// </summary>
        Badge,
        /// <summary>
        /// A windows username and password combo.
        /// </summary>
        UsernamePassword,
    }
}
