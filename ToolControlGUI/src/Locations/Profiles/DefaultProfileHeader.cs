using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// A choice of a group header's profile box: a built-in profile whose permissions the group
    /// takes when chosen, or Custom (no profile), which leaves them as they are.
    /// </summary>
    public class DefaultProfileHeader
    {
        public DefaultProfileHeader(string displayName, int index, WcfProfile profile)
        {
            DisplayName = displayName;
            Index = index;
            Profile = profile;
        }

        public string DisplayName { get; }

        /// <summary>
        /// The place of the choice in the list of choices.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Null for Custom.
        /// </summary>
        public WcfProfile Profile { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
