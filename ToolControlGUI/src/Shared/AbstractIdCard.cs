using System;
using System.Windows.Media;
using Common;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Base of the ID cards: a header showing one record's name, a second line, an extra line of
    /// information and its picture. The derived card loads the record (ChangeSelection, CreateNew)
    /// and names its text and pictures; the pictures are fetched again on Refresh.
    /// </summary>
    public abstract class AbstractIdCard : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        protected readonly IDisplayManagerInfo mInfo;
        private string mAdditionalInfo;
        private ImageSource mImage;
        private ImageSource mMiniImage;

        /// <summary>
        /// An ID card is only shown, so it raises neither event.
        /// </summary>
        public event Action Changed;
        public event Action ConflictingUpdate;

        protected AbstractIdCard(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public abstract string DisplayName { get; }

        public abstract string SubName { get; }

        public string AdditionalInfo
        {
            get => mAdditionalInfo;
            set
            {
                mAdditionalInfo = value;
                OnPropertyChanged();
            }
        }

        public ImageSource Image
        {
            get => mImage;
            private set
            {
                mImage = value;
                OnPropertyChanged();
            }
        }

        public ImageSource MiniImage
        {
            get => mMiniImage;
            private set
            {
                mMiniImage = value;
                OnPropertyChanged();
            }
        }

        protected abstract ImageSource GetImage();

        protected abstract ImageSource GetMiniImage();

        /// <summary>
        /// Loads the record with this id; -1 selects none.
        /// </summary>
        protected abstract void ChangeSelection(int id);

        protected abstract void CreateNew(int homeLocationId);

        public void ChangeSelectionId(int id)
        {
            ChangeSelection(id);
            Refresh();
        }

        /// <summary>
        /// An ID card is only shown, so the permissions change nothing.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions = null)
        {
            ChangeSelectionId(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            CreateNew(locationId);
            Refresh();
        }

        /// <summary>
        /// Shows the current record again: its texts and its pictures.
        /// </summary>
        public void Refresh()
        {
            Image = GetImage();
            MiniImage = GetMiniImage();
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(SubName));
        }

        public virtual void Dispose()
        {
            Image = null;
            MiniImage = null;
        }
    }
}
