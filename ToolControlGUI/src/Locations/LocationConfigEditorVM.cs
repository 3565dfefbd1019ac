/*
 * Edits the configuration settings of one selected location and turns the edits into a WcfConfig
 * for saving. ChangeSelection or CreateNew opens a database connection and passes the location to
 * RefreshDisplay. RefreshDisplay fetches the config applied to that location and decides whether
 * the config is the location's own or inherited from an ancestor. It keeps both the own and the
 * inherited config so the user can switch between them, then copies the values into private fields
 * through RefreshProperties. Bound property setters update those fields, flag the editor as
 * changed once, and notify the view, while ValidateProperty checks the numeric text fields.
 * GetUpdateData then returns null when nothing changed, a delete request when the location should
 * inherit, or a full config built from the fields.
 */
using System;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Validators;
using ToolControlSystem.Enums;
using ToolControlOperations;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Numeric settings are kept as strings, so any typed text is stored and reported by
    /// ValidateProperty, and only GetUpdateData turns them back into integers.
    /// </summary>
    public class LocationConfigEditorVM : AbstractDataErrorInfoProvider, IObjectEditorSubUI, ILocationChildEditor
    {
        #region Constructor and Private Members
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Id of the location being edited. It is -1 for a location started through CreateNew, and
        /// GetUpdateData sends this value as LocationId.
        /// </summary>
        private int mSelectedLocationId = -1;
        /// <summary>
        /// The location's own config as loaded. It is null when the loaded config was inherited, so
        /// switching inheritance off then keeps the inherited values on screen as the starting
        /// point.
        /// </summary>
        private WcfConfig mInitialConfig;
        /// <summary>
        /// Config applied from an ancestor, shown when inheritance is switched on. It is null when
        /// no ancestor config was found.
        /// </summary>
        private WcfConfig mInheritedConfig;

        /// <summary>
        /// RefreshDisplay writes this field directly, so loading does not mark the editor changed.
        /// Changes made by the user go through the ConfigIsInherited setter instead.
        /// </summary>
        private bool mConfigIsInherited;
        private bool mHasEditPermissions;
        private bool mCanRemoveConfig;
        private Languages mDefaultLanguage;
        private AudioAlertLevel mSelectedAudioAlertLevel;
        private string mInactivityTimeoutText;
        private bool mInactivityTimeoutEnabled;
        /// <summary>
        /// Text restored when the inactivity timeout is enabled again. It starts as the validator's
        /// minimum, so enabling a timeout that loaded as 0 offers that minimum instead of 0.
        /// </summary>
        private string mPreviousInactivityTimeoutText = WcfConfigValidator.MIN_INACTIVITY_TIMEOUT_SECONDS.ToString();
        private string mDrawerOpenTimeoutText;
        private string mCribSessionTimeoutText;
        /// <summary>
        /// The admin session timeout is edited in whole minutes, while WcfConfig stores seconds.
        /// RefreshProperties and GetUpdateData convert between the two.
        /// </summary>
        private string mAdminSessionTimeoutText_Minutes;
        private string mPortalSessionTimeoutText;
        private string mArchiveImageQuality;
        private bool mReturnOthersToolPrompt;
        private bool mRequireEmployeeSignature;
        private bool mCompleteDrawerOpenForce;
        private bool mWorkOrderEntryEnabled;
        private bool mArchiveImageOpenSaved;
        private bool mArchiveImageCloseSaved;
        private bool mLogoutAlertWarning;
        private IssuedToolLockOutMode mSelectedIssuedToolLockOut;
        private bool mCompleteCribSessionOnBadgeScan;
        private bool mRequireKitLocationInspection;
        private bool mSuppressWorkLocationsPrompt;
        private bool mToolCribNoAttendantSessions;
        #endregion

        public event Action Changed;
        public event Action ConflictingUpdate;
        /// <summary>
        /// Each RefreshDisplay resets this to false without raising any event. It becomes true
        /// through SetChanged.
        /// </summary>
        public bool IsChanged { get; set; }

        public LocationConfigEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Nothing is held open between calls, because each method that reads the database opens
        /// and disposes its own connection.
        /// </summary>
        public void Dispose()
        {}

        #region Display Details and Related Members
        #region Helper Methods
        /// <summary>
        /// Returns null when nothing changed since the last refresh, so there is nothing to save.
        /// Validation is checked before inheritance, so an invalid field blocks even a request to
        /// delete the own config.
        /// </summary>
        public WcfConfig GetUpdateData()
        {
            if (!IsChanged)
            {
                return null;
            }
            else if (HasValidationErrors())
            {
                throw new ToolControlValidationException(ConditionLocations.FIELD_VALIDATION_ERROR, GetValidationErrors());
            }
            else if (mConfigIsInherited)
            {
                // A location that should inherit is saved as a delete request for its own config.
                // The request carries only the location id, and none of the settings fields are
                // sent.
                return new WcfConfig()
                {
                    LocationId = this.mSelectedLocationId,
                    Delete = true
                };
            }

            // The int.Parse calls throw on text that is not an integer, so this path relies on the
            // validation check above. ValidateProperty reports such text as MustBeIntegerValue.
            // The admin timeout is converted from minutes to seconds, so "15" becomes 900.
            // LocalFileServerId, LockAtDrawerOpenTimeout and VerifyRequires2ndBadge are not
            // editable here and are always sent as null, false and false.
            return new WcfConfig()
            {
                Delete = false,
                LocationId = this.mSelectedLocationId,
                Language = mDefaultLanguage,
                InactivityTimeoutSeconds = int.Parse(mInactivityTimeoutText),
                DrawerOpenTimeoutSeconds = int.Parse(mDrawerOpenTimeoutText),
                CribSessionTimeoutSeconds = int.Parse(mCribSessionTimeoutText),
                AdminSessionTimeoutSeconds = int.Parse(mAdminSessionTimeoutText_Minutes) * 60,
                PortalSessionTimeoutSeconds = int.Parse(mPortalSessionTimeoutText),
                ReturnOthersToolPrompt = mReturnOthersToolPrompt,
                CompleteDrawerOpenForce = mCompleteDrawerOpenForce,
                WorkOrderEntryEnabled = mWorkOrderEntryEnabled,
                ArchiveImageQuality = int.Parse(mArchiveImageQuality),
                ArchiveImageOpenSaved = mArchiveImageOpenSaved,
                ArchiveImageCloseSaved = mArchiveImageCloseSaved,
                AudioAlertLevel = this.SelectedAudioAlertLevel,
                LocalFileServerId = null,
                LockAtDrawerOpenTimeout = false,
                LogOutAlertWarning = this.LogoutAlertWarning ? 1 : 0,
                VerifyRequires2ndBadge = false,
                RequireEmployeeSignature = mRequireEmployeeSignature,
                IssuedToolLockOut = mSelectedIssuedToolLockOut,
                CompleteCribSessionOnBadgeScan = mCompleteCribSessionOnBadgeScan,
                RequireKitLocationInspection = mRequireKitLocationInspection,
                SuppressWorkLocationsPrompt = mSuppressWorkLocationsPrompt,
                ToolCribNoAttendantSessions = mToolCribNoAttendantSessions
            };
        }

        /// <summary>
        /// Loads the location by id and refreshes from it with a home location of -1, since an
        /// existing location looks up its own applied config. If the lookup yields null,
        /// RefreshDisplay does nothing and the editor keeps its previous state.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            // The connection stays open for the whole refresh, because RefreshDisplay runs its own
            // getters on it before the using block disposes it.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var getter = new WcfLocationGetter(dbConnection, null, null);
                WcfLocation selection = getter.GetByPrimaryKey(id);
                RefreshDisplay(selection, dbConnection, permissions, -1);
            }
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // Only the overload that takes a LocationTypes value can start a new location in this
            // editor.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Raises Changed only on the first change after a refresh. Later edits find IsChanged
        /// already true and stay silent until RefreshDisplay clears it.
        /// </summary>
        private void SetChanged()
        {
            if (!IsChanged)
            {
                IsChanged = true;

                if (Changed != null)
                {
                    Changed();
                }
            }
        }

        /// <summary>
        /// A new location has no row yet, so a placeholder with Id -1 is built and homeLocationId
        /// is used to find the config it would inherit. Because the placeholder's Id is -1, any
        /// applied config with another LocationId makes the new location start out inheriting.
        /// </summary>
        public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                WcfLocation selection = new WcfLocation(type)
                {
                    Id = -1
                };
                RefreshDisplay(selection, dbConnection, permissions, homeLocationId);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Switching to inherited shows the ancestor config, if one was loaded. Switching back
        /// shows the location's own loaded config, or leaves the fields as they are when there is
        /// none, so the inherited values become the base for a new own config. RefreshProperties
        /// sets fields directly, so the reload itself never flags a change. CanEditInfo is notified
        /// as well because it depends on this flag.
        /// </summary>
        public bool ConfigIsInherited
        {
            get
            {
                return this.mConfigIsInherited;
            }
            set
            {
                if (this.mConfigIsInherited != value)
                {
                    this.mConfigIsInherited = value;
                    SetChanged();

                    if (value)
                    {
                        if (this.mInheritedConfig != null)
                        {
                            RefreshProperties(this.mInheritedConfig);
                        }
                    }
                    else if (this.mInitialConfig != null)
                    {
                        RefreshProperties(this.mInitialConfig);
                    }

                    this.OnPropertyChanged("ConfigIsInherited");
                    this.OnPropertyChanged("CanEditInfo");
                }
            }
        }

        /// <summary>
        /// Fields are read-only while inherited values are shown, and also for users without the
        /// edit permission for the location's type.
        /// </summary>
        public bool CanEditInfo
        {
            get
            {
                return mHasEditPermissions && !mConfigIsInherited;
            }
        }

        /// <summary>
        /// SetPermissions sets this on each refresh. It is false for the root location and for
        /// users without edit permission.
        /// </summary>
        public bool CanRemoveConfig
        {
            get
            {
                return this.mCanRemoveConfig;
            }
            set
            {
                this.mCanRemoveConfig = value;
                this.OnPropertyChanged("CanRemoveConfig");
            }
        }
        #endregion

        #region Helper Display Methods
        /// <summary>
        /// Maps a location type to the permission needed to edit it. COMPANY needs EDIT_COMPANY,
        /// the plant-level types share EDIT_PLANT_ETC, and the remaining listed types ask the type
        /// itself through GetCanEditInfoPermission. Any type not listed throws
        /// NotImplementedException, so a new LocationTypes value must be added here before such a
        /// location can be displayed.
        /// </summary>
        public static Permissions GetHasEditPermissions(LocationTypes locType)
        {
            switch (locType)
            {
                case LocationTypes.COMPANY:
                    return Permissions.EDIT_COMPANY;
                case LocationTypes.PLANT:
                case LocationTypes.RACK:
                case LocationTypes.Room:
                case LocationTypes.ROBOT:
                case LocationTypes.ToolCrib:
                case LocationTypes.KIT_LOCATION:
                    return Permissions.EDIT_PLANT_ETC;
                case LocationTypes.LOCAL_FILE_SERVER:
                    return Permissions.EDIT_FILE_SERVERS;
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCribSub:
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolKiosk:
                case LocationTypes.Portal:
                    return locType.GetCanEditInfoPermission();
                default:
                    throw new NotImplementedException(string.Format("Location type {0} not implemented", locType));
            }
        }
        /// <summary>
        /// The permissions array is indexed by the Permissions value cast to int, so it must have
        /// an entry for every permission GetHasEditPermissions can return. The root location can
        /// never have its config removed, whatever the permissions.
        /// </summary>
        private void SetPermissions(WcfLocation location, bool[] permissions)
        {
            mHasEditPermissions = permissions[(int)GetHasEditPermissions(location.LocationType)];
            this.CanRemoveConfig = (location.Id != ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID) && mHasEditPermissions;
        }

        /// <summary>
        /// A null location is ignored and leaves every field as it was. When nothing is applied to
        /// the looked-up location, a default WcfConfig is used, and its LocationId decides whether
        /// it counts as inherited.
        /// </summary>
        private void RefreshDisplay(WcfLocation location, DbConnection dbConnection, bool[] permissions, int homeLocationId)
        {
            if (location != null)
            {
                SetPermissions(location, permissions);

                var locGetter = new WcfLocationGetter(dbConnection, null, null);
                var getter = new WcfConfigGetter(dbConnection, null, null);
                // For example, CreateNew with homeLocationId 7 gives currentLocId 7, while
                // mSelectedLocationId below becomes -1.
                var currentLocId = location.Id == -1 ? homeLocationId : location.Id;

                IsChanged = false;
                mSelectedLocationId = location.Id;
                var current = getter.GetAppliedConfigForLocationId(currentLocId);
                if (current == null)
                {
                    current = new WcfConfig();
                }
                // The applied config may belong to an ancestor; it is the location's own only when
                // its LocationId matches the location's Id.
                mConfigIsInherited = current.LocationId != location.Id;

                if (mConfigIsInherited)
                {
                    // The name becomes null if the location owning the config is not found.
                    this.InheritedFromLocationName = locGetter.GetByPrimaryKey(current.LocationId)?.DisplayName;
                    mInitialConfig = null;
                    mInheritedConfig = current;
                }
                else
                {
                    // The own config is kept so that turning inheritance on and back off restores
                    // these values.
                    mInitialConfig = current;

                    // Populate inherited info in case the user toggles inheritance.
                    int? parentLocId = locGetter.GetByChildLocationId(current.LocationId)?.Id;
                    // With no parent, -1 is passed as the location id.
                    mInheritedConfig = getter.GetAppliedConfigForLocationId(parentLocId ?? -1);
                    if (mInheritedConfig != null)
                    {
                        // If the owning location cannot be found, the location's own display name
                        // is shown instead.
                        this.InheritedFromLocationName = locGetter.GetByPrimaryKey(mInheritedConfig.LocationId)?.DisplayName ??
                            location.DisplayName;
                    }
                    else
                    {
                        // No config applies above this location, so its own name is shown as the
                        // source.
                        this.InheritedFromLocationName = location.DisplayName;
                    }
                }
                
                // Properties are loaded after the inherited flag and name are set, because the
                // empty-name notification in RefreshProperties is also what updates bindings to
                // InheritedFromLocationName and ConfigIsInherited.
                RefreshProperties(current);
                // Clearing last drops errors left over from the previous selection, since the
                // loaded values replace the text those errors were raised for.
                ClearValidationErrors();
            }
        }

        /// <summary>
        /// Copies a config into the backing fields without going through the setters, so no change
        /// is flagged. A null config is ignored. mPreviousInactivityTimeoutText is not reset here,
        /// so it may still hold text from a config shown earlier.
        /// </summary>
        private void RefreshProperties(WcfConfig newSelection)
        {
            if (newSelection != null)
            {
                mDefaultLanguage = newSelection.Language;
                mInactivityTimeoutText = newSelection.InactivityTimeoutSeconds.ToString();
                // A stored timeout of 0 shows the inactivity timeout as disabled.
                mInactivityTimeoutEnabled = newSelection.InactivityTimeoutSeconds != 0;
                mDrawerOpenTimeoutText = newSelection.DrawerOpenTimeoutSeconds.ToString();
                mCribSessionTimeoutText = newSelection.CribSessionTimeoutSeconds.ToString();
                // The value is floored to whole minutes: 930 seconds gives 15.5 and shows "15",
                // which GetUpdateData saves back as 900.
                mAdminSessionTimeoutText_Minutes = Math.Floor(newSelection.AdminSessionTimeoutSeconds / 60m).ToString();
                mPortalSessionTimeoutText = newSelection.PortalSessionTimeoutSeconds.ToString();
                mReturnOthersToolPrompt = newSelection.ReturnOthersToolPrompt;
                mCompleteDrawerOpenForce = newSelection.CompleteDrawerOpenForce;
                mWorkOrderEntryEnabled = newSelection.WorkOrderEntryEnabled;
                mArchiveImageQuality = newSelection.ArchiveImageQuality.ToString();
                mArchiveImageOpenSaved = newSelection.ArchiveImageOpenSaved;
                mArchiveImageCloseSaved = newSelection.ArchiveImageCloseSaved;
                // WcfConfig holds this as an integer. Any nonzero value counts as on, and
                // GetUpdateData writes it back as 1 or 0.
                mLogoutAlertWarning = newSelection.LogOutAlertWarning != 0;
                mSelectedAudioAlertLevel = newSelection.AudioAlertLevel;
                mRequireEmployeeSignature = newSelection.RequireEmployeeSignature;
                mSelectedIssuedToolLockOut = newSelection.IssuedToolLockOut;
                mCompleteCribSessionOnBadgeScan = newSelection.CompleteCribSessionOnBadgeScan;
                mRequireKitLocationInspection = newSelection.RequireKitLocationInspection;
                mSuppressWorkLocationsPrompt = newSelection.SuppressWorkLocationsPrompt;
                mToolCribNoAttendantSessions = newSelection.ToolCribNoAttendantSessions;

                // Refresh all properties for custom bindings.
                this.OnPropertyChanged(string.Empty);
            }
        }
        #endregion

        #region Binding Properties

        /// <summary>
        /// Raises no notification of its own. The view picks it up through the empty-name
        /// notification of RefreshProperties, which RefreshDisplay calls after setting it.
        /// </summary>
        public string InheritedFromLocationName
        {
            get;
            set;
        }

        /// <summary>
        /// Like each setter below, an equal value is ignored, so rebinding the same value does not
        /// flag a change.
        /// </summary>
        public Languages DefaultLanguage
        {
            get
            {
                return this.mDefaultLanguage;
            }
            set
            {
                if (this.mDefaultLanguage != value)
                {
                    this.mDefaultLanguage = value;
                    SetChanged();
                    this.OnPropertyChanged("DefaultLanguage");
                }
            }
        }

        public AudioAlertLevel SelectedAudioAlertLevel
        {
            get
            {
                return this.mSelectedAudioAlertLevel;
            }
            set
            {
                if (this.mSelectedAudioAlertLevel != value)
                {
                    this.mSelectedAudioAlertLevel = value;
                    SetChanged();
                    this.OnPropertyChanged("SelectedAudioAlertLevel");
                }
            }
        }

        /// <summary>
        /// Any text is stored, including text that is not a number. ValidateProperty reports such
        /// text under this property name.
        /// </summary>
        public string InactivityTimeoutText
        {
            get
            {
                return this.mInactivityTimeoutText;
            }
            set
            {
                if (this.mInactivityTimeoutText != value)
                {
                    this.mInactivityTimeoutText = value;
                    SetChanged();
                    this.OnPropertyChanged("InactivityTimeoutText");
                }
            }
        }

        /// <summary>
        /// Disabling saves the current text and sets the timeout to "0"; enabling restores the
        /// saved text. For example, unchecking "300" gives "0" with "300" saved, and checking again
        /// brings back "300". The nested InactivityTimeoutText setter already calls SetChanged, so
        /// the later call only matters when the restored text equals the current text.
        /// </summary>
        public bool InactivityTimeoutEnabled
        {
            get
            {
                return this.mInactivityTimeoutEnabled;
            }
            set
            {
                if (this.mInactivityTimeoutEnabled != value)
                {
                    this.mInactivityTimeoutEnabled = value;

                    if (value)
                    {
                        this.InactivityTimeoutText = mPreviousInactivityTimeoutText;
                    }
                    else
                    {
                        mPreviousInactivityTimeoutText = mInactivityTimeoutText;
                        this.InactivityTimeoutText = 0.ToString();
                    }

                    SetChanged();
                    this.OnPropertyChanged("InactivityTimeoutEnabled");
                }
            }
        }

        public string DrawerOpenTimeoutText
        {
            get
            {
                return this.mDrawerOpenTimeoutText;
            }
            set
            {
                if (this.mDrawerOpenTimeoutText != value)
                {
                    this.mDrawerOpenTimeoutText = value;
                    SetChanged();
                    this.OnPropertyChanged("DrawerOpenTimeoutText");
                }
            }
        }

        public string CribSessionTimeoutText
        {
            get
            {
                return this.mCribSessionTimeoutText;
            }
            set
            {
                if (this.mCribSessionTimeoutText != value)
                {
                    this.mCribSessionTimeoutText = value;
                    SetChanged();
                    this.OnPropertyChanged("CribSessionTimeoutText");
                }
            }
        }

        /// <summary>
        /// Holds minutes as text. ValidateProperty checks the minute value, and GetUpdateData
        /// multiplies it by 60.
        /// </summary>
        public string AdminSessionTimeoutText_Minutes
        {
            get
            {
                return this.mAdminSessionTimeoutText_Minutes;
            }
            set
            {
                if (this.mAdminSessionTimeoutText_Minutes != value)
                {
                    this.mAdminSessionTimeoutText_Minutes = value;
                    SetChanged();
                    this.OnPropertyChanged("AdminSessionTimeoutText_Minutes");
                }
            }
        }

        public string PortalSessionTimeoutText
        {
            get
            {
                return this.mPortalSessionTimeoutText;
            }
            set
            {
                if (this.mPortalSessionTimeoutText != value)
                {
                    this.mPortalSessionTimeoutText = value;
                    SetChanged();
                    this.OnPropertyChanged("PortalSessionTimeoutText");
                }
            }
        }

        /// <summary>
        /// Text form of an integer setting, checked by ValidateProperty and parsed in
        /// GetUpdateData.
        /// </summary>
        public string ArchiveImageQuality
        {
            get
            {
                return this.mArchiveImageQuality;
            }
            set
            {
                if (this.mArchiveImageQuality != value)
                {
                    this.mArchiveImageQuality = value;
                    SetChanged();
                    this.OnPropertyChanged("ArchiveImageQuality");
                }
            }
        }
         
        public bool ReturnOthersToolPrompt
        {
            get
            {
                return this.mReturnOthersToolPrompt;
            }
            set
            {
                if (this.mReturnOthersToolPrompt != value)
                {
                    this.mReturnOthersToolPrompt = value;
                    SetChanged();
                    OnPropertyChanged("ReturnOthersToolPrompt");
                }
            }
        }

        public bool RequireEmployeeSignature
        {
            get
            {
                return this.mRequireEmployeeSignature;
            }
            set
            {
                if (this.mRequireEmployeeSignature != value)
                {
                    this.mRequireEmployeeSignature = value;
                    SetChanged();
                    OnPropertyChanged("RequireEmployeeSignature");
                }
            }
        }

        public bool CompleteDrawerOpenForce
        {
            get
            {
                return this.mCompleteDrawerOpenForce;
            }
            set
            {
                if (this.mCompleteDrawerOpenForce != value)
                {
                    this.mCompleteDrawerOpenForce = value;
                    SetChanged();
                    OnPropertyChanged("CompleteDrawerOpenForce");
                }
            }
        }
        public bool WorkOrderEntryEnabled
        {
            get
            {
                return this.mWorkOrderEntryEnabled;
            }
            set
            {
                if (this.mWorkOrderEntryEnabled != value)
                {
                    this.mWorkOrderEntryEnabled = value;
                    SetChanged();
                    OnPropertyChanged("WorkOrderEntryEnabled");
                }
            }
        }
        public bool ArchiveImageOpenSaved
        {
            get
            {
                return this.mArchiveImageOpenSaved;
            }
            set
            {
                if (this.mArchiveImageOpenSaved != value)
                {
                    this.mArchiveImageOpenSaved = value;
                    SetChanged();
                    OnPropertyChanged("ArchiveImageOpenSaved");
                }
            }
        }
        public bool ArchiveImageCloseSaved
        {
            get
            {
                return this.mArchiveImageCloseSaved;
            }
            set
            {
                if (this.mArchiveImageCloseSaved != value)
                {
                    this.mArchiveImageCloseSaved = value;
                    SetChanged();
                    OnPropertyChanged("ArchiveImageCloseSaved");
                }
            }
        }
        public bool LogoutAlertWarning
        {
            get
            {
                return this.mLogoutAlertWarning;
            }
            set
            {
                if (this.mLogoutAlertWarning != value)
                {
                    this.mLogoutAlertWarning = value;
                    SetChanged();
                    OnPropertyChanged("LogoutAlertWarning");
                }
            }
        }
        public IssuedToolLockOutMode SelectedIssuedToolLockOut
        {
            get
            {
                return this.mSelectedIssuedToolLockOut;
            }
            set
            {
                if (this.mSelectedIssuedToolLockOut != value)
                {
                    this.mSelectedIssuedToolLockOut = value;
                    SetChanged();
                    OnPropertyChanged("SelectedIssuedToolLockOut");
                }
            }
        }
        public bool CompleteCribSessionOnBadgeScan
        {
            get
            {
                return this.mCompleteCribSessionOnBadgeScan;
            }
            set
            {
                if (this.mCompleteCribSessionOnBadgeScan != value)
                {
                    this.mCompleteCribSessionOnBadgeScan = value;
                    SetChanged();
                    OnPropertyChanged("CompleteCribSessionOnBadgeScan");
                }
            }
        }
        public bool RequireKitLocationInspection
        {
            get
            {
                return this.mRequireKitLocationInspection;
            }
            set
            {
                if (this.mRequireKitLocationInspection != value)
                {
                    this.mRequireKitLocationInspection = value;
                    SetChanged();
                    OnPropertyChanged("RequireKitLocationInspection");
                }
            }
        }
        public bool SuppressWorkLocationsPrompt
        {
            get
            {
                return this.mSuppressWorkLocationsPrompt;
            }
            set
            {
                if (this.mSuppressWorkLocationsPrompt != value)
                {
                    this.mSuppressWorkLocationsPrompt = value;
                    SetChanged();
                    OnPropertyChanged("SuppressWorkLocationsPrompt");
                }
            }
        }
        public bool ToolCribNoAttendantSessions
        {
            get
            {
                return this.mToolCribNoAttendantSessions;
            }
            set
            {
                if (this.mToolCribNoAttendantSessions != value)
                {
                    this.mToolCribNoAttendantSessions = value;
                    SetChanged();
                    OnPropertyChanged("ToolCribNoAttendantSessions");
                }
            }
        }
        #endregion
        #endregion

        #region IDataErrorInfo members
        /// <summary>
        /// Validates one property by name. Each numeric text field must parse as an int; otherwise
        /// a MustBeIntegerValue error carrying the raw text is returned. A parsed value is passed
        /// with the location id to the matching WcfConfigValidator method, which sets result
        /// through its out parameter. Names not listed, including every bool and enum property,
        /// return null. Empty text and values beyond int range, such as "99999999999", fail the
        /// parse.
        /// </summary>
        protected override ValidationError ValidateProperty(string propertyName)
        {
            ValidationError result = null;

            switch (propertyName)
            {
                case "InactivityTimeoutText":
                    int inactivityTimeout;
                    if (int.TryParse(this.InactivityTimeoutText, out inactivityTimeout))
                    {
                        WcfConfigValidator.ValidateInactivityTimeout(inactivityTimeout, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.InactivityTimeout, this.InactivityTimeoutText, null);
                    }
                    break;

                case "DrawerOpenTimeoutText":
                    int drawerOpenTimeout;
                    if (int.TryParse(this.DrawerOpenTimeoutText, out drawerOpenTimeout))
                    {
                        WcfConfigValidator.ValidateDrawerOpenTimeout(drawerOpenTimeout, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.DrawerOpenTimeout, this.DrawerOpenTimeoutText, null);
                    }
                    break;

                case "CribSessionTimeoutText":
                    int CribSessionTimeout;
                    if (int.TryParse(this.CribSessionTimeoutText, out CribSessionTimeout))
                    {
                        WcfConfigValidator.ValidateCribSessionTimeout(CribSessionTimeout, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.CribSessionTimeout, this.CribSessionTimeoutText, null);
                    }
                    break;

                case "AdminSessionTimeoutText_Minutes":
                    int adminSessionTimeout;
                    if (int.TryParse(this.AdminSessionTimeoutText_Minutes, out adminSessionTimeout))
                    {
                        // Checked in minutes, before GetUpdateData converts the value to seconds.
                        WcfConfigValidator.ValidateAdminSessionTimeout_Minutes(adminSessionTimeout, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.AdminSessionTimeout, this.AdminSessionTimeoutText_Minutes, null);
                    }
                    break;
                case "PortalSessionTimeoutText":
                    int portalSessionTimeout;
                    if (int.TryParse(this.PortalSessionTimeoutText, out portalSessionTimeout))
                    {
                        WcfConfigValidator.ValidatePortalSessionTimeout(portalSessionTimeout, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.PortalSessionTimeout, this.PortalSessionTimeoutText, null);
                    }
                    break;
                case "ArchiveImageQuality":
                    int imageQuality;
                    if (int.TryParse(this.ArchiveImageQuality, out imageQuality))
                    {
                        WcfConfigValidator.ValidateArchiveImageQuality(imageQuality, mSelectedLocationId, out result);
                    }
                    else
                    {
                        result = new ValidationError(this.mSelectedLocationId, ValidationErrorTypes.MustBeIntegerValue, FieldTypes.ArchiveImageQuality, this.ArchiveImageQuality, null);
                    }
                    break;

                default:
                    break;
            }

            return result;
        }
        #endregion
    }
}
