using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    ///     Specifies the authentication mode.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum AuthenticationMode
    {
        /// <summary>
        ///     Indicates a self-contained, non-domain, database authentication scheme.
        /// </summary>
        SelfContained,

        /// <summary>
        ///     Indicates a domain-based authentication scheme.
        /// </summary>
        DomainBased,

        /// <summary>
        ///     Indicates currently logged-on Windows user (e.g. a single-user environment).
        /// </summary>
        CurrentWindowsUser
    }
}
