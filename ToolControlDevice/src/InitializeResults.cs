/*
 * Carries the outcome of device startup to the mediator: whether a user may log in, a message to
 * show, the loaded device parameters and config, and the database connection string. LogInfo turns
 * these into multi-line log text.
 */
using System.Text;

using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
    public class InitializeResults
    {
        public bool UserCanLogIn = false;
        public string UserMessage = null; // this message should already be localized
        public WcfDeviceParameters Parameters;
        public System.Data.Common.DbConnectionStringBuilder DbConnectionString = null;
        public WcfConfig Config;

        /// <summary>
        /// The connection string is left out of the text. A missing Parameters or Config produces a
        /// fixed line instead of its own LogInfo, so the method never throws on either being null.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine($"{nameof(UserCanLogIn)} = {UserCanLogIn}; ");
            if (UserMessage != null)
            {
                result.AppendLine($"{nameof(UserMessage)} = {UserMessage}; ");
            }

            if (Parameters != null)
            {
                result.AppendLine(Parameters.LogInfo());
            }
            else
            {
                result.AppendLine("Parameters was null");
            }

            if (Config != null)
            {
                result.AppendLine(Config.LogInfo());
            }
            else
            {
                result.AppendLine("Config was null");
            }

            return result.ToString();
        }

    }
}
