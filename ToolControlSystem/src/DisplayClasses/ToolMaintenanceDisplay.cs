using System;
using System.ComponentModel;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// One maintenance of a tool as the screens show and edit it, against the schedule of its
    /// master maintenance. It is overdue once its due date is reached or a count reaches its
    /// overdue limit; it is warned once its warning date is reached or a count comes within its
    /// warning of the overdue limit, the way the warning date lies WarningDays before the due date.
    /// </summary>
    public class ToolMaintenanceDisplay : NotifyPropertyChangedBase, IDisposable
    {
        private readonly WcfMasterMaintenance mMasterMaintenance;
        private bool mIsChanged;
        private bool mIsManagedOutOfBox;

        /// <summary>
        /// The schedule comes with the maintenance, so the master tool adds nothing to it.
        /// </summary>
        public ToolMaintenanceDisplay(WcfToolMaintenanceDisplay maintenance, WcfMasterTool masterTool)
        {
            ToolMaintenance = maintenance.ToolMaintenance;
            mMasterMaintenance = maintenance.MasterMaintenance;
            MaintenanceType = maintenance.Type?.DisplayName ?? maintenance.MasterMaintenance?.CustomText?.ToString();
            ToolMaintenance.PropertyChanged += OnToolMaintenancePropertyChanged;
        }

        public WcfToolMaintenance ToolMaintenance { get; }

        /// <summary>
        /// The name of the maintenance type, e.g. "Calibration".
        /// </summary>
        public string MaintenanceType { get; }

        /// <summary>
        /// Called whenever the maintenance changes, so its tool can work out its due state again.
        /// </summary>
        public Action MaintenanceChange { get; set; }

        public bool IsChanged
        {
            get { return mIsChanged; }
            private set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        /// <summary>
        /// Set from the tool: a tool managed out of its box shows its maintenance that way too.
        /// </summary>
        public bool IsManagedOutOfBox
        {
            get { return mIsManagedOutOfBox; }
            set
            {
                if (mIsManagedOutOfBox != value)
                {
                    mIsManagedOutOfBox = value;
                    OnPropertyChanged(nameof(IsManagedOutOfBox));
                }
            }
        }

        public bool IsMaintenanceAlerted =>
            IsDateReached(ToolMaintenance.DueDate)
            || IsCountReached(ToolMaintenance.Cycles, mMasterMaintenance?.OverdueMaintCycles, null)
            || IsCountReached(ToolMaintenance.Uses, mMasterMaintenance?.OverdueUses, null)
            || IsCountReached(ToolMaintenance.Issues, mMasterMaintenance?.OverdueIssues, null);

        public bool IsMaintenanceWarned =>
            IsDateReached(ToolMaintenance.WarningDate)
            || IsCountReached(ToolMaintenance.Cycles, mMasterMaintenance?.OverdueMaintCycles, mMasterMaintenance?.WarningMaintCycles)
            || IsCountReached(ToolMaintenance.Uses, mMasterMaintenance?.OverdueUses, mMasterMaintenance?.WarningUses)
            || IsCountReached(ToolMaintenance.Issues, mMasterMaintenance?.OverdueIssues, mMasterMaintenance?.WarningIssues);

        private static bool IsDateReached(DateTime? date)
        {
            return date.HasValue && date.Value <= DateTime.Now;
        }

        /// <summary>
        /// Example: overdue at 100 uses with a warning of 10 warns from 90 uses on. A limit of 0 or
        /// none never falls due.
        /// </summary>
        private static bool IsCountReached(uint? count, int? overdue, int? warning)
        {
            if (!count.HasValue || (overdue ?? 0) <= 0)
            {
                return false;
            }
            return count.Value >= overdue.Value - (warning ?? 0);
        }

        /// <summary>
        /// Records the maintenance as done now: the counts start again from zero and the next due
        /// and warning dates are counted from today.
        /// </summary>
        public void MaintenanceNow()
        {
            ToolMaintenance.DateLastMaintenance = DateTime.Now;
            ToolMaintenance.Cycles = 0;
            ToolMaintenance.Uses = 0;
            ToolMaintenance.Issues = 0;
            if (mMasterMaintenance?.OverdueDays != null)
            {
                ToolMaintenance.DueDate = DateTime.Now.Date.AddDays(mMasterMaintenance.OverdueDays.Value);
                ToolMaintenance.WarningDate = mMasterMaintenance.WarningDays.HasValue
                    ? ToolMaintenance.DueDate.Value.AddDays(-mMasterMaintenance.WarningDays.Value)
                    : (DateTime?)null;
            }
            IsChanged = true;
            MaintenanceChange?.Invoke();
        }

        /// <summary>
        /// Puts back the values as stored, dropping the edits. Nothing is put back when there is
        /// no stored maintenance.
        /// </summary>
        public void Restore(WcfToolMaintenance stored)
        {
            if (stored == null)
            {
                return;
            }
            ToolMaintenance.DateLastMaintenance = stored.DateLastMaintenance;
            ToolMaintenance.Cycles = stored.Cycles;
            ToolMaintenance.Uses = stored.Uses;
            ToolMaintenance.Issues = stored.Issues;
            ToolMaintenance.DueDate = stored.DueDate;
            ToolMaintenance.WarningDate = stored.WarningDate;
            IsChanged = false;
            MaintenanceChange?.Invoke();
        }

        private void OnToolMaintenancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsChanged = true;
            OnPropertyChanged(nameof(IsMaintenanceAlerted));
            OnPropertyChanged(nameof(IsMaintenanceWarned));
        }

        public void Dispose()
        {
            ToolMaintenance.PropertyChanged -= OnToolMaintenancePropertyChanged;
        }
    }
}
