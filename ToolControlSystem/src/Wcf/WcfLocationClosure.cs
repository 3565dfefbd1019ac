/*
 * Represents the location hierarchy as closure rows, each linking an ancestor to a descendant at a
 * depth, with list extensions that answer ancestry questions by scanning those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfLocationClosure : ILoggable
    {
        [DataMember]
        public int Ancestor { get; set; }

        [DataMember]
        public int Descendant { get; set; }

        [DataMember]
        public int Depth { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Ancestor)}: {Ancestor} {nameof(Descendant)}: {Descendant} {nameof(Depth)}: {Depth}; ";
        }
    }

    public static class WcfLocationClosureExtensions
    {
        /// <summary>
        /// True only when a row for that exact pair exists; the depth is not checked.
        /// </summary>
        public static bool IsDescendant(this List<WcfLocationClosure> tree, int ancestor, int descendant)
        {
            return tree.Any(x => x.Ancestor == ancestor && x.Descendant == descendant);
        }

        /// <summary>
        /// Takes the rows for the location from nearest to farthest by depth and returns the first
        /// ancestor whose location type is listed, or null if none is. With rows (5,9,1) and
        /// (1,9,2), and only location 1's type listed, location 9 yields 1.
        /// </summary>
        public static int? GetAncestorForType(this List<WcfLocationClosure> tree, int locationId, List<LocationTypes> locationTypes, List<WcfLocation> locations)
        {
            return tree.Where(locC => locC.Descendant == locationId)
                .OrderBy(locC => locC.Depth)
                .FirstOrDefault(locC => locationTypes.Contains(locations.First(loc => loc.Id == locC.Ancestor).LocationType))?.Ancestor;
        }
    }
}
