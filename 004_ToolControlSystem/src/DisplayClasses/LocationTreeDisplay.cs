using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// A location as a node of the location tree: the location and the id of its parent, -1 when
    /// the parent is not known.
    /// </summary>
    public class LocationTreeDisplay : IScreenObject, I_IdObject
    {
        public LocationTreeDisplay(WcfLocation location, int parentId = -1)
        {
            Location = location;
            ParentId = parentId;
        }

        public WcfLocation Location { get; }

        public int ParentId { get; }

        public int Id => Location.Id;

        public string Name => Location.Name;

        public string DisplayName => Location.DisplayName;

        public LocationTypes LocationType => Location.LocationType;

        /// <summary>
        /// A deactivated location is shown but cannot be chosen.
        /// </summary>
        public bool Enabled => !Location.Deactivated;

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
