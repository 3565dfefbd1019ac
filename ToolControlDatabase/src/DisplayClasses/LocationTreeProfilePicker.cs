/*
 * Represents one node of a location tree in which a profile can be picked for each location, and
 * pushes each choice down to every descendant as an inherited profile. Setting SelectedProfile
 * raises change notifications and runs the callback. It then walks the subtree through Traverse
 * and calls AncestorProfileChanged on each descendant. Children must be set on every node before a
 * selection changes, because the walk reads it without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using HotLinkObjectTypes = ToolControlSystem.Enums.HotLinkObjectTypes;
using HotLinkMenuGroupTypes = ToolControlSystem.Enums.HotLinkMenuGroupTypes;

namespace ToolControlDatabase.DisplayClasses
{
    public class LocationTreeProfilePicker : LocationTreeDisplay, IHotLinkListProvider, IProfilePicker
    {
        private Action mChangedCallback;
        private NameId mSelectedProfile;
        private List<NameId> mGrantableProfiles;

        public LocationTreeProfilePicker(int id, string name, ToolControlSystem.Enums.LocationTypes type, int parentId, NameId selectedProfile, Action onChangedCallback, string customerId = null)
            : base(id, name, parentId, type, customerId, false)
        {
            mSelectedProfile = selectedProfile;
            mChangedCallback = onChangedCallback;
        }

        /// <summary>
        /// A node opens when it has a real selection or any inherited profile. A null
        /// SelectedProfile makes the lifted comparison with -1 true, so such a node also opens.
        /// </summary>
        public override bool InitiallyExpanded()
        {
            if (SelectedProfile?.Id != -1 || (InheritedProfiles.Count > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each grantor, identified by location id plus the group flag, has at most one entry. Any
        /// old entry is removed first, and a new one is added only when it names a real profile, so
        /// an id of -1 clears that grantor's entry.
        /// </summary>
        public void AncestorProfileChanged(InheritedProfileDisplay newItem)
        {
            var template = InheritedProfiles.FirstOrDefault(ip => ip.Grantor.Id == newItem.Grantor.Id && ip.GrantorIsGroup == newItem.GrantorIsGroup);
            if (template != null)
            {
                InheritedProfiles.Remove(template);
            }

            if (newItem.Inherited.Id != -1)
            {
                InheritedProfiles.Add(newItem);
            }
            OnPropertyChanged("InheritedProfiles");
        }

        public NameId SelectedProfile
        {
            get
            {
                return mSelectedProfile;
            }
            set
            {
                if (mSelectedProfile != value)
                {
                    mSelectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                    mChangedCallback?.Invoke();

                    InheritedProfileDisplay inheritedItem = new InheritedProfileDisplay(mSelectedProfile?.Id ?? -1, mSelectedProfile?.DisplayName, Id, Name, false);

                    // Traverse yields this node first, so Skip(1) leaves only descendants. Every
                    // one of them, at any depth, gets the same item, whose grantor is this
                    // location.
                    foreach (LocationTreeProfilePicker p in Traverse().Skip(1))
                    {
                        p.AncestorProfileChanged(inheritedItem);
                    }
                }
            }
        }

        public bool IsEditable { get; private set; }

        public List<LocationTreeProfilePicker> Children { get; set; }

        /// <summary>
        /// Depth-first pre-order walk using an explicit stack instead of recursion. Children are
        /// pushed in list order, so siblings come out last first.
        /// </summary>
        public IEnumerable<LocationTreeProfilePicker> Traverse()
        {
            var stack = new Stack<LocationTreeProfilePicker>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;

                foreach (var child in current.Children)
                {
                    stack.Push(child);
                }
            }
        }


        public List<NameId> GrantableProfiles
        {
            get
            {
                return mGrantableProfiles;
            }
            set
            {
                mGrantableProfiles = value;
                OnPropertyChanged("GrantableProfiles");
                // With no selection, the picker is editable when any profile other than -1 can be
                // granted. Otherwise it is editable only when the list contains the current
                // selection by NameId equality. The assigned list must be non-null.
                if ((mSelectedProfile?.Id ?? -1) == -1)
                {
                    IsEditable = mGrantableProfiles.Any(p => p.Id != -1);
                }
                else
                {
                    IsEditable = mGrantableProfiles.Contains(SelectedProfile);
                }
            }
        }

        public List<InheritedProfileDisplay> InheritedProfiles { get; set; }

        public string InheritedProfilesDisplay
        {
            get
            {
                return string.Join(", " + Environment.NewLine, InheritedProfiles);
            }
        }

        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, Id, Id, -1, -1));
            }
            return options;
        }
    }
}
