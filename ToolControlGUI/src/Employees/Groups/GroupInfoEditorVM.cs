/*
 * Edits a group's basic information and home location. ChangeSelection loads the group and its
 * home location from the database, and CreateNew builds an unsaved group with id -1 at a given
 * location. Both first set CanEditInfo and CanChangeHomeLocation from the permissions array.
 * ChangeHomeLocationCommand opens a location picker, and the picked location is written back into
 * the group. Assigning Group attaches a property-change handler that raises Changed on the first
 * edit of that group.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using ToolControlGUI.Shared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Getters;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Becomes true on the first property change of the current Group and is reset each time
        /// Group is reassigned.
        /// </summary>
        private bool mIsChanged;
        private bool mIsNew;

        private WcfGroup mGroup;
        private LocationTreeDisplay mHomeLocation;
        private bool mCanEditInfo;
        private bool mCanChangeHomeLocation;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public GroupInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // Whether the command can run follows CanChangeHomeLocation; errors are reported
            // through the error handler factory as a background display overlay.
            ChangeHomeLocationCommand 
                = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GroupManager | ConditionLocations.AdminTabs, HandlerType.DisplayOverlay_Background)
                {
                    CanExecuteDelegate = (x) => ChangeHomeLocationCanExecute(),
                    ExecuteDelegate = (x) => ChangeHomeLocationExecute()
                };
        }

        public void Dispose()
        {
            // Assigning null detaches the change handler from the last group.
            Group = null;
        }

        public bool IsNew
        {
            get => mIsNew;
            set { if (mIsNew != value) { mIsNew = value; OnPropertyChanged(nameof(IsNew)); } }
        }

        public WcfGroup Group
        {
            get => mGroup;
            private set
            {
                // Detaches the previous group so that edits made to an object that is no longer
                // shown do not raise Changed.
                if (mGroup is not null)
                {
                    RemovePropertyChangeHandler(mGroup);
                }

                mGroup = value;
                // Reset before the handler is attached so each newly assigned group starts out
                // unchanged.
                mIsChanged = false;

                if (mGroup is not null)
                {
                    // The handler fires on any property change of the group, but only the first
                    // one raises Changed.
                    AddPropertyChangeHandler(mGroup, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke(); // bubble event up when something changes
                        }
                    });                    
                }

                OnPropertyChanged(nameof(Group));
            }
        }

        public LocationTreeDisplay HomeLocation
        {
            get => mHomeLocation;
            set { mHomeLocation = value; OnPropertyChanged(nameof(HomeLocation)); }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set { if (mCanEditInfo != value) { mCanEditInfo = value; OnPropertyChanged(nameof(CanEditInfo)); } }
        }

        public bool CanChangeHomeLocation
        {
            get => mCanChangeHomeLocation;
            set { if (mCanChangeHomeLocation != value) { mCanChangeHomeLocation = value; OnPropertyChanged(nameof(CanChangeHomeLocation)); } }
        }

        public ICommand ChangeHomeLocationCommand { get; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);

            IsNew = false;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var getter = new WcfGroupGetter(conn);
                Group = getter.GetByPrimaryKey(id);

                // Cleared first so a missing group or missing location does not leave the previous
                // home location on screen.
                HomeLocation = null;
                if (Group != null)
                {                  
                    WcfLocation homeLocation;
                    var locGetter = new WcfLocationGetter(conn);
                    homeLocation = locGetter.GetByPrimaryKey(Group.HomeLocationId);
                    if (homeLocation != null)
                        HomeLocation = new LocationTreeDisplay(homeLocation, -1);
                }
            }                 
        }

        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            // The array is indexed by the enum value cast to int, so it must reach those indexes;
            // null denies both rights. For example, true at the Update index and false at the
            // Create index makes the info editable but the home location fixed.
            CanEditInfo = permissions != null && permissions[(int)Permissions.Update];
            CanChangeHomeLocation = permissions != null && permissions[(int)Permissions.Create];
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);

            // Id -1 marks the group as not yet saved.
            var group = new WcfGroup
            {
                Id = -1,
                HomeLocationId = homeLocationId,
                Name = string.Empty
            };
            // Assigned before the location lookup; the setter resets the change state for the new
            // group.
            Group = group;

            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfLocation homeLocation;
                var locGetter = new WcfLocationGetter(conn);
                homeLocation = locGetter.GetByPrimaryKey(group.HomeLocationId);
                if (homeLocation != null)
                    HomeLocation = new LocationTreeDisplay(homeLocation, -1);
            }

            // Set last, after the group and its location are in place.
            IsNew = true;           
        }

        private bool ChangeHomeLocationCanExecute()
        {
            return CanChangeHomeLocation;
        }

        private void ChangeHomeLocationExecute()
        {
            // The picker opens on the group's current home location, with Create as the required
            // permission, and OnHomeLocationPicked receives the result.
            var overlay = new LocationTreePickerOverlayVM(
                info: mInfo,
                permission: Permissions.Create,
                callback: OnHomeLocationPicked,
                startIndex: Group.HomeLocationId,
                msg: ToolControlSystem.LocalizedText.GUIStrings.SelectHomeLocation);
            overlay.Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            // A null selection leaves both the display and the group unchanged.
            if (selection != null)
            {
                HomeLocation = selection;
                // HomeLocation only drives the display; the id written into Group is the value the
                // group object itself carries.
                Group.HomeLocationId = selection.Id;
            }
        }
    }
}
