/*
 * Builds an editable grid of which profile may grant which other profile: each row is a target
 * profile, each data column is a granting profile, and a checked cell means that column's profile
 * can grant the row's profile. RefreshProfilesGranted reads the grantings and active profiles from
 * the database, then fills ProfileRows, Profiles and DataColumns in step, so column index i means
 * the same profile everywhere. Pressing the column's edit button flags that profile as editing and
 * sets IsChanged. GetUpdate turns the checked cells of that column into a
 * WcfProfilesGrantingUpdate. Profile and granting events arriving on background threads reload the
 * grid, or discard a pending edit, under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Constants;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using System.Windows.Input;
using ToolControlGUI.WpfResources;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfileGrantingEditorVM : AbstractMainEditorVM
    {
        private bool mCanEditInfo;
        /// <summary>
        /// Queried in RefreshFromUpdate together with IsChanged, to decide whether an incoming
        /// update may throw away the user's unsaved edits.
        /// </summary>
        private readonly Func<bool> mGetParentIsChangedCallback;
        /// <summary>
        /// Both event handlers run on background threads, and both can rebuild the collections.
        /// Taking this lock makes those rebuilds run one at a time.
        /// </summary>
        private readonly object mUpdateLockObject = new object();

        public ProfileGrantingEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info, 0, true)
        {
            mGetParentIsChangedCallback = isChangedCallback;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // CanEditInfo is read only here, from the current employee's combined permissions
                // at the root location. Permission changes made later do not reach an open editor.
                CanEditInfo = new ProfileDb(dbConnection).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[389];
            }
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileGrantingCancelEnabled, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ModifyCommandsCanExecute(),
                ExecuteDelegate = EditCommandExecute
            };
            // The collection and its default view are created on the UI thread because WPF
            // collection views belong to the thread that creates them. This must finish before
            // RefreshProfilesGranted fills ProfileRows.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ProfileRows = new ObservableCollectionRange<ProfilesGrantingRow>();
                ScreenObjectCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(ProfileRows);
            });
            RefreshProfilesGranted();
            // Passing true as the last argument makes the event keep a strong reference to these
            // handlers. Without the Unsubscribe calls in Dispose, the view model would stay alive
            // and keep reloading.
            Info.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfileGrantingUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// Free managed resources
        /// </summary>
        public override void Dispose()
        {
            Info.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfileGrantingUpdate);
            Info.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdate);
            base.Dispose();
        }

        #region Properties
        public bool CanEditInfo
        {
            get
            {
                return mCanEditInfo;
            }
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged("CanEditInfo");
            }
        }
        public ICollectionView ScreenObjectCollectionView { get; private set; }
        public ObservableCollectionRange<ProfilesGrantingRow> ProfileRows { get; private set; }
        public ObservableCollectionRange<CustomColumnInfo> DataColumns { get; } = new ObservableCollectionRange<CustomColumnInfo>();
        public List<ProfileEntry> Profiles { get; } = new List<ProfileEntry>();

        #endregion

        #region Update handling
        /// <summary>
        /// Reloads only when the profile was added or removed. A change to a profile that already
        /// has a column and still exists, such as a rename, leaves the grid as it is.
        /// </summary>
        private void OnProfileUpdate(int id)
        {
            lock (mUpdateLockObject)
            {
                WcfProfile profile;
                using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    profile = new WcfProfileGetter(dbConnection).GetByPrimaryKey(id);
                }
                // refresh when the profile has no column yet or no longer exists
                bool isNewOrDeleted = Profiles.FirstOrDefault(p => p.Id == id) == null || profile == null;
                if (isNewOrDeleted)
                {
                    RefreshFromUpdate(id);
                }
            }
        }

        private void OnProfileGrantingUpdate(int id)
        {
            lock (mUpdateLockObject)
            {
                RefreshFromUpdate(id);
            }
        }

        /// <summary>
        /// With no pending edit, the grid is simply reloaded. With a pending edit, it reloads and
        /// warns only when the updated id is the profile being edited. For example, if profile 7 is
        /// being edited, an update for id 7 discards the edit, while an update for id 9 is ignored.
        /// </summary>
        private void RefreshFromUpdate(int id)
        {
            if (mGetParentIsChangedCallback() && IsChanged)
            {
                var editedProfile = Profiles.FirstOrDefault(p => p.Id == id);
                if (editedProfile != null && editedProfile.Editing)
                {
                    new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                    ClearChanges();
                }
            }
            else
            {
                ClearChanges();
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// The order of steps matters. Rows must exist before any column is added, because
        /// AddProfileColumn appends one flag to each existing row. The name column must come first
        /// among DataColumns, because the column index is derived from DataColumns.Count. Protected
        /// profiles get a row and a column only through the default priority list.
        /// </summary>
        private void RefreshProfilesGranted()
        {
            List<WcfProfileGranting> profilesGranting;
            List<WcfProfile> allProfiles;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                profilesGranting = new ProfilesGrantingDb(dbConnection).GetProfilesGrantingList();
                allProfiles = new WcfProfileGetter(dbConnection).FilterByActive();
            }
            ProfileRows.Clear();
            Profiles.Clear();
            DataColumns.Clear();
            //display every profile
            foreach (var profile in allProfiles.Where(p => !p.Protected).OrderBy(p => p.Name))
            {
                AddProfileRow(profile);
            }
            //add columns ordered (but there can be profiles existing with no default priority)
            foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                var profile = allProfiles.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (profile != null)
                    AddProfileRow(profile);
                else
                    Log.Write(Log.Type.ERROR, profileName + " not found");
            }
            // Added before every profile column, so the first profile column gets index 1 - 1 = 0.
            DataColumns.Add(new ProfilesGrantingNameColumn("DisplayName"));
            //display every profile
            foreach (var profile in allProfiles.Where(p => !p.Protected).OrderBy(p => p.Name))
            {
                AddProfileColumn(profile, profilesGranting);
            }
            //add columns ordered (but there can be profiles existing with no default priority)
            foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                var profile = allProfiles.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (profile != null)
                    AddProfileColumn(profile, profilesGranting);
                else
                    Log.Write(Log.Type.ERROR, profileName + " not found");
            }
        }
        #endregion

        #region Callbacks
        public override void ClearChanges()
        {
            // The rebuild creates new ProfileEntry objects, which drops any Editing flag.
            // Resetting IsChanged then makes the header edit buttons visible again.
            RefreshProfilesGranted();
            IsChanged = false;
        }
        #endregion
        #region Commands
        public ICommand EditCommand { get; }
        /// <summary>
        /// Once an edit starts, IsChanged is true, so the command stays disabled until ClearChanges
        /// runs.
        /// </summary>
        private bool ModifyCommandsCanExecute()
        {
            return CanEditInfo && !IsChanged;
        }
        private void EditCommandExecute(object x)
        {
            // The parameter is the boxed int column index that ProfilesGrantingColumn sets on its
            // edit button, so it indexes Profiles directly.
            var profileIndex = (int)x;
            Profiles[profileIndex].Editing = true;
            IsChanged = true;
            Log.Write("Profile " + Profiles[profileIndex].DisplayName + " entering granting edit mode");
        }
        #endregion

        /// <summary>
        /// The editing profile's position in Profiles equals its column index in every row. For
        /// example, if Profiles[2] is editing and only row A has a true flag at index 2, the update
        /// holds one granting whose granter is Profiles[2] and whose target is A.Id. Rows left
        /// unchecked are simply absent from the update.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var editedProfile = Profiles.FirstOrDefault(p => p.Editing || p.Deleting);
            if (editedProfile != null)
            {
                var profileColumnIndex = Profiles.IndexOf(editedProfile);
                var update = new WcfProfilesGrantingUpdate
                {
                    ProfileId = editedProfile.Id,
                    ProfilesGranted = ProfileRows.
                        Where(pr => pr.CanBeGrantedByProfileColumnIndex(profileColumnIndex)).
                        Select(row => new WcfProfileGranting
                            {
                                GrantingProfileId = editedProfile.Id,
                                TargetProfileId = row.Id
                            }).ToArray()
                };
                callback(new ProfilesGrantingGuiUpdater(update));
            }
            else
            {
                // The callback is still invoked, with null, so the caller is told that there is no
                // update.
                Log.Write(Log.Type.ERROR, "Could not find profile with Editing flag set");
                callback(null);
            }

        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // This editor supports only granting edits: delete/restore, new selection and item
            // creation all throw.
            throw new NotSupportedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        private void AddProfileRow(WcfProfile profile)
        {
            ProfileRows.Add(new ProfilesGrantingRow(profile));
        }

        private void AddProfileColumn(WcfProfile profile, List<WcfProfileGranting> profilesGranting)
        {
            // The count is taken before the new column is added. After the name column alone,
            // Count is 1, giving index 0; the next profile gets index 1.
            var newColumnIndex = DataColumns.Count - 1;   // ProfilesGrantingNameColumn does not count
            foreach (var row in ProfileRows)
            {
                row.AddProfileColumn(profile, profilesGranting);
            }
            // Profiles and each row's EnabledGrantings grow by one entry in the same call, so
            // index i refers to the same profile in both.
            Profiles.Add(new ProfileEntry(profile));
            DataColumns.Add(new ProfilesGrantingColumn(profile, newColumnIndex));
        }
    }
}
