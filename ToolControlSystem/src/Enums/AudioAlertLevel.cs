using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    ///     Values to be used with the the ability to disable audioble alerts.
    /// </summary>
    [TypeConverter(typeof(AudioAlertLocalizedEnumConverter))]
    public enum AudioAlertLevel
    {
        /// <summary>
        ///     Inidcates the alerts will just play once for a given condition
        /// </summary>
        SinglePlay,

        /// <summary>
        ///     Disables the alert only when a user is logged in
        /// </summary>
        LoggedIn,

        /// <summary>
        /// Continuous is the third alert level and has no description of its own. Inserting a
        /// member before it would change the stored value.
        /// </summary>
        Continuous
    }
}
