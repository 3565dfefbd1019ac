using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// A location as a node of the location tree, knowing the id of its parent (-1 when the parent
    /// is not known). Nodes that pick something per location derive from it.
    /// </summary>
    public class LocationTreeDisplay : NotifyPropertyChangedBase, IScreenObject, I_IdObject
    {
        public LocationTreeDisplay(WcfLocation location, int parentId = -1)
            : this(location.Id, location.Name, parentId, location.LocationType, location.CustomerId, location.Deactivated)
        {
        }

        public LocationTreeDisplay(int id, string name, int parentId, LocationTypes locationType, string customerId, bool deactivated)
        {
            Id = id;
            Name = name;
            ParentId = parentId;
            LocationType = locationType;
            CustomerId = customerId;
            Deactivated = deactivated;
            Enabled = !deactivated;
        }

        public int Id { get; }

        public string Name { get; }

        public string DisplayName => Name;

        public int ParentId { get; }

        public LocationTypes LocationType { get; }

        public string CustomerId { get; }

        public bool Deactivated { get; }

        /// <summary>
        /// Whether the node can be chosen; a deactivated location starts disabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Whether the tree shows this node opened at first; a plain location starts closed.
        /// </summary>
        public virtual bool InitiallyExpanded()
        {
            return false;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
