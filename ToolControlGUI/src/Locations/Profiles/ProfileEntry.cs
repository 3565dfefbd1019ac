using Common;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    /// <summary>
    /// The profile of one grid column and whether that column is being edited or marked for
    /// deletion.
    /// </summary>
    public class ProfileEntry : NotifyPropertyChangedBase
    {
        private bool mEditing;
        private bool mDeleting;

        public ProfileEntry(WcfProfile profile)
        {
            Id = profile.Id;
            DisplayName = profile.Name;
            Protected = profile.Protected;
        }

        public int Id { get; }

        public string DisplayName { get; }

        public bool Protected { get; }

        public bool Editing
        {
            get { return mEditing; }
            set
            {
                mEditing = value;
                OnPropertyChanged(nameof(Editing));
            }
        }

        public bool Deleting
        {
            get { return mDeleting; }
            set
            {
                mDeleting = value;
                OnPropertyChanged(nameof(Deleting));
            }
        }
    }
}
