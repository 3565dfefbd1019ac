using System;
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// One status of a tool as the screens show and edit it. IsActive is the edited state; the
    /// state the status was loaded with is kept, so IsChanged and Undo compare with it. A status
    /// that was not active when loaded and is no longer active is deleted from its tool.
    /// </summary>
    public class ToolStatusDisplay : NotifyPropertyChangedBase, IToolStatusDisplay
    {
        private readonly bool mWasActive;
        private bool mIsActive;
        private bool mCanClear;
        private bool mToolIsManagedOutOfBox;

        /// <summary>
        /// A status loaded with its tool: active, and unchanged.
        /// </summary>
        public ToolStatusDisplay(WcfToolStatusDisplay status)
            : this(status.ToolStatus, status.StatusType, status.Employee, true, StatusLogReasons.Normal, true)
        {
        }

        /// <summary>
        /// A status that is new to its tool; with isActive true it counts as set by this edit.
        /// </summary>
        public ToolStatusDisplay(WcfToolStatus toolStatus, WcfStatusType statusType, WcfEmployee employee, bool isActive,
            StatusLogReasons logReason = StatusLogReasons.Normal)
            : this(toolStatus, statusType, employee, isActive, logReason, false)
        {
        }

        private ToolStatusDisplay(WcfToolStatus toolStatus, WcfStatusType statusType, WcfEmployee employee, bool isActive,
            StatusLogReasons logReason, bool wasActive)
        {
            ToolStatus = toolStatus;
            StatusType = statusType;
            Employee = employee;
            LogReason = logReason;
            mIsActive = isActive;
            mWasActive = wasActive;
            ClearCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => CanClear,
                ExecuteDelegate = x => Clear()
            };
        }

        public WcfToolStatus ToolStatus { get; }

        public WcfStatusType StatusType { get; }

        /// <summary>
        /// The employee who applied the status.
        /// </summary>
        public WcfEmployee Employee { get; }

        public StatusLogReasons LogReason { get; }

        /// <summary>
        /// Called with this status whenever it is set, cleared or undone to another state.
        /// </summary>
        public Action<ToolStatusDisplay> ToolStatusChange { get; set; }

        public ICommand ClearCommand { get; }

        public bool IsActive
        {
            get { return mIsActive; }
            private set
            {
                if (mIsActive != value)
                {
                    mIsActive = value;
                    OnPropertyChanged(nameof(IsActive));
                    OnPropertyChanged(nameof(IsChanged));
                    ToolStatusChange?.Invoke(this);
                }
            }
        }

        public bool IsChanged => mIsActive != mWasActive;

        public bool IsDeleted => !mIsActive && !mWasActive;

        public bool CanClear
        {
            get { return mCanClear; }
            set
            {
                if (mCanClear != value)
                {
                    mCanClear = value;
                    OnPropertyChanged(nameof(CanClear));
                }
            }
        }

        /// <summary>
        /// Whether the tool this status belongs to is managed out of its box, by this or another
        /// status.
        /// </summary>
        public bool ToolIsManagedOutOfBox
        {
            get { return mToolIsManagedOutOfBox; }
            set
            {
                if (mToolIsManagedOutOfBox != value)
                {
                    mToolIsManagedOutOfBox = value;
                    OnPropertyChanged(nameof(ToolIsManagedOutOfBox));
                }
            }
        }

        public bool IsManagedOutOfBox => mIsActive && StatusType.Behavior == StatusTypeBehaviors.ManagedOutOfBox
                                         && StatusType.AllowsManagedOutOfBoxBehavior();

        public bool IsStatusAlerted => mIsActive && StatusType.Behavior.GetGenerateAlert();

        /// <summary>
        /// An alerted status is announced when its tool is issued.
        /// </summary>
        public bool IsAudioWarned => IsStatusAlerted;

        /// <summary>
        /// The change to send to the service: the status, set or cleared by this edit.
        /// </summary>
        public WcfToolStatusUpdate WcfUpdate => new WcfToolStatusUpdate(ToolStatus, Employee?.Id, LogReason, !mIsActive);

        public void Clear()
        {
            IsActive = false;
        }

        public void Reactivate()
        {
            IsActive = true;
        }

        /// <summary>
        /// Goes back to the state the status was loaded with.
        /// </summary>
        public void Undo()
        {
            IsActive = mWasActive;
        }

        /// <summary>
        /// Example: "Lost Smith, John 3/10/2020 9:15 AM", the applied time in local time.
        /// </summary>
        public string GetStatusDescriptionString()
        {
            var localApplied = ToolStatus.DateApplied.ToLocalTime();
            return string.Format("{0} {1} {2} {3}", StatusType.NameText, Employee?.DisplayName,
                localApplied.ToShortDateString(), localApplied.ToShortTimeString());
        }
    }
}
