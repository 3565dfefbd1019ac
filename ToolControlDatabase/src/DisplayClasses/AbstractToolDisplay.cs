/*
 * Holds the shared state of a tool display row and turns boolean flags into four
 * ConditionViewTypes indicators through ConditionViewHelper.UpdateConditionView, giving each
 * indicator a different subset of the flags. Derived classes change the flags through protected
 * setters or UpdateProcessStatusFlags. A change to an alert, issue, maintenance or
 * managed-out-of-box flag raises a notification and recomputes the indicators that read that flag,
 * so no separate refresh call is needed. Display strings come from a ToolDisplayFormatting object
 * created in the constructor and are cached on first read. Pocket, compartment and master tool
 * data feed the location and tolerance values.
 */
using System.Collections.ObjectModel;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Base for tool display rows. It derives four condition indicators from the status, issue,
    /// maintenance and managed-out-of-box flags, and raises change notifications when they change.
    /// </summary>
    public abstract class AbstractToolDisplay : Common.NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>, IToolDisplay
    {
        /// <summary>
        /// Built once in the constructor from the two format strings. PrimaryGridData and
        /// ToolDescriptionString read from it the first time each is requested.
        /// </summary>
        private readonly ToolDisplayFormatting mDisplayFormatting;

        /// <summary>
        /// Protected, so a derived class can reset this to null to make the next read format again.
        /// </summary>
        protected string mPrimaryGridData;
        protected string mToolDescriptionString;
        /// <summary>
        /// These two are exposed unchanged by IssuedToolDescriptionString and
        /// StatusDescriptionString. Only derived classes assign them, and no change notification is
        /// raised for them here.
        /// </summary>
        protected string mIssuedToolDescriptionString;
        protected string mStatusDescriptionString;

        /// <summary>
        /// Set only by UpdateProcessStatusFlags and read only by the indicator updates. Unlike the
        /// flags below, they have no property and raise no notification of their own.
        /// </summary>
        private bool mIsWaitingForCourier = false;
        private bool mIsInTransit = false;
        private bool mIsWaitingForEmployee = false;
        /// <summary>
        /// Each of these five flags has a protected setter. When the value changes, the setter
        /// notifies and then refreshes the overall indicator and the indicator tied to that flag.
        /// </summary>
        private bool mIsStatusAlerted;
        private bool mIsIssuedReturnable;
        private bool mIsIssuedNonReturnable;
        private bool mIsMaintenanceAlerted;
        private bool mIsMaintenanceWarned;

        /// <summary>
        /// The constructor computes none of these, so they keep the enum default until the first
        /// flag change or the first UpdateProcessStatusFlags call.
        /// </summary>
        private ConditionViewTypes mConditionViewCondition;
        private ConditionViewTypes mIssuedConditionViewCondition;
        private ConditionViewTypes mStatusConditionViewCondition;
        private ConditionViewTypes mMaintenanceConditionViewCondition;
        /// <summary>
        /// Protected fields. Writing them directly skips the change notification that the matching
        /// setters raise.
        /// </summary>
        protected bool mIsChanged;
        private bool mIsManagedOutOfBox;
        private decimal mQuantityAvailable;
        protected bool mIsIssued;

        public string PrimaryGridData
        {
            get
            {
                // Formatted once on first read and then cached. Clear the field to null to force a
                // new format.
                if (mPrimaryGridData == null)
                {
                    mPrimaryGridData = mDisplayFormatting.PrimaryGridData;
                }
                return mPrimaryGridData;
            }
        }

        public string ToolDescriptionString
        {
            get
            {
                // Cached the same way as PrimaryGridData.
                if (mToolDescriptionString == null)
                {
                    mToolDescriptionString = mDisplayFormatting.DetailsData;
                }
                return mToolDescriptionString;
            }
        }

        /// <summary>
        /// Virtual, so a derived row can compute this text instead of returning the stored field.
        /// </summary>
        public virtual string IssuedToolDescriptionString => mIssuedToolDescriptionString;

        public virtual string StatusDescriptionString => mStatusDescriptionString;

        public abstract string UserDefinedFieldTitle01 { get; }
        public abstract string UserDefinedFieldTitle02 { get; }
        public abstract bool IsIssuedForEmployee(int? employeeId = null);

        /// <summary>
        /// Returns a string that can be sorted
        /// </summary>
        public string ConditionSort => mConditionViewCondition.SortCode();

        /// <summary>
        /// A null status clears all three process flags, because the null-conditional comparison
        /// with an int is false.
        /// </summary>
        protected void UpdateProcessStatusFlags(WcfStatusType processStatus)
        {
            // All three compare the same Id, so a status that is not one of these three leaves all
            // three flags false.
            mIsWaitingForCourier = processStatus?.Id == (int)ToolStatuses.WaitingForCourier;
            mIsInTransit = processStatus?.Id == (int)ToolStatuses.InTransit;
            mIsWaitingForEmployee = processStatus?.Id == (int)ToolStatuses.WaitingForEmployee;
            // The overall, issued and status indicators are refreshed here.
            UpdateConditionViewCondition();
            UpdateIssuedConditionViewCondition();
            UpdateStatusConditionViewCondition();
        }

        public bool IsStatusAlerted
        {
            get { return mIsStatusAlerted; }
            protected set
            {
                // Every flag setter below does nothing when the value is unchanged, so no
                // redundant notifications or recalculations happen.
                if (mIsStatusAlerted != value)
                {
                    mIsStatusAlerted = value;
                    OnPropertyChanged(nameof(IsStatusAlerted));
                    // Each flag refreshes the overall indicator plus only the one specific
                    // indicator that depends on it.
                    UpdateConditionViewCondition();
                    UpdateStatusConditionViewCondition();
                }
            }
        }

        public bool IsIssuedReturnable
        {
            get { return mIsIssuedReturnable; }
            protected set
            {
                if (value != mIsIssuedReturnable)
                {
                    mIsIssuedReturnable = value;
                    OnPropertyChanged(nameof(IsIssuedReturnable));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                }
            }
        }

        public bool IsIssuedNonReturnable
        {
            get { return mIsIssuedNonReturnable; }
            protected set
            {
                if (mIsIssuedNonReturnable != value)
                {
                    mIsIssuedNonReturnable = value;
                    OnPropertyChanged(nameof(IsIssuedNonReturnable));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                }
            }
        }

        public bool IsMaintenanceAlerted
        {
            get { return mIsMaintenanceAlerted; }
            protected set
            {
                if (mIsMaintenanceAlerted != value)
                {
                    mIsMaintenanceAlerted = value;
                    OnPropertyChanged(nameof(IsMaintenanceAlerted));
                    // The base UpdateConditionViewCondition passes false for both maintenance
                    // arguments, so this recomputation changes the overall indicator only if a
                    // derived class overrides that method.
                    UpdateConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        public bool IsMaintenanceWarned
        {
            get { return mIsMaintenanceWarned; }
            protected set
            {
                if (value != mIsMaintenanceWarned)
                {
                    mIsMaintenanceWarned = value;
                    OnPropertyChanged(nameof(IsMaintenanceWarned));
                    UpdateConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        public ConditionViewTypes ConditionViewCondition
        {
            get { return mConditionViewCondition; }
            protected set
            {
                // The setter is protected, so a derived class may assign this directly. The next
                // flag change or UpdateProcessStatusFlags call overwrites it through
                // UpdateConditionViewCondition.
                if (value != mConditionViewCondition)
                {
                    mConditionViewCondition = value;
                    OnPropertyChanged(nameof(ConditionViewCondition));
                }
            }
        }

        public ConditionViewTypes IssuedConditionViewCondition
        {
            get { return mIssuedConditionViewCondition; }
            protected set
            {
                if (value != mIssuedConditionViewCondition)
                {
                    mIssuedConditionViewCondition = value;
                    OnPropertyChanged(nameof(IssuedConditionViewCondition));
                }
            }
        }

        /// <summary>
        /// The setter is private, so only UpdateStatusConditionViewCondition changes this value.
        /// The same holds for the maintenance indicator below and its own update method.
        /// </summary>
        public ConditionViewTypes StatusConditionViewCondition
        {
            get { return mStatusConditionViewCondition; }
            private set
            {
                if (value != mStatusConditionViewCondition)
                {
                    mStatusConditionViewCondition = value;
                    OnPropertyChanged(nameof(StatusConditionViewCondition));
                }
            }
        }

        public ConditionViewTypes MaintenanceConditionViewCondition
        {
            get { return mMaintenanceConditionViewCondition; }
            private set
            {
                if (value != mMaintenanceConditionViewCondition)
                {
                    mMaintenanceConditionViewCondition = value;
                    OnPropertyChanged(nameof(MaintenanceConditionViewCondition));
                }
            }
        }


        /// <summary>
        /// Virtual. Every base setter and UpdateProcessStatusFlags call this method, so they all
        /// pick up an override.
        /// </summary>
        protected virtual void UpdateConditionViewCondition()
        {
            // Overall indicator. The two maintenance arguments are always false, so maintenance
            // state never shows here.
            ConditionViewCondition = ConditionViewHelper.UpdateConditionView(
                IsStatusAlerted,
                IsManagedOutOfBox,
                IsIssuedReturnable,
                IsIssuedNonReturnable,
                false,
                false,
                mIsWaitingForCourier,
                mIsWaitingForEmployee,
                mIsInTransit);

        }

        /// <summary>
        /// Called from UpdateProcessStatusFlags, the two issued-flag setters and IsManagedOutOfBox.
        /// </summary>
        private void UpdateIssuedConditionViewCondition()
        {
            // Issued indicator. The status alert is left out.
            IssuedConditionViewCondition = ConditionViewHelper.UpdateConditionView(
                false,
                IsManagedOutOfBox,
                IsIssuedReturnable,
                IsIssuedNonReturnable,
                false,
                false,
                mIsWaitingForCourier,
                mIsWaitingForEmployee,
                mIsInTransit);

        }

        /// <summary>
        /// Called from UpdateProcessStatusFlags, IsStatusAlerted and IsManagedOutOfBox.
        /// </summary>
        private void UpdateStatusConditionViewCondition()
        {
            // Status indicator. Only the status alert and the managed-out-of-box flag count.
            StatusConditionViewCondition = ConditionViewHelper.UpdateConditionView(
                IsStatusAlerted,
                IsManagedOutOfBox,
                false,
                false,
                false,
                false,
                false,
                false,
                false);
        }

        /// <summary>
        /// Called only from the two maintenance setters and IsManagedOutOfBox. The process status
        /// flags are passed as false.
        /// </summary>
        private void UpdateMaintenanceConditionViewCondition()
        {
            // Maintenance indicator. The status alert is forced off so that only the maintenance
            // flags and managed-out-of-box count.
            var isStatusAlerted = false;
            var isMaintenanceAlerted = IsMaintenanceAlerted;
            var isMaintenanceWarned = IsMaintenanceWarned;

            MaintenanceConditionViewCondition = ConditionViewHelper.UpdateConditionView(
                isStatusAlerted,
                IsManagedOutOfBox,
                false,
                false,
                isMaintenanceAlerted,
                isMaintenanceWarned,
                false,
                false,
                false);
        }


        /// <summary>
        /// Not tied to any indicator; a change only raises a notification.
        /// </summary>
        public bool IsChanged
        {
            get { return mIsChanged; }
            protected set
            {
                if (value != mIsChanged)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        public bool IsManagedOutOfBox
        {
            get { return mIsManagedOutOfBox; }
            protected set
            {
                // Managed-out-of-box feeds all four indicators, so all of them are refreshed.
                if (value != mIsManagedOutOfBox)
                {
                    mIsManagedOutOfBox = value;
                    OnPropertyChanged(nameof(IsManagedOutOfBox));
                    UpdateConditionViewCondition();
                    UpdateIssuedConditionViewCondition();
                    UpdateStatusConditionViewCondition();
                    UpdateMaintenanceConditionViewCondition();
                }
            }
        }

        public decimal QuantityAvailable
        {
            get { return mQuantityAvailable; }
            protected set
            {
                // Decimals are compared by value, so changing 1.0 to 1.00 counts as no change and
                // raises no notification.
                if (mQuantityAvailable != value)
                {
                    mQuantityAvailable = value;
                    OnPropertyChanged(nameof(QuantityAvailable));
                }
            }
        }

        /// <summary>
        /// Abstract with a protected setter, so each derived row supplies its own read-only status
        /// list and can replace it.
        /// </summary>
        public abstract ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; protected set; }

        /// <summary>
        /// These info objects are plain auto-properties. Assigning them raises no notification, and
        /// the text properties that read them do not notify either.
        /// </summary>
        public WcfTool ToolInfo { get; protected set; }

        public WcfPocket PocketInfo { get; protected set; }

        public WcfCompartment CompartmentInfo { get; protected set; }

        /// <summary>
        /// Tolerance and its source come from the pocket, so both are notified when the pocket is
        /// replaced.
        /// </summary>
        public void PocketRefresh(WcfPocket newPocket)
        {
            // Only the two tolerance properties are announced here. Drawer and LocationInfo also
            // read PocketInfo but get no notification from this method.
            PocketInfo = newPocket;
            OnPropertyChanged(nameof(Tolerance));
            OnPropertyChanged(nameof(ToleranceSource));
        }

        public int? Drawer
        {
            get
            {
                // Null when there is no pocket or when the pocket has no drawer.
                return PocketInfo?.Drawer;
            }
        }

        public virtual string LocationInfo
        {
            get
            {
                // A drawer takes precedence over a compartment. With neither one, the location is
                // null.
                if (PocketInfo?.Drawer != null)
                {
                    // Example: a pocket with Drawer 3 gives the drawer abbreviation, a space and
                    // 3, whatever CompartmentInfo holds.
                    return $"{GUIStrings.DrawerAbbrev} {PocketInfo.Drawer}";
                }
                else if (CompartmentInfo != null)
                {
                    // Reached only when the pocket is missing or has no drawer.
                    return $"{GUIStrings.Door} {CompartmentInfo.CompartmentNumber}";
                }
                return null;
            }
        }

        /// <summary>
        /// The pocket tolerance wins over the master tool default. Null means neither has a value.
        /// </summary>
        public int? Tolerance => PocketInfo?.Tolerance ?? MasterTool?.DefaultTolerance;

        public string ToleranceSource
        {
            // Example: a pocket tolerance of 0 is not null, so Tolerance is 0 and the source is
            // Custom. A null pocket tolerance with a master default of 5 gives 5 and MasterTool.
            get
            {
                // This must follow the same precedence as Tolerance. When both are null, the
                // device default is reported.
                if (PocketInfo?.Tolerance != null)
                {
                    return GUIStrings.Custom;
                }
                else if (MasterTool?.DefaultTolerance != null)
                {
                    return GUIStrings.MasterTool;
                }
                else
                {
                    return GUIStrings.DeviceDefault;
                }
            }
        }

        public WcfMasterTool MasterTool { get; protected set; }

        public WcfUnit IssueUnit { get; protected set; }

        /// <summary>
        /// Virtual, so a derived class may compute the issued state itself. The base setter
        /// notifies only when the stored field changes.
        /// </summary>
        public virtual bool IsIssued
        {
            get { return mIsIssued; }
            protected set
            {
                if (mIsIssued != value)
                {
                    mIsIssued = value;
                    OnPropertyChanged(nameof(IsIssued));
                }
            }
        }

        public bool IsPersonalTool { get; }


        /// <summary>
        /// An abstract class is only constructed through a derived constructor, and that
        /// constructor runs after this one.
        /// </summary>
        public AbstractToolDisplay(string primaryStringFormat, string detailsStringFormat)
        {
            // The formatter gets a reference to this row before the derived constructor has run.
            // The cached strings are produced later, on the first read of PrimaryGridData or
            // ToolDescriptionString.
            mDisplayFormatting = new ToolDisplayFormatting(this, primaryStringFormat, detailsStringFormat);
        }

    }
}
