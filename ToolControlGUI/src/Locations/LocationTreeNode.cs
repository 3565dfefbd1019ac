using System.Collections.Generic;
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// One location of a displayed location tree with the nodes below it. Whether it may be chosen
    /// is the Enabled flag of its location. As a screen object it stands for its location (the
    /// locations screen selects nodes).
    /// </summary>
    public class LocationTreeNode : NotifyPropertyChangedBase, IScreenObject
    {
        private bool mIsExpanded;
        private bool mIsSelected;

        public LocationTreeNode(LocationTreeDisplay location)
        {
            Location = location;
            mIsExpanded = location.InitiallyExpanded();
        }

        public LocationTreeDisplay Location { get; }

        public int Id => Location.Id;

        public string DisplayName => Location.DisplayName;

        public List<LocationTreeNode> Children { get; } = new List<LocationTreeNode>();

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                mIsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The node itself first, then every node below it, depth first.
        /// </summary>
        public IEnumerable<LocationTreeNode> Traverse()
        {
            yield return this;
            foreach (var child in Children)
            {
                foreach (var node in child.Traverse())
                {
                    yield return node;
                }
            }
        }

        public override string ToString()
        {
            return Location.DisplayName;
        }
    }
}
