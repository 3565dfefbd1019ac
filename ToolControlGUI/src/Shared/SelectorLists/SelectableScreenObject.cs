using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// A screen object in a selection list, with whether it is selected. Id and DisplayName are the
    /// wrapped object's.
    /// </summary>
    public class SelectableScreenObject : NotifyPropertyChangedBase, IScreenObject
    {
        private bool mIsSelected;

        public SelectableScreenObject(IScreenObject screenObject, bool isSelected = false)
        {
            WrappedScreenObject = screenObject;
            mIsSelected = isSelected;
        }

        /// <summary>
        /// A plain choice with no object behind it.
        /// </summary>
        public SelectableScreenObject(int id, string displayName)
            : this(new NameId(id, displayName))
        {
        }

        public IScreenObject WrappedScreenObject { get; }

        public int Id => WrappedScreenObject.Id;

        public string DisplayName => WrappedScreenObject.DisplayName;

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
