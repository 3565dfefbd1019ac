using System;
using System.Data.Common;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Edits the name and customer id of a location (LocationInfoEditorView binds Location.Name
    /// and Location.CustomerId). A new location is made under its parent with the chosen type.
    /// </summary>
    public class LocationInfoEditorVM : NotifyPropertyChangedBase, ILocationChildEditor
    {
        private readonly IDisplayManagerInfo mInfo;
        private LocationFields mLocation;
        private bool mCanEditInfo;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public LocationInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        /// <summary>
        /// The fields of the edited location; null while nothing is selected.
        /// </summary>
        public LocationFields Location
        {
            get => mLocation;
            private set
            {
                mLocation = value;
                OnPropertyChanged(nameof(Location));
            }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// The parent a new location goes under; null for a location that exists.
        /// </summary>
        public int? NewLocationParentId { get; private set; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfLocation location = null;
            if (id != -1)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    location = new WcfLocationGetter(connection).GetByPrimaryKey(id);
                }
            }
            Load(location, null, permissions);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            throw new NotSupportedException("CreateNew requires LocationTypes parameter, use that method instead");
        }

        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            Load(new WcfLocation(type) { Id = -1, Name = string.Empty }, homeLocationId, permissions);
        }

        private void Load(WcfLocation location, int? parentId, bool[] permissions)
        {
            NewLocationParentId = parentId;
            Location = location == null ? null : new LocationFields(location, () => Changed?.Invoke());
            CanEditInfo = location != null && permissions != null && permissions[(int)location.LocationType.GetCanEditInfoPermission()];
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The edited fields of a location, written through to it and reported as changes.
        /// </summary>
        public class LocationFields : NotifyPropertyChangedBase
        {
            private readonly Action mChanged;

            public LocationFields(WcfLocation location, Action changed)
            {
                Location = location;
                mChanged = changed;
            }

            public WcfLocation Location { get; }

            public string Name
            {
                get => Location.Name;
                set
                {
                    Location.Name = value;
                    OnPropertyChanged(nameof(Name));
                    mChanged();
                }
            }

            public string CustomerId
            {
                get => Location.CustomerId;
                set
                {
                    Location.CustomerId = value;
                    OnPropertyChanged(nameof(CustomerId));
                    mChanged();
                }
            }
        }
    }
}
