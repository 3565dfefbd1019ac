/*
 * Backs an employee editing panel: it loads one employee record from the database, or starts a
 * blank one, and exposes its fields, permission flags and commands to the view. ChangeSelection or
 * CreateNew must run first, because they apply the permission array and set Employee, and most
 * commands test or use Employee. Edits to the employee raise Changed once per loaded record, while
 * a new password or a login deletion is kept apart and packaged by GetEmployeeAccessUpdate. Badge,
 * photo, home location and password changes go through overlay dialogs whose callbacks validate
 * the input against the database before writing it into Employee. Whether password changes are
 * offered follows the service authentication mode, which is re-read whenever the service
 * parameters update event fires.
 */
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlSystem;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Locations;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// Holds one editable WcfEmployee at a time; replacing it through the Employee setter moves the
    /// change handler to the new object and clears the dirty flag.
    /// </summary>
    public class EmployeeInfoEditorVM : NotifyPropertyChangedBase, AdminClient.IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Dirty flag for the current Employee, reset by the Employee setter, so Changed fires at
        /// most once per loaded record.
        /// </summary>
        private bool mIsChanged;
        private bool mIsNew;
        private bool mShowPasswordChange;
        /// <summary>
        /// Local date part of the temporary badge expiry; it is combined with mTempBadgeEndTime and
        /// converted to UTC before being stored on the badge.
        /// </summary>
        private DateTime mTempBadgeEndDate = DateTime.Now.Date;
        private NameId mSelectedLanguageChoice;
        private LocationTreeDisplay mHomeLocation;
        private ImageSource mEmployeeImageSource;
        /// <summary>
        /// Local time of day part of the temporary badge expiry, added to mTempBadgeEndDate.
        /// </summary>
        private TimeSpan mTempBadgeEndTime;
        private WcfEmployee mEmployee;
        private bool mCanEditInfo;
        private bool mCanEditAdminAccess;
        private bool mCanEditContactInfo;
        private bool mCanViewContactInfo;
        private bool mCanChangeHomeLocation;
        private bool mCanEditBadge;
        private bool mCanEditTempBadge;
        private bool mCanEditPhoto;

        public event Action Changed;
        /// <summary>
        /// Raises Changed only on the first edit since the last Employee assignment; later edits
        /// leave the flag set and stay silent.
        /// </summary>
        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        public event Action ConflictingUpdate;

        public bool IsNew
        {
            get { return mIsNew; }
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        public bool ShowPasswordChange
        {
            get { return mShowPasswordChange; }
            set
            {
                mShowPasswordChange = value;
                OnPropertyChanged(nameof(ShowPasswordChange));
            }
        }

        public string NewImageFilePath { get; set; }

        public List<NameId> LanguageChoices { get; }
        
        public NameId SelectedLanguageChoice
        {
            get { return mSelectedLanguageChoice; }
            set
            {
                // Besides notifying the view, the setter writes the choice into Employee.Language,
                // with the -1 entry mapping to null, so Employee must be set before this runs.
                if (mSelectedLanguageChoice != value)
                {
                    mSelectedLanguageChoice = value;
                    if (mSelectedLanguageChoice.Id == -1)
                        Employee.Language = null;
                    else
                        Employee.Language = (Languages)mSelectedLanguageChoice.Id;
                    OnPropertyChanged(nameof(SelectedLanguageChoice));
                }
            }
        }

        /// <summary>
        /// Reads the authentication mode once at once, then listens for parameter updates on a
        /// background thread, passing true so the subscription keeps this instance referenced until
        /// Dispose unsubscribes.
        /// </summary>
        public EmployeeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            UpdateShowPassword();
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>()
                .Subscribe(OnServiceParametersChanged, ThreadOption.BackgroundThread, true);

            // Entry -1 stands for the device default, so the employee's Language is left null; the
            // Languages values follow with their ids set to the enum's integer values.
            LanguageChoices = new List<NameId>() { new NameId(-1, GUIStrings.DeviceDefault) };
            // The enum's TypeConverter supplies the display text for each language, formatted for
            // the current UI culture.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Languages));

            foreach (Languages language in Enum.GetValues(typeof(Languages)).Cast<Languages>())
            {
                LanguageChoices.Add(new NameId((int)language, converter.ConvertToString(null, CultureInfo.CurrentUICulture, language)));
            }

            // Each command shares the error handler factory and reports failures under its own
            // ConditionLocations code; the CanExecute lambdas read permission flags and Employee
            // state, so they stay false until a selection is loaded.
            ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorChangeImage, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangePhotoCanExecute(),
                ExecuteDelegate = x => ChangePhotoExecute()
            };

            ClearPhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorClearImage, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearPhotoCanExecute(),
                ExecuteDelegate = x => ClearPhotoExecute()
            };

            ChangeBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorChangeBadge, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeBadgeCanExecute(),
                ExecuteDelegate = x => ChangeBadgeExecute()
            };

            ClearBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorClearBadge, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearBadgeCanExecute(),
                ExecuteDelegate = x => ClearBadgeExecute()
            };

            ChangeTempBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorChangeTempBadge, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeTempBadgeCanExecute(),
                ExecuteDelegate = x => ChangeTempBadgeExecute()
            };

            ClearTempBadgeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorClearTempBadge, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x=>ClearTempBadgeCanExecute(),
                ExecuteDelegate = x=>ClearTempBadgeExecute()
            };

            ChangeHomeLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeEditorChangeHomeLocation, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeHomeLocationCanExecute(),
                ExecuteDelegate = x => ChangeHomeLocationExecute()
            };

            ChangePasswordCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorChangePassword, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangePasswordCanExecute(),
                ExecuteDelegate = x => ChangePasswordExecute()
            };

            ClearLoginCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorClearLogin, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x=>ClearLoginCanExecute(),
                ExecuteDelegate = x=>ClearLoginExecute()
            };
        }

        private void OnServiceParametersChanged(WcfServiceParameters obj)
        {
            UpdateShowPassword();
        }

        /// <summary>
        /// Opens a short-lived connection and offers password changes only when the service
        /// authenticates in SelfContained mode; any other mode hides them.
        /// </summary>
        private void UpdateShowPassword()
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                ShowPasswordChange = new ServiceParametersDb(conn).GetAuthenticationParams().Mode == AuthenticationMode.SelfContained;
            }
        }

        /// <summary>
        /// Unsubscribes so the event no longer holds this instance, and clears Employee so its
        /// property change handler is detached.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersChanged);
            Employee = null;
        }

        /// <summary>
        /// Produces the login change to send for the current employee: a deletion takes precedence
        /// over a new password, and null means neither happened.
        /// </summary>
        public WcfEmployeeAccess GetEmployeeAccessUpdate()
        {
            if (DeletedLogin)
                return new WcfEmployeeAccess() { EmployeeId = Employee.Id, Delete = true };
            if (NewPassword != null && NewPassword.Length > 0)
            {
                // The password leaves the SecureString as plain text only to be hashed here by
                // SaltedHasher with a constant salt.
                String hashString = SaltedHasher.GetHash(SecureStringConverter.SecureStringToString(NewPassword), "<PASSWORD_SALT>");
                return new WcfEmployeeAccess()
                {
                    PwHash = hashString,
                    EmployeeId = Employee.Id,
                    ForcePwChange = mInfo.CurrentEmployee.Id != Employee.Id
                };
            }

            return null;
        }

        public WcfEmployee Employee
        {
            get { return mEmployee; }
            // Private so that only ChangeSelection, CreateNew and Dispose swap the record, and
            // each swap re-attaches the change handler and resets the dirty flag.
            private set
            {
                if (mEmployee != null)
                    RemovePropertyChangeHandler(mEmployee);
                mEmployee = value;
                mIsChanged = false;
                if (mEmployee != null)
                    AddPropertyChangeHandler(mEmployee, SetIsChanged);
                OnPropertyChanged(nameof(Employee));
            }
        }

        public LocationTreeDisplay HomeLocation
        {
            get { return mHomeLocation; }
            set
            {
                mHomeLocation = value;
                OnPropertyChanged(nameof(HomeLocation));
            }
        }

        public ImageSource EmployeeImageSource
        {
            get { return mEmployeeImageSource; }
            set
            {
                mEmployeeImageSource = value;
                OnPropertyChanged(nameof(EmployeeImageSource));
            }
        }

        public DateTime TempBadgeEndDate
        {
            get { return mTempBadgeEndDate; }
            set
            {
                // Only a real change recomputes the badge expiry, so assigning the same date does
                // not mark the employee as changed.
                if (value != mTempBadgeEndDate)
                {
                    mTempBadgeEndDate = value;
                    OnPropertyChanged(nameof(TempBadgeEndDate));
                    UpdateTempBadgeData();
                }
            }
        }

        /// <summary>
        /// Recombines date and time into the stored UTC expiry and marks the record dirty; with no
        /// temporary badge nothing is written. For example, a date at midnight plus a time of 17:30
        /// gives 17:30 local time on that day, which is then converted to UTC.
        /// </summary>
        private void UpdateTempBadgeData()
        {
            if (mEmployee?.TemporaryBadge != null)
            {
                mEmployee.TemporaryBadge.EndTime = (TempBadgeEndDate + TempBadgeEndTime).ToUniversalTime();
                SetIsChanged();
            }
        }

        public TimeSpan TempBadgeEndTime
        {
            get { return mTempBadgeEndTime; }
            set
            {
                if (value != mTempBadgeEndTime)
                {
                    mTempBadgeEndTime = value;
                    OnPropertyChanged(nameof(TempBadgeEndTime));
                    UpdateTempBadgeData();
                }
            }
        }

        /// <summary>
        /// Loads an existing employee by id: permissions and pending photo and login edits are
        /// reset first, then the record, language, home location and badge expiry are read on a
        /// single open connection.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            IsNew = false;
            using (DbConnection dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConn.Open();
                WcfEmployee employee = new EmployeeDb(dbConn).GetById(id);
                // If no employee exists for the id, Employee becomes null and HomeLocation stays
                // null, so the commands that test Employee are disabled.
                Employee = employee;
                HomeLocation = null;
                if (employee != null)
                {
                    // The backing field is set directly so the loaded Language is not written back
                    // to Employee; an unknown language id falls back to the device default entry.
                    if (employee.Language == null)
                        mSelectedLanguageChoice = LanguageChoices.First();
                    else
                    {
                        mSelectedLanguageChoice = LanguageChoices.FirstOrDefault(lc => lc.Id == (int)employee.Language);
                        if (mSelectedLanguageChoice == null)
                            mSelectedLanguageChoice = LanguageChoices.First();
                    }
                    OnPropertyChanged(nameof(SelectedLanguageChoice));

                    WcfLocation homeLocation = new WcfLocationGetter(dbConn).GetByPrimaryKey(employee.HomeLocationId);
                    if (homeLocation != null)
                        HomeLocation = new LocationTreeDisplay(homeLocation);
                    if (employee.TemporaryBadge != null)
                    {
                        // Setting the backing fields instead of the properties skips
                        // UpdateTempBadgeData, so showing the stored UTC expiry as a local date
                        // and time does not mark the record dirty.
                        DateTime endTime = Employee.TemporaryBadge.EndTime.ToLocalTime();
                        mTempBadgeEndDate = endTime.Date;
                        mTempBadgeEndTime = endTime.TimeOfDay;
                        OnPropertyChanged(nameof(TempBadgeEndDate));
                        OnPropertyChanged(nameof(TempBadgeEndTime));
                    }
                }
            }
        }

        /// <summary>
        /// Clears what belongs only to the previous employee: a pending photo path and image, any
        /// new password, and a pending login deletion.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            AssignPermissionsToProperties(permissions);
            NewImageFilePath = null;
            EmployeeImageSource = null;
            NewPassword = null;
            DeletedLogin = false;
        }

        /// <summary>
        /// The array is indexed by the integer values of Permissions, and a null array denies
        /// everything. The last three flags are written to fields without notification, because
        /// only command CanExecute checks read them.
        /// </summary>
        private void AssignPermissionsToProperties(bool[] permissions)
        {
            CanEditInfo = permissions != null && permissions[(int)Permissions.CanEditInfo];
            CanEditAdminAccess = permissions != null && permissions[(int)Permissions.CanEditAdminAccess];
            CanEditContactInfo = permissions != null && permissions[(int)Permissions.CanEditContactInfo];
            CanViewContactInfo = permissions != null && permissions[(int)Permissions.CanViewContactInfo];
            CanChangeHomeLocation = permissions != null && permissions[(int)Permissions.CanChangeHomeLocation];
            mCanEditBadge = permissions != null && permissions[(int)Permissions.CanEditBadge];
            mCanEditTempBadge = permissions != null && permissions[(int)Permissions.CanEditTempBadge];
            mCanEditPhoto = permissions != null && permissions[(int)Permissions.CanEditPhoto];
        }

        /// <summary>
        /// Starts an unsaved employee with Id -1 in the given home location and the device default
        /// language, and sets IsNew last, once everything else is in place.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            WcfEmployee employee = new WcfEmployee()
            {
                Id = -1,
                HomeLocationId = homeLocationId
            };
            Employee = employee;
            // If the previous selection was already the first entry, the setter does nothing and
            // Employee.Language is left at the new object's value.
            SelectedLanguageChoice = LanguageChoices.First();

            using (DbConnection dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConn.Open();
                WcfLocation homeLocation = new WcfLocationGetter(dbConn).GetByPrimaryKey(employee.HomeLocationId);
                if (homeLocation != null)
                    HomeLocation = new LocationTreeDisplay(homeLocation);
            }
            IsNew = true;
        }

        /// <summary>
        /// Set only by OnPasswordChanged and cleared on every new selection;
        /// GetEmployeeAccessUpdate reads it.
        /// </summary>
        public SecureString NewPassword { get; private set; }
        /// <summary>
        /// Set by ClearLoginExecute, cleared by a new password or a new selection, and takes
        /// precedence over NewPassword in GetEmployeeAccessUpdate.
        /// </summary>
        public bool DeletedLogin { get; private set; }

        #region Commands
        public ICommand ChangePhotoCommand { get; }
        public ICommand ClearPhotoCommand { get; }
        public ICommand ChangeBadgeCommand { get; }
        public ICommand ClearBadgeCommand { get; }
        public ICommand ChangeTempBadgeCommand { get; }
        public ICommand ClearTempBadgeCommand { get; }
        public ICommand ChangeHomeLocationCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand ClearLoginCommand { get; }

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        public bool CanEditAdminAccess
        {
            get { return mCanEditAdminAccess; }
            set
            {
                if (mCanEditAdminAccess != value)
                {
                    mCanEditAdminAccess = value;
                    OnPropertyChanged(nameof(CanEditAdminAccess));
                }
            }
        }

        public bool CanEditContactInfo
        {
            get { return mCanEditContactInfo; }
            set
            {
                if (mCanEditContactInfo != value)
                {
                    mCanEditContactInfo = value;
                    OnPropertyChanged(nameof(CanEditContactInfo));
                }
            }
        }

        public bool CanViewContactInfo
        {
            get { return mCanViewContactInfo; }
            set
            {
                if (mCanViewContactInfo != value)
                {
                    mCanViewContactInfo = value;
                    OnPropertyChanged(nameof(CanViewContactInfo));
                }
            }
        }

        public bool CanChangeHomeLocation
        {
            get { return mCanChangeHomeLocation; }
            set
            {
                if (mCanChangeHomeLocation != value)
                {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged(nameof(CanChangeHomeLocation));
                }
            }
        }
        #endregion Commands

        #region Command Handlers

        /// <summary>
        /// A primary badge can only be scanned in when none is assigned, so replacing one means
        /// clearing it first.
        /// </summary>
        private bool ChangeBadgeCanExecute()
        {
            return mEmployee != null && mCanEditBadge && mEmployee.Badge == null;
        }

        /// <summary>
        /// Same rule as the primary badge: a temporary badge is added only when none exists.
        /// </summary>
        private bool ChangeTempBadgeCanExecute()
        {
            return mEmployee != null && mCanEditTempBadge && mEmployee.TemporaryBadge == null;
        }

        private void ChangeBadgeExecute()
        {
            // The scan overlay calls OnBadgeScanReceived with the scanned text; 10000, false and a
            // null employee are passed to the overlay as they stand.
            new UserScanRequestVM(
                GUIStrings.ScanNewBadge,
                OnBadgeScanReceived,
                mInfo,
                10000,
                false, (WcfEmployee)null
            ).Launch();
        }

        private void ChangeTempBadgeExecute()
        {
            new UserScanRequestVM(
                GUIStrings.ScanTempBadge,
                OnTempBadgeScanReceived,
                mInfo,
                10000,
                false, (WcfEmployee)null
            ).Launch();
        }

        private bool ClearBadgeCanExecute()
        {
            // Enabled only while a badge is present and the badge permission was granted.
            return mEmployee?.Badge != null && mCanEditBadge;
        }

        private bool ClearTempBadgeCanExecute()
        {
            return mEmployee?.TemporaryBadge != null && mCanEditTempBadge;
        }

        private void ClearBadgeExecute()
        {
            if (Employee != null)
                Employee.Badge = null;
        }

        private void ClearTempBadgeExecute()
        {
            if (Employee != null)
                Employee.TemporaryBadge = null;
        }

        private void OnBadgeScanReceived(string badge)
        {
            // Scanned text is logged as it arrives, before any validation.
            Log.Write("User input: " + badge);
            if (ValidateBadgeScanResult(badge, true) && Employee != null)
            {
                Employee.Badge = badge;
                // Refreshes CanExecute so that Change Badge turns off and Clear Badge turns on now
                // that a badge is set.
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        private void OnTempBadgeScanReceived(string badge)
        {
            Log.Write("User input: " + badge);
            if (ValidateBadgeScanResult(badge, false) && Employee != null)
            {
                // A new temporary badge takes its expiry from the current date and time pickers,
                // converted from local time to UTC the same way UpdateTempBadgeData does.
                Employee.TemporaryBadge = new WcfTemporaryBadge()
                {
                    Badge = badge,
                    EmployeeId = Employee.Id,
                    EndTime = (TempBadgeEndDate + TempBadgeEndTime).ToUniversalTime()
                };
                ThreadHelper.RefreshCommandCanExecute();
            }
        }

        /// <summary>
        /// Checks a scanned badge before it is stored: null fails, a primary badge may not equal
        /// the temporary one and the reverse, and then the database validator checks it for this
        /// employee id. Each failure shows an overlay, except null, which is only logged.
        /// </summary>
        private bool ValidateBadgeScanResult(string badge, bool isPrimaryBadge)
        {
            if (badge == null)
                Log.Write("Null badge");
            else
            {
                ValidationError vError;
                bool isValid = false;
                if (isPrimaryBadge)
                {
                    // A primary badge is compared only with the temporary badge, and only when one
                    // exists.
                    if (Employee.TemporaryBadge != null && badge == Employee.TemporaryBadge.Badge)
                    {
                        new MessageOverlayVM(GUIStrings.BadgesCannotMatch, mInfo).Launch();
                        return false;
                    }
                }
                else if (badge == Employee.Badge)
                {
                    new MessageOverlayVM(GUIStrings.BadgesCannotMatch, mInfo).Launch();
                    return false;
                }

                using (DbConnection dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConn.Open();
                    // The validator runs on its own short connection; on failure vError carries
                    // the detail that is logged and shown in the error overlay.
                    isValid = WcfEmployeeValidator.ValidateBadge(badge, Employee.Id, dbConn, false, out vError);
                }

                if (!isValid)
                {
                    Log.Write(Log.Type.Diagnostic, vError.LogInfo());
                    // Both badge kinds report validation failures under the same new badge
                    // condition location.
                    new ErrorMessageOverlayVM(new ToolControlValidationException(ConditionLocations.EmployeeInfoEditorScanNewBadge, new List<ValidationError>() { vError }), mInfo).Launch();
                    return false;
                }
                else Log.Write("Badge scan is valid");
                return true;
            }
            return false;
        }

        public bool ChangePhotoCanExecute() =>
            mEmployee != null && mCanEditPhoto;

        /// <summary>
        /// Clearing is offered only while ImageUpdated holds a value, which OnNewPhotoSelected sets
        /// when it accepts a file.
        /// </summary>
        public bool ClearPhotoCanExecute() =>
            mEmployee?.ImageUpdated != null && mCanEditPhoto;

        /// <summary>
        /// Drops the pending photo and reloads the image for the employee without a file path.
        /// </summary>
        private void ClearPhotoExecute()
        {
            Employee.ImageUpdated = null;
            NewImageFilePath = null;
            EmployeeImageSource = new EmployeeImageGetter(Employee, mInfo.StreamInterface).ImageSource;
        }

        private void ChangePhotoExecute()
        {
            string filterStr = $"{GUIStrings.SelectNewValue}: {GUIStrings.EmployeeImage}";
            FilePickerTypes fpt = FilePickerTypes.Image;
            // The file picker opens for image files with a prompt built from the localized
            // strings, and OnNewPhotoSelected receives the chosen path or null.
            new FilePickerOverlayVM(filterStr, fpt, true, OnNewPhotoSelected, mInfo).Launch();
        }

        private void OnNewPhotoSelected(string path)
        {
            if (path != null)
            {
                Log.Write("User selected path " + path);
                // The getter loads the image from the chosen path and reports an unreadable file
                // through InvalidImageFile.
                EmployeeImageGetter photoGetter = new EmployeeImageGetter(Employee, mInfo.StreamInterface, path);
                ImageSource result = photoGetter.ImageSource;
                //If an error occurred, make note of it and do not set the path.
                if (photoGetter.InvalidImageFile)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.EmployeeInfoEditorChangeImage, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                }
                else
                {
                    EmployeeImageSource = result;
                    // The update time is UTC cut to whole seconds; together with NewImageFilePath
                    // it records that a new photo is pending.
                    Employee.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    NewImageFilePath = path;
                }
            }
            else Log.Write("Null path");
        }

        private bool ChangeHomeLocationCanExecute() =>
            CanChangeHomeLocation;

        private void ChangeHomeLocationExecute()
        {
            // Opens the location tree with the current home location preselected and passes
            // Permissions.CanAssignTools to the picker.
            new LocationTreePickerOverlayVM(mInfo, Permissions.CanAssignTools, GUIStrings.SelectHomeLocation, Employee.HomeLocationId, OnHomeLocationPicked).Launch();
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection != null)
            {
                // Both the displayed location and the employee's HomeLocationId are updated, so
                // the view and the saved record agree; a null selection changes nothing.
                HomeLocation = selection;
                Employee.HomeLocationId = selection.Id;
            }
            else Log.Write("Selection was null");
        }

        private bool ChangePasswordCanExecute()
        {
            // Needs admin access rights and the SelfContained authentication mode that
            // UpdateShowPassword detects.
            return CanEditAdminAccess && ShowPasswordChange;
        }
        private void ChangePasswordExecute()
        {
            // The overlay is told whether the employee has no user name yet, so it can also ask
            // for one; OnPasswordChanged receives the password and that name.
            new PasswordChangeOverlayVM(mInfo, GUIStrings.NewPassword, String.IsNullOrWhiteSpace(Employee.UserName),OnPasswordChanged, true, true).Launch();
        }

        /// <summary>
        /// A non-null userName is checked against the database for this employee before anything is
        /// stored; if it fails, neither the name nor the password is kept. A null result is only
        /// logged.
        /// </summary>
        private void OnPasswordChanged(SecureString result, string userName)
        {
            if (result != null)
            {
                if(userName != null)
                {

                    ValidationError vError;
                    bool isValid;
                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        isValid = WcfEmployeeValidator.ValidateUserName(userName, Employee.Id, conn, false, out vError);
                    }
                    if (!isValid)
                    {
                        Log.Write(Log.Type.Diagnostic, vError.LogInfo());
                        new ErrorMessageOverlayVM(new ToolControlValidationException(ConditionLocations.EmployeeInfoEditorChangeUsername, new List<ValidationError>() { vError }), mInfo).Launch();
                        return;
                    }
                    Log.Write("User name is valid");
                    Employee.UserName = userName;
                }
                // A new password cancels any pending login deletion, and the record is marked
                // dirty explicitly because the password is not a property of Employee.
                NewPassword = result;
                DeletedLogin = false;
                SetIsChanged();
            }
            else Log.Write("Null password");
        }

        private bool ClearLoginCanExecute()
        {
            return CanEditAdminAccess;
        }

        /// <summary>
        /// Clears the user name and flags the login for deletion; any NewPassword stays set, but
        /// GetEmployeeAccessUpdate returns the deletion first.
        /// </summary>
        private void ClearLoginExecute()
        {
            Employee.UserName = null;
            DeletedLogin = true;
        }
        #endregion Command Handlers

    }
}
