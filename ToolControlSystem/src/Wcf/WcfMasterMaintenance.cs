using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the MasterMaintenance table: when the tools of a master tool fall due for one
    /// maintenance type, by days, maintenance cycles, uses or issues. Each overdue limit may have
    /// an earlier warning. Editing a limit calls ChangedCallback.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterMaintenance : ILoggable, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int MasterToolId { get; set; }
        [DataMember]
        public int MaintenanceTypeId { get; set; }

        /// <summary>
        /// The maintenance type's text, for display.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public WcfCustomText CustomText { get; set; }

        /// <summary>
        /// Called after a limit has been changed; it is not sent across the service.
        /// </summary>
        [field: NonSerialized]
        [IgnoreDataMember]
        public Action ChangedCallback { get; set; }

        [IsDbNullable]
        [DataMember]
        public int? OverdueDays { get => mOverdueDays; set => Set(ref mOverdueDays, value); }
        [IsDbNullable]
        [DataMember]
        public int? OverdueMaintCycles { get => mOverdueMaintCycles; set => Set(ref mOverdueMaintCycles, value); }
        [IsDbNullable]
        [DataMember]
        public int? OverdueUses { get => mOverdueUses; set => Set(ref mOverdueUses, value); }
        [IsDbNullable]
        [DataMember]
        public int? OverdueIssues { get => mOverdueIssues; set => Set(ref mOverdueIssues, value); }
        [IsDbNullable]
        [DataMember]
        public int? WarningDays { get => mWarningDays; set => Set(ref mWarningDays, value); }
        [IsDbNullable]
        [DataMember]
        public int? WarningMaintCycles { get => mWarningMaintCycles; set => Set(ref mWarningMaintCycles, value); }
        [IsDbNullable]
        [DataMember]
        public int? WarningUses { get => mWarningUses; set => Set(ref mWarningUses, value); }
        [IsDbNullable]
        [DataMember]
        public int? WarningIssues { get => mWarningIssues; set => Set(ref mWarningIssues, value); }

        /// <summary>
        /// Days until a new tool first falls due; OverdueDays is used when this is not set.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public int? InitialOverdueDays { get => mInitialOverdueDays; set => Set(ref mInitialOverdueDays, value); }

        /// <summary>
        /// Starts the maintenance record of one tool from this schedule: no maintenance done yet,
        /// every count at zero, and the due and warning dates counted in days from today.
        /// </summary>
        public WcfToolMaintenance ConvertToNewToolMaintenance(int toolId)
        {
            var toolMaintenance = new WcfToolMaintenance
            {
                ToolId = toolId,
                MasterMaintenanceId = Id,
                Cycles = 0,
                Uses = 0,
                Issues = 0
            };

            int? dueDays = InitialOverdueDays ?? OverdueDays;
            if (dueDays.HasValue)
            {
                toolMaintenance.DueDate = DateTime.Now.Date.AddDays(dueDays.Value);
                if (WarningDays.HasValue)
                    toolMaintenance.WarningDate = toolMaintenance.DueDate.Value.AddDays(-WarningDays.Value);
            }

            return toolMaintenance;
        }

        /// <summary>
        /// Only the limits that are set are logged.
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(MasterToolId)} = {MasterToolId}; ");
            sb.Append($"{nameof(MaintenanceTypeId)} = {MaintenanceTypeId}; ");
            Append(sb, nameof(OverdueDays), OverdueDays);
            Append(sb, nameof(OverdueMaintCycles), OverdueMaintCycles);
            Append(sb, nameof(OverdueUses), OverdueUses);
            Append(sb, nameof(OverdueIssues), OverdueIssues);
            Append(sb, nameof(WarningDays), WarningDays);
            Append(sb, nameof(WarningMaintCycles), WarningMaintCycles);
            Append(sb, nameof(WarningUses), WarningUses);
            Append(sb, nameof(WarningIssues), WarningIssues);
            Append(sb, nameof(InitialOverdueDays), InitialOverdueDays);

            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string name, int? value)
        {
            if (value.HasValue)
                sb.Append($"{name} = {value.Value}; ");
        }

        private void Set(ref int? field, int? value)
        {
            if (field != value)
            {
                field = value;
                ChangedCallback?.Invoke();
            }
        }

        #region Fields
        private int? mOverdueDays;
        private int? mOverdueMaintCycles;
        private int? mOverdueUses;
        private int? mOverdueIssues;
        private int? mWarningDays;
        private int? mWarningMaintCycles;
        private int? mWarningUses;
        private int? mWarningIssues;
        private int? mInitialOverdueDays;
        #endregion
    }
}
