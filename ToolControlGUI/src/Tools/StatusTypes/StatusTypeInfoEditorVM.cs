/*
 * Backs the detail panel for one status type: ChangeSelection reads the record from the database
 * into fields, the bound properties let the user edit them, and GetUpdateInfo packs them back into
 * a WcfStatusType for saving. Every edit goes through SetChanged, which raises Changed once per
 * loaded record until ChangeSelection clears the flag again. The name and abbreviation are child
 * CustomTextVM objects whose own property changes are hooked to SetChanged, and unhooked when
 * replaced or on Dispose. Whether the user may edit is read once in the constructor from the
 * current employee's permissions, and it gates the colour command.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlGUI.Shared;
using Common;

namespace ToolControlGUI.Tools.StatusTypes
{
    /// <summary>
    /// Implements IObjectEditorSubUI so a main editor can drive it as a child; only ChangeSelection
    /// loads data, since CreateNew throws.
    /// </summary>
    public class StatusTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Shared display context supplying the connection string, the current employee and the
        /// error handler factory used throughout.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// True once any edit has been made since the last ChangeSelection; it keeps Changed from
        /// firing more than once per load.
        /// </summary>
        private bool mIsChanged;
        private bool mCanEditInfo;
        private bool mAllowManagedOutOfBox;
        private bool mProtected;
        private bool mNotProtected;
        private CustomTextVM mNameText;
        private CustomTextVM mAbbrevText;
        private string mBackgroundColorString;
        private StatusTypeBehaviors mSelectedBehavior;
        private StatusTypeAndonCustomBehaviors mSelectedAndonCustomBehavior;
        private bool mSuppressAndonCustomBehavior;
        /// <summary>
        /// Id of the loaded status type, -1 until ChangeSelection runs; GetUpdateInfo sends it back
        /// as the record's Id.
        /// </summary>
        private int mSelectedId = -1;
        /// <summary>
        /// Each of these ten flags mirrors one bit of StatusTypeSupportedDevices; ChangeSelection
        /// splits the stored mask into them and GetUpdateInfo recombines them.
        /// </summary>
        private bool mToolboxEnabled;
        private bool mToolboxToolEnabled;
        private bool mLockerEnabled;
        private bool mLockerToolEnabled;
        private bool mToolcribEnabled;
        private bool mToolcribToolEnabled;
        private bool mDropOffBoxEnabled;
        private bool mDropOffBoxToolEnabled;
        private bool mPortalEnabled;
        private bool mPortalToolEnabled;
        private bool mPromptForClearAtReturn;
        private bool mPreventSetWhenPresent;

        public StatusTypeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // The connection lives only for this one permission lookup and is disposed before the
            // command is built.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // Combined permissions for the current employee are looked up at the root location
                // and indexed by ConfigureSystemPermission; the result is read once here and not
                // refreshed later.
                CanEditInfo = new ToolControlDatabase.Update.ProfileDb(conn).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[(int)Permissions.ConfigureSystemPermission];
            }

            // Errors raised while the command runs go through the error handler factory under this
            // condition location; the command can run only while CanEditInfo is true.
            ChangeColorCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.StatusTypeEditor_ChangeColor,
                HandlerType.DisplayOverlay_Background
            )
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => ChangeColorExecute()
            };
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public void Dispose()
        {
            // Detaches both text view models so they stop calling SetChanged; either may still be
            // null if no record was ever loaded.
            if (mNameText != null)
            {
                RemovePropertyChangeHandler(mNameText);
            }
            if (mAbbrevText != null)
            {
                RemovePropertyChangeHandler(mAbbrevText);
            }
        }

        public ICommand ChangeColorCommand { get; }

        private void ChangeColorExecute()
        {
            // The picker reports the user's choice through OnColorPicked; nothing is changed here.
            new ColorPickerOverlayVM(mInfo, OnColorPicked)
                .Launch();
        }

        private void OnColorPicked(System.Windows.Media.Brush newColor)
        {
            Log.Write($"User selected {newColor}");
            // A null brush leaves both the colour and the change flag untouched.
            if (newColor != null)
            {
                // Brush text is taken to be #AARRGGBB, as a solid colour brush prints it; dropping
                // the first three characters removes the # and the alpha, so #FF3366CC becomes
                // #3366CC.
                string newColorString = "#" + newColor.ToString().Substring(3);
                // Picking the colour that is already set does not mark the record as changed.
                if (newColorString != BackgroundColorString)
                {
                    BackgroundColorString = newColorString;
                    SetChanged();
                }
            }
        }

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public bool AllowManagedOutOfBox
        {
            get { return mAllowManagedOutOfBox; }
            set
            {
                mAllowManagedOutOfBox = value;
                OnPropertyChanged(nameof(AllowManagedOutOfBox));
            }
        }

        /// <summary>
        /// Setting Protected also sets NotProtected to its inverse; both setters are private, are
        /// set only from ChangeSelection and do not mark a change.
        /// </summary>
        public bool Protected
        {
            get { return mProtected; }
            private set
            {
                mProtected = value;
                NotProtected = !value;
                OnPropertyChanged(nameof(Protected));
            }
        }

        public bool NotProtected
        {
            get { return mNotProtected; }
            private set
            {
                mNotProtected = value;
                OnPropertyChanged(nameof(NotProtected));
            }
        }

        /// <summary>
        /// Replacing the text view model unhooks the old one before hooking the new one, so a
        /// discarded object cannot keep calling SetChanged.
        /// </summary>
        public CustomTextVM NameText
        {
            get { return mNameText; }
            private set
            {
                if (mNameText != null)
                {
                    RemovePropertyChangeHandler(mNameText);
                }
                mNameText = value;
                if (mNameText != null)
                {
                    AddPropertyChangeHandler(mNameText, SetChanged);
                }
                OnPropertyChanged(nameof(NameText));
            }
        }

        /// <summary>
        /// Same hook swapping as NameText, for the abbreviated name.
        /// </summary>
        public CustomTextVM AbbrevText
        {
            get { return mAbbrevText; }
            private set
            {
                if (mAbbrevText != null)
                {
                    RemovePropertyChangeHandler(mAbbrevText);
                }
                mAbbrevText = value;
                if (mAbbrevText != null)
                {
                    AddPropertyChangeHandler(mAbbrevText, SetChanged);
                }
                OnPropertyChanged(nameof(AbbrevText));
            }
        }

        /// <summary>
        /// Raises Changed only on the first edit after a load; later edits just leave the flag set
        /// until ChangeSelection clears it.
        /// </summary>
        private void SetChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Unlike the other editable values, this setter does not call SetChanged; OnColorPicked
        /// does that itself after comparing colours, and ChangeSelection sets it without marking a
        /// change.
        /// </summary>
        public string BackgroundColorString
        {
            get { return mBackgroundColorString; }
            set
            {
                mBackgroundColorString = value;
                OnPropertyChanged(nameof(BackgroundColorString));
            }
        }

        /// <summary>
        /// The three behaviour setters mark a change only when the value really differs, so a
        /// binding writing back the same value leaves the record unchanged.
        /// </summary>
        public StatusTypeBehaviors SelectedBehavior
        {
            get { return mSelectedBehavior; }
            set
            {
                if (mSelectedBehavior != value)
                {
                    mSelectedBehavior = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SelectedBehavior));
                }
            }
        }

        public StatusTypeAndonCustomBehaviors SelectedAndonCustomBehavior
        {
            get { return mSelectedAndonCustomBehavior; }
            set
            {
                if (mSelectedAndonCustomBehavior != value)
                {
                    mSelectedAndonCustomBehavior = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SelectedAndonCustomBehavior));
                }
            }
        }

        public bool SuppressAndonCustomBehavior
        {
            get { return mSuppressAndonCustomBehavior; }
            set
            {
                if (mSuppressAndonCustomBehavior != value)
                {
                    mSuppressAndonCustomBehavior = value;
                    SetChanged();
                    OnPropertyChanged(nameof(SuppressAndonCustomBehavior));
                }
            }
        }

        /// <summary>
        /// The device and return flags mark a change on every set, even when the value written
        /// equals the current one.
        /// </summary>
        public bool ToolboxEnabled
        {
            get { return mToolboxEnabled; }
            set
            {
                mToolboxEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(ToolboxEnabled));
            }
        }

        public bool ToolboxToolEnabled
        {
            get { return mToolboxToolEnabled; }
            set
            {
                mToolboxToolEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(ToolboxToolEnabled));
            }
        }

        public bool LockerEnabled
        {
            get { return mLockerEnabled; }
            set
            {
                mLockerEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(LockerEnabled));
            }
        }

        public bool LockerToolEnabled
        {
            get { return mLockerToolEnabled; }
            set
            {
                mLockerToolEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(LockerToolEnabled));
            }
        }

        public bool ToolcribEnabled
        {
            get { return mToolcribEnabled; }
            set
            {
                mToolcribEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(ToolcribEnabled));
            }
        }

        public bool ToolcribToolEnabled
        {
            get { return mToolcribToolEnabled; }
            set
            {
                mToolcribToolEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(ToolcribToolEnabled));
            }
        }

        public bool DropOffBoxEnabled
        {
            get { return mDropOffBoxEnabled; }
            set
            {
                mDropOffBoxEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(DropOffBoxEnabled));
            }
        }

        public bool DropOffBoxToolEnabled
        {
            get { return mDropOffBoxToolEnabled; }
            set
            {
                mDropOffBoxToolEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(DropOffBoxToolEnabled));
            }
        }

        public bool PortalEnabled
        {
            get { return mPortalEnabled; }
            set
            {
                mPortalEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(PortalEnabled));
            }
        }

        public bool PortalToolEnabled
        {
            get { return mPortalToolEnabled; }
            set
            {
                mPortalToolEnabled = value;
                SetChanged();
                OnPropertyChanged(nameof(PortalToolEnabled));
            }
        }

        public bool PromptForClearAtReturn
        {
            get { return mPromptForClearAtReturn; }
            set
            {
                mPromptForClearAtReturn = value;
                SetChanged();
                OnPropertyChanged(nameof(PromptForClearAtReturn));
            }
        }

        public bool PreventSetWhenPresent
        {
            get { return mPreventSetWhenPresent; }
            set
            {
                mPreventSetWhenPresent = value;
                SetChanged();
                OnPropertyChanged(nameof(PreventSetWhenPresent));
            }
        }

        /// <summary>
        /// Rebuilds the device mask from zero by OR-ing in one bit per enabled flag; with only
        /// toolbox and portal enabled the result is Toolbox | Portal, and with none it is 0.
        /// </summary>
        public WcfStatusType GetUpdateInfo()
        {
            StatusTypeSupportedDevices devices = 0;
            if (mToolboxEnabled)
            {
                devices |= StatusTypeSupportedDevices.Toolbox;
            }
            if (mToolboxToolEnabled)
            {
                devices |= StatusTypeSupportedDevices.ToolboxTool;
            }
            if (mLockerEnabled)
            {
                devices |= StatusTypeSupportedDevices.RfidLocker;
            }
            if (mLockerToolEnabled)
            {
                devices |= StatusTypeSupportedDevices.RfidLockerTool;
            }
            if (mToolcribEnabled)
            {
                devices |= StatusTypeSupportedDevices.ToolCrib;
            }
            if (mToolcribToolEnabled)
            {
                devices |= StatusTypeSupportedDevices.ToolCribTool;
            }
            if (mDropOffBoxEnabled)
            {
                devices |= StatusTypeSupportedDevices.DropOffBox;
            }
            if (mDropOffBoxToolEnabled)
            {
                devices |= StatusTypeSupportedDevices.DropOffBoxTool;
            }
            if (mPortalEnabled)
            {
                devices |= StatusTypeSupportedDevices.Portal;
            }
            if (mPortalToolEnabled)
            {
                devices |= StatusTypeSupportedDevices.PortalTool;
            }
            // NameText and AbbrevText are dereferenced here, so this needs an earlier
            // ChangeSelection that found a record.
            return new WcfStatusType
            {
                Id = mSelectedId,
                NameText = NameText.GetResult(),
                AbbrevText = AbbrevText.GetResult(),
                Behavior = SelectedBehavior,
                AndonLightBehavior = SelectedAndonCustomBehavior,
                SuppressCustomBehavior = SuppressAndonCustomBehavior,
                Protected = Protected,
                Background = BackgroundColorString,
                BlockSetPresent = PreventSetWhenPresent,
                ReturnClearPrompt = PromptForClearAtReturn,
                SupportedDevices = devices
            };
        }

        /// <summary>
        /// Loads one status type by id and makes it the edited record.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            // The id is stored even when no record matches; in that case every other value stays
            // as the previous selection left it.
            mSelectedId = id;
            WcfStatusType item;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                item = new WcfStatusTypeGetter(conn).GetByPrimaryKey(id);
            }
            if (item != null)
            {
                // The text view models are assigned through their setters so SetChanged gets
                // hooked to them; Protected and AllowManagedOutOfBox also use setters, which do
                // not mark a change.
                NameText = new CustomTextVM(item.NameText, GUIStrings.Name, mInfo);
                AbbrevText = new CustomTextVM(item.AbbrevText, GUIStrings.AbbrvName, mInfo);
                BackgroundColorString = item.Background;
                Protected = item.Protected;
                AllowManagedOutOfBox = item.AllowsManagedOutOfBoxBehavior();
                // The remaining values are written straight to their fields, bypassing setters
                // that would call SetChanged and raise Changed during a load.
                mPreventSetWhenPresent = item.BlockSetPresent;
                mPromptForClearAtReturn = item.ReturnClearPrompt;
                mSelectedBehavior = item.Behavior;
                mSelectedAndonCustomBehavior = item.AndonLightBehavior;
                mSuppressAndonCustomBehavior = item.SuppressCustomBehavior;
                // Each flag tests its own bit of the stored mask; a mask of Toolbox |
                // RfidLockerTool sets only mToolboxEnabled and mLockerToolEnabled.
                mToolboxEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.Toolbox) != 0;
                mToolboxToolEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.ToolboxTool) != 0;
                mLockerEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.RfidLocker) != 0;
                mLockerToolEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.RfidLockerTool) != 0;
                mToolcribEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.ToolCrib) != 0;
                mToolcribToolEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.ToolCribTool) != 0;
                mDropOffBoxEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.DropOffBox) != 0;
                mDropOffBoxToolEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.DropOffBoxTool) != 0;
                mPortalEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.Portal) != 0;
                mPortalToolEnabled = (item.SupportedDevices & StatusTypeSupportedDevices.PortalTool) != 0;
            }

            // An empty property name tells WPF bindings that every property changed, refreshing
            // the fields written directly above in one notification.
            OnPropertyChanged(String.Empty);
            // Cleared last, so the freshly loaded record starts out unchanged and the next edit
            // raises Changed again.
            mIsChanged = false;
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // Status types cannot be created from this panel; this always throws.
            throw new NotSupportedException();
        }
    }
}
