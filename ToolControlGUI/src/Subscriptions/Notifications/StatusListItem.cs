/*
 * Bindable checkbox row for one status. Every setter raises a change notification, even when the
 * assigned value equals the current one.
 */
using Common;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class StatusListItem : NotifyPropertyChangedBase
    {
        private bool mIsChecked;
        public bool IsChecked
        {
            get { return mIsChecked; }
            set { mIsChecked = value; OnPropertyChanged(); }
        }
        private int mId;
        public int Id
        {
            get { return mId; }
            set { mId = value; OnPropertyChanged(); }
        }
        private string mDisplayName;
        public string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; OnPropertyChanged(); }
        }
    }
}
