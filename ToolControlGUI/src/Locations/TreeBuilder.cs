using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Builds the displayed location trees from the flat lists the database gives, where each
    /// location knows the id of its parent.
    /// </summary>
    public static class TreeBuilder
    {
        /// <summary>
        /// Links every location under its parent; a location whose parent is not in the list is a
        /// root. Children keep the order of the list. A node stays enabled only while its location
        /// is enabled and isNodeValid (when given) accepts it, and a node is opened when its location
        /// asks so or a node below it is opened.
        /// </summary>
        public static ObservableCollectionRange<LocationTreeNode> BuildEnabledNodeTree<T>(List<T> locations, Func<LocationTreeNode, bool> isNodeValid = null)
            where T : LocationTreeDisplay
        {
            var nodes = locations.Select(l => new LocationTreeNode(l)).ToList();
            var nodesById = new Dictionary<int, LocationTreeNode>();
            foreach (var node in nodes)
            {
                nodesById[node.Location.Id] = node;
            }
            var roots = new List<LocationTreeNode>();
            foreach (var node in nodes)
            {
                if (node.Location.ParentId != node.Location.Id && nodesById.TryGetValue(node.Location.ParentId, out LocationTreeNode parent))
                {
                    parent.Children.Add(node);
                }
                else
                {
                    roots.Add(node);
                }
            }
            foreach (var node in nodes)
            {
                node.Location.Enabled = node.Location.Enabled && (isNodeValid?.Invoke(node) ?? true);
            }
            foreach (var root in roots)
            {
                ExpandToOpenedNodes(root);
            }
            return new ObservableCollectionRange<LocationTreeNode>(roots);
        }

        /// <summary>
        /// The work-location roots as one flat level: each location once, in name order.
        /// </summary>
        public static List<LocationTreeDisplay> BuildWorkLocationAltRootFlatView(List<LocationTreeDisplay> roots)
        {
            return roots.GroupBy(r => r.Id).Select(g => g.First()).OrderBy(r => r.Name).ToList();
        }

        private static bool ExpandToOpenedNodes(LocationTreeNode node)
        {
            bool childOpened = false;
            foreach (var child in node.Children)
            {
                childOpened |= ExpandToOpenedNodes(child);
            }
            if (childOpened)
            {
                node.IsExpanded = true;
            }
            return node.IsExpanded;
        }
    }
}
