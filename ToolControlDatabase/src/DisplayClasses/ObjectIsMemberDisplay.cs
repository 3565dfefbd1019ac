using System.ComponentModel;
using System.Runtime.CompilerServices;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// A class to display an object that allows us to select membership, usually for group membership.
    /// </summary>
    public class ObjectIsMemberDisplay : HotLinkListProviderBase, INotifyPropertyChanged
    {
        private bool mIsMember;
        private readonly System.Action mChangedCallback;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The ID if the object</param>
        /// <param name="name">The name of the object</param>
        /// <param name="homeLocationId">The home location's ID of the object</param>
        /// <param name="isMember">Is this an active member of the group</param>
        /// <param name="isVisible">Is this visible in a display</param>
        /// <param name="isEditable">Is this editable in a display</param>
        /// <param name="type">The parent type (e.g. Operator)</param>
        /// <param name="onChangedCallback">The callback to mark that an item has changed</param>
        public ObjectIsMemberDisplay(int id, string name, int homeLocationId, bool isMember,
            bool isVisible, bool isEditable, HotLinkTargetTypes type, System.Action onChangedCallback) : base(type, id, name, homeLocationId)
        {
            // IsMember is set before the callback is stored, so the initial value never fires the
            // change callback. Swapping these lines would mark the item changed during
            // construction.
            IsMember = isMember;
            mChangedCallback = onChangedCallback;
            // A member is always visible, even when isVisible is false.
            IsVisible = isVisible || isMember;
            IsEditable = isEditable;
        }

        /// <summary>
        /// Is this an active member of the group
        /// </summary>
        public bool IsMember
        {
            get { return mIsMember; }
            set
            {
                // Setting the same value raises no event and no callback.
                if (mIsMember != value)
                {
                    mIsMember = value;
                    // Bindings are notified before the callback runs, so the callback sees them
                    // already updated.
                    OnPropertyChanged();
                    mChangedCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// Is this editable
        /// </summary>
        public bool IsEditable { get; private set; }
        /// <summary>
        /// Is this visible
        /// </summary>
        public bool IsVisible { get; private set; }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "IsMember" from its
        /// setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
