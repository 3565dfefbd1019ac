using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One kit link from a parent tool to a child. ChildId is null before the child exists, and
    /// NewChildTool or ChildMasterId then describes it.
    /// </summary>
    [System.Serializable, DataContract]
    public class WcfToolsParentChild: I_IdObject, ILoggable
    {
        private WcfToolsParentChild() { }

        public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, WcfToolChangeUpdate newChildTool, int? topParentId = null) : this(parentId, childId, locationGenericsId, topParentId)
        {
            // The chained constructor has already set LocationGenericsId, so this repeats it with
            // the same value.
            LocationGenericsId = locationGenericsId;
            NewChildTool = newChildTool;
        }

        public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, int? childMasterId, int? topParentId = null) : this(parentId, childId, locationGenericsId, topParentId)
        {
            ChildMasterId = childMasterId;
        }

        /// <summary>
        /// Names only the child and its parent; the tool updaters pass a parent of -1 to have the
        /// child's kit link dropped.
        /// </summary>
        public WcfToolsParentChild(int childId, int parentId) : this(parentId, childId, null)
        {
        }

        public WcfToolsParentChild(int parentId, int? childId, int? locationGenericsId, int? topParentId = null)
        {
            ParentId = parentId;
            ChildId = childId;
            LocationGenericsId = locationGenericsId;
            TopParentId = topParentId;
        }

        /// <summary>
        /// renaming Child Id to Id, so that I_Id_Object can be used in collections
        /// </summary>
        /// <remarks>
        /// this ensures that -1 is returned for the pre-insert case (when ChildId is null),
        /// thus preventing an exception, since I_IdObject's Id property must be non-nullable
        /// </remarks>
        public int Id => ChildId ?? -1;

        [DataMember]
        public int ParentId { get; set; }

        [DataMember]
        public int? LocationGenericsId { get; set; }

        [DataMember]
        public int? ChildId { get; set; }

        [DataMember]
        public int? TopParentId { get; set; }

        /// <summary>
        /// Not to exceed two tiers of kits
        /// </summary>
        [DataMember]
        public int? ChildMasterId { get; set; }

        [DataMember]
        public WcfToolChangeUpdate NewChildTool { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(ParentId)} = {ParentId}; ");
            sb.Append($"{nameof(LocationGenericsId)} = {LocationGenericsId}; ");
            sb.Append($"{nameof(ChildId)} = {ChildId}; ");
            // A null TopParentId is written as "unknown" rather than left blank.
            sb.Append($"{nameof(TopParentId)} = {TopParentId?.ToString() ?? "unknown"}; ");
            sb.Append($"{nameof(ChildMasterId)} = {ChildMasterId}; ");

            if (NewChildTool != null)
                sb.Append($"NewChildTool = {NewChildTool.LogInfo()}; ");

            return sb.ToString();
        }

        /// <summary>
        /// Two links match on parent, child and location generics. A null location generics id
        /// counts as -1, so null equals -1, and TopParentId, ChildMasterId and NewChildTool are
        /// ignored. Throws if other is null.
        /// </summary>
        public bool IsMatch(WcfToolsParentChild other)
        {
            return ParentId == other.ParentId
                && ChildId == other.ChildId
                && (LocationGenericsId ?? -1) == (other.LocationGenericsId ?? -1);
        }
    }

    /// <summary>
    /// Tree walks over a flat list of links. A cycle in the links makes the recursion never end.
    /// </summary>
    public static class WcfToolsParentChildHelpers
    {
        /// <summary>
        /// Gets ancestors and descendants of given tool
        /// </summary>
        public static List<WcfToolsParentChild> GetFamily(this List<WcfToolsParentChild> parentChilds, int toolId)
        {
            // Ancestors come first from the top parent down, then the descendants. The link naming
            // toolId as child is in the ancestors part.
            return parentChilds.GetAncestors(toolId).Concat(parentChilds.GetDescendants(toolId)).ToList();
        }

        /// <summary>
        /// Ancestors are based on ToolId matches, returns the top parent first
        /// </summary>
        public static List<WcfToolsParentChild> GetAncestors(this List<WcfToolsParentChild> parentChilds, int toolId)
        {
            // Climbs through GetParent, and each level adds its link after the higher ones. For
            // links 1→2 and 2→3, asking for 3 gives [1→2, 2→3].
            List<WcfToolsParentChild> GetAncestorsRecursive(int toolIdRecursive)
            {
                WcfToolsParentChild parent = parentChilds.GetParent(toolIdRecursive);

                if (parent == null)
                    return new List<WcfToolsParentChild>();

                List<WcfToolsParentChild> ancestors = GetAncestorsRecursive(parent.ParentId);
                ancestors.Add(parent);

                return ancestors;
            }

            return GetAncestorsRecursive(toolId);
        }

        public static WcfToolsParentChild GetParent(this List<WcfToolsParentChild> parentChilds, int toolId)
        {
            // Takes the first link whose child is toolId. Any further links naming that child are
            // ignored.
            return parentChilds.FirstOrDefault(tpc => tpc.ChildId == toolId);
        }

        /// <summary>
        /// Gets all descendants of given tool, each set of direct children before their own descendants
        /// </summary>
        public static List<WcfToolsParentChild> GetDescendants(this List<WcfToolsParentChild> parentChilds, int toolId)
        {
            // For links 1→2, 1→3 and 2→4, asking for 1 gives [1→2, 1→3, 2→4]. A link with a null
            // ChildId is returned but not searched further.
            List<WcfToolsParentChild> GetDescendantsRecursive(int toolIdRecursive)
            {
                List<WcfToolsParentChild> children = parentChilds.GetChildren(toolIdRecursive);
                return children.Concat(children.Where(tpc => tpc.ChildId.HasValue).SelectMany(tpc => GetDescendantsRecursive(tpc.ChildId.Value))).ToList();
            }

            return GetDescendantsRecursive(toolId);
        }

        public static List<WcfToolsParentChild> GetChildren(this List<WcfToolsParentChild> parentChilds, int toolId)
        {
            return parentChilds.Where(tpc => tpc.ParentId == toolId).ToList();
        }
    }
}
