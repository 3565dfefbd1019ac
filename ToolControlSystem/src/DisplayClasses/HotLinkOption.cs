using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses {

    public class HotLinkOption
    {
        public HotLinkMenuGroupTypes GroupMenuType { get; }
        public HotLinkObjectTypes ObjectType { get; }
        public int Id { get; }
        public int SubId { get; }
        /// <summary>
        /// The two home location ids are settable after construction, unlike the other members.
        /// </summary>
        public int HomeLocationId { get; set; }
        public int HomeLocationId2 { get; set; }

        /// <summary>
        /// SubId and HomeLocationId2 default to -1 when the option has no secondary id, and
        /// HomeLocationId to -1 when the object has none (employee, group, personal tool).
        /// </summary>
        public HotLinkOption(HotLinkMenuGroupTypes groupType, HotLinkObjectTypes objectType, int id, int homeLocationId = -1, int subId = -1, int homeLocationId2 = -1)
        {
            GroupMenuType = groupType;
            ObjectType = objectType;
            Id = id;
            HomeLocationId = homeLocationId;
            SubId = subId;
            HomeLocationId2 = homeLocationId2;
        }
    }
}
