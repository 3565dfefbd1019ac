/*
 * Edits a single audit type in the sub-editor. ChangeSelection loads a stored record and its
 * filter links from the database; CreateNew builds a blank record; GetUpdate packs the edits into
 * a WcfAuditTypeUpdate. The AuditType and Instructions setters attach property-change handlers
 * that share one mIsChanged flag, so Changed fires once per loaded object no matter which of the
 * two is edited first. The ToolType decides which filter applies: Tool types use the
 * maintenance-type filter and Item types use the status-type filter. AuditTypesFilterVM below
 * gives other editors a combo-box filter over every stored audit type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using System.Windows;

using Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// View Model for the Audit Type types of the SubEditor
    /// </summary>
    public class AuditTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Supplies the database connection string and is handed on to both filters and to the
        /// instructions editor.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Raised on the first edit after an object is loaded, on any filter change, and whenever
        /// IsFiltered really changes.
        /// </summary>
        public event System.Action Changed;
        /// <summary>
        /// Calls when the object has been changed by another user
        /// </summary>
        public event System.Action ConflictingUpdate;

        public AuditTypeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // The callback calls Changed.Invoke() without a null check, so a handler must be
            // subscribed before either filter reports a change.
            MaintenanceTypesFilter = new MasterTools.MaintenanceTypes.MaintenanceTypesFilterVM(
                mInfo,
                () => Changed.Invoke());

            StatusTypesFilter = new Tools.StatusTypes.StatusTypesFilterVM(
                mInfo,
                () => Changed.Invoke());
        }

        /// <summary>
        /// Setting both properties to null goes through their setters, which detach the
        /// property-change handlers from the old objects.
        /// </summary>
        public void Dispose()
        {
            AuditType = null;
            Instructions = null;
        }

        /// <summary>
        /// Expects an audit type to be loaded, because AuditType is dereferenced below even when
        /// the first check fails.
        /// </summary>
        public WcfAuditTypeUpdate GetUpdate()
        {
            if (AuditType != null && Instructions != null)
            {
                // Copies the edited instruction text back into the audit type before it is sent.
                AuditType.CustomText = Instructions.GetResult();
            }

            // When the type cannot assume confirmation, AssumeConfirm is forced off so that an
            // earlier true value is not sent.
            if (!AuditType.CanAssumeConfirm)
            {
                AuditType.AssumeConfirm = false;
            }

            // An unfiltered audit type sends empty arrays for both lists. A filtered type with an
            // untouched selection sends null for its list, and an edited selection sends the
            // chosen ids.
            var result = new WcfAuditTypeUpdate()
            {
                AuditType = AuditType,
                Locations = null,
                MaintenanceTypes = Array.Empty<int>(),
                StatusTypes = Array.Empty<int>()
            };

            if (IsFiltered)
            {
                // Only the list that matches the tool type is replaced. For example, a Tool type
                // whose maintenance filter now holds ids 3 and 5 sends MaintenanceTypes [3, 5] and
                // an empty StatusTypes.
                switch (AuditType.ToolType)
                {
                    case AuditToolTypes.Item:
                        if (StatusTypesFilter.IsChanged)
                        {
                            result.StatusTypes = StatusTypesFilter.SelectedItems.Select(i => i.Id).ToArray();
                        }
                        else
                        {
                            result.StatusTypes = null;
                        }
                        break;

                    case AuditToolTypes.Tool:
                        if (MaintenanceTypesFilter.IsChanged)
                        {
                            result.MaintenanceTypes = MaintenanceTypesFilter.SelectedItems.Select(i => i.Id).ToArray();
                        }
                        else
                        {
                            result.MaintenanceTypes = null;
                        }
                        break;
                }
            }

            return result;
        }

        #region Properties
        /// <summary>
        /// Shared by the AuditType and Instructions handlers, and reset whenever either property is
        /// assigned.
        /// </summary>
        private bool mIsChanged;

        /// <summary>
        /// Gets and sets the currently edited audit type
        /// </summary>
        public WcfAuditType AuditType
        {
            get => mAuditType;
            // Detaches the handler from the previous object before replacing it, so edits to a
            // discarded record no longer raise Changed.
            private set
            {
                if (mAuditType != null)
                {
                    RemovePropertyChangeHandler(mAuditType);
                }
                mAuditType = value;
                mIsChanged = false;

                if (mAuditType != null)
                {
                    AddPropertyChangeHandler(mAuditType, (sender, e) =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }

                        // Switching to a tool type that does not support filtering turns
                        // IsFiltered off, and that setter raises Changed if the flag was set.
                        if (e.PropertyName == nameof(AuditType.ToolType) && !AuditType.ToolType.SupportsFiltering())
                        {
                            IsFiltered = false;
                        }
                    });
                }
                OnPropertyChanged();
            }
        }
        private WcfAuditType mAuditType;

        /// <summary>
        /// Both filters are created once in the constructor and cleared on every CreateNew and
        /// ChangeSelection.
        /// </summary>
        public Shared.SelectorLists.AbstractComboBoxFilterVM MaintenanceTypesFilter { get; }
        public Shared.SelectorLists.AbstractComboBoxFilterVM StatusTypesFilter { get; }

        //-----------------------------------------------------------------------
        private bool mIsNew;

        /// <summary>
        /// Gets and sets whether the screen is dealing with a new object update
        /// </summary>
        public bool IsNew
        {
            get => mIsNew;
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged();
                }
            }
        }

        //-----------------------------------------------------------------------
        private CustomText.CustomTextVM mInstructions;

        /// <summary>
        /// Gets the Custom Text for printing
        /// </summary>
        public CustomText.CustomTextVM Instructions
        {
            get => mInstructions;
            private set
            {
                if (mInstructions != null)
                {
                    RemovePropertyChangeHandler(mInstructions);
                }

                mInstructions = value;
                // Because SetupPropertiesForNewSelection assigns Instructions after AuditType,
                // this reset is the last one before the user starts editing.
                mIsChanged = false;

                if (mInstructions != null)
                {
                    AddPropertyChangeHandler(mInstructions, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }
                OnPropertyChanged();
            }
        }

        //-----------------------------------------------------------------------
        private bool mIsFiltered;

        /// <summary>
        /// Whether the audit type is filtered by maintenance or status types
        /// </summary>
        public bool IsFiltered
        {
            get => mIsFiltered;
            set
            {
                if (mIsFiltered != value)
                {
                    mIsFiltered = value;
                    OnPropertyChanged();
                    // ChangeSelection writes mIsFiltered directly, so loading a record does not
                    // pass through here and does not raise Changed.
                    Changed.Invoke();
                }
            }
        }

        //-----------------------------------------------------------------------
        private bool mCanEditInfo;

        /// <summary>
        /// If the user has permission to edit or change the status of this audit type
        /// </summary>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// The new record gets Id -1, a custom text with id -1 and empty text, and barcode-scan
        /// confirmation. Its non-null CustomText means an Instructions editor is always built for
        /// it.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            var type = new WcfAuditType()
            {
                Id = -1,
                CustomText = new WcfCustomText(-1, string.Empty),
                ConfirmationType = AuditConfirmationTypes.BarcodeScan
            };

            // The filters are cleared before the record is assigned, and IsNew is set last, after
            // permissions and instructions are ready.
            StatusTypesFilter.Clear();
            MaintenanceTypesFilter.Clear();
            AuditType = type;

            SetupPropertiesForNewSelection(permissions);
            IsNew = true;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            IsNew = false;

            using (DbConnection dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();

                // The getter's result may be null. In that case the switch takes the default
                // branch, and SetupPropertiesForNewSelection sets Instructions to null.
                AuditType = new WcfAuditTypeGetter(dbCon).GetByPrimaryKey(id);

                MaintenanceTypesFilter.Clear();
                StatusTypesFilter.Clear();

                // The record counts as filtered only if its stored links preselect at least one
                // entry. For example, an Item type linked to two status types sets mIsFiltered to
                // true.
                switch (AuditType?.ToolType)
                {
                    case AuditToolTypes.Tool:
                        MaintenanceTypesFilter.Preselect(new AuditTypesMaintenanceTypesDb(dbCon).GetMaintenanceTypesForAuditType(AuditType.Id), false);
                        mIsFiltered = MaintenanceTypesFilter.SelectedItems?.Count > 0;
                        break;

                    case AuditToolTypes.Item:
                        StatusTypesFilter.Preselect(new AuditTypesStatusTypesDb(dbCon).GetStatusTypesForAuditType(AuditType.Id), false);
                        mIsFiltered = StatusTypesFilter.SelectedItems?.Count > 0;
                        break;

                    default:
                        mIsFiltered = false;
                        break;
                }
                // The notification is raised by hand because the backing field was written
                // directly above.
                OnPropertyChanged(nameof(IsFiltered));
            }

            // This runs after the connection is disposed, because it needs no database access.
            SetupPropertiesForNewSelection(permissions);
        }

        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            AssignPermissionsToProperties(permissions);

            if (AuditType?.CustomText != null)
            {
                Instructions = new CustomText.CustomTextVM(
                    AuditType.CustomText,
                    ToolControlSystem.LocalizedText.GUIStrings.Name,
                    mInfo,
                    false);
            }
            else
            {
                Instructions = null;
            }
        }
        #endregion Public Methods

        #region Non-Public Methods

        private void AssignPermissionsToProperties(bool[] permissions)
        {
            // CanEditInfo is false when no permissions array is given. Otherwise it reads the
            // array at the permission's enum index, so the array must be long enough.
            CanEditInfo = (permissions != null) && (permissions[(int)Permissions.CAN_MODIFY_AUDIT_TYPES]);
        }
        #endregion Non-Public Methods
    }

    /// <summary>
    /// Provides the AddItem information for managing the list selection of audit types.
    /// </summary>
    public class AuditTypesFilterVM : AbstractComboBoxFilterVM
    {
        /// <summary>
        /// Hands the base the audit type update event from the display manager's event manager.
        /// </summary>
        public AuditTypesFilterVM(IDisplayManagerInfo info, Action changed)
            : base(info, changed, info.EventManager.GetEvent<AuditTypeUpdateEvent>())
        {
        }

        /// <summary>
        /// Loads every audit type on its own connection, which is closed before the list is
        /// returned.
        /// </summary>
        protected override IEnumerable<IScreenObject> GetAllItems()
        {
            List<WcfAuditType> lng_List;
            using (DbConnection dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();
                lng_List = new WcfAuditTypeGetter(dbCon).GetAll();
            }
            return lng_List;
        }

        /// <summary>
        /// Reads a single audit type by id on a fresh connection.
        /// </summary>
        protected override IScreenObject GetUpdatedItem(int itemId)
        {
            using (DbConnection dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();
                return new WcfAuditTypeGetter(dbCon).GetByPrimaryKey(itemId);
            }
        }
    }
}
