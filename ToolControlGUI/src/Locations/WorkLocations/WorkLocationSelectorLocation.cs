/*
 * Wraps a location-tree node as a selector button whose label and highlight depend on whether the
 * node is a work location and whether it is a favorite.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationSelectorLocation : IScreenObject, I_IdObject
    {
        private readonly int mWorkLocationDescendantCount;
        public string DisplayName
        {
            get
            {
                // A work location shows its name, a line break, then ✓ or X for Enabled. Any other
                // type shows the descendant count instead, so a node named Plant with 3 reads
                // Plant, a line break, then (3). Favorites get a ★ prefix.
                var text = (LocationTD.LocationType == LocationTypes.WorkLocation) ?
                    (LocationTD.DisplayName + Environment.NewLine + (LocationTD.Enabled ? "✓" : "X")) : $"{LocationTD.DisplayName}{Environment.NewLine}({mWorkLocationDescendantCount})";
                return IsFavorite ? $"★ {text}" : text;
            }
        }
        /// <summary>
        /// Only enabled work locations are highlighted; org nodes never are.
        /// </summary>
        public bool HighlightMe => (LocationTD.LocationType == LocationTypes.WorkLocation) && LocationTD.Enabled;
        public int Id => LocationTD.Id;
        public LocationTreeDisplay LocationTD { get; }
        public bool IsFavorite { get; }
        /// <summary>
        /// wlCount defaults to 0 and is shown only on non-work-location labels.
        /// </summary>
        public WorkLocationSelectorLocation(LocationTreeDisplay locTree, bool isFavorite, int wlCount = 0)
        {
            LocationTD = locTree;
            IsFavorite = isFavorite;
            mWorkLocationDescendantCount = wlCount;
        }
    }
}
