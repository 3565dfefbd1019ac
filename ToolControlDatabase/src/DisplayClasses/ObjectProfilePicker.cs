/*
 * Lets a profile be picked for a single object identified by target type, id, name and home id,
 * and raises change notifications for binding. Unlike the location tree picker, it has no children
 * and receives its inherited profiles as finished text through SetInheritedProfiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using HotLinkObjectTypes = ToolControlSystem.Enums.HotLinkObjectTypes;
using HotLinkMenuGroupTypes = ToolControlSystem.Enums.HotLinkMenuGroupTypes;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.DisplayClasses
{
    public class ObjectProfilePicker : HotLinkListProviderBase, INotifyPropertyChanged, IProfilePicker
    {
        private readonly Action mChangedCallback;
        private NameId mSelectedProfile;
        private List<NameId> mGrantableProfiles;

        public ObjectProfilePicker(int objectId, string objectName, int objectHomeId, NameId selectedProfile, Action onChangedCallback, HotLinkTargetTypes targetType)
            : base(targetType, objectId, objectName, objectHomeId)
        {
            mSelectedProfile = selectedProfile;
            mChangedCallback = onChangedCallback;
        }

        public NameId SelectedProfile
        {
            get
            {
                return mSelectedProfile;
            }
            set
            {
                // Only a different value, as judged by NameId's != operator, raises the
                // notification and runs the callback, so reassigning the same selection does
                // nothing.
                if (mSelectedProfile != value)
                {
                    mSelectedProfile = value;
                    OnPropertyChanged("SelectedProfile");
                    mChangedCallback?.Invoke();
                }
            }
        }

        public bool IsEditable { get; private set; }
        public bool IsVisible { get; set; }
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
                // Same editability rule as the tree picker. No selection means editable if any
                // profile other than -1 is grantable; otherwise editable only if the selection is
                // in the list.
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


        /// <summary>
        /// Turns the list into one string, with each entry written through its ToString and joined
        /// by a comma and a new line. Null gives an empty string.
        /// </summary>
        public void SetInheritedProfiles(List<InheritedProfileDisplay> profiles)
        {
            if (profiles == null)
            {
                InheritedProfilesDisplay = string.Empty;
                return;
            }
            InheritedProfilesDisplay = string.Join(", " + Environment.NewLine, profiles);
        }
        /// <summary>
        /// Plain auto-property that raises no PropertyChanged, so bindings see a new value only
        /// when they read it again.
        /// </summary>
        public string InheritedProfilesDisplay
        {
            get;
            set;
        }

        public string DisplayName
        {
            get { return ObjectName; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed; the setters
        /// here pass their names explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
