/*
 * Carries the outcome of a login: the employee, the chosen work location with its parent id, the
 * generic location, the work order, a condition result and the hardware-bypass and audit flags.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
    public class LogInCompleteData
    {
        public WcfEmployee Employee { get; set; }
        public WcfLocation WorkLocation { get; set; }
        public int? WorkLocationParentId { get; set; }
        public WcfLocationGeneric LocationGeneric { get; set; }
        public string WorkOrder { get; set; }
        public ConditionCodes Result { get; set; }
        public bool HardwareBypassed { get; set; }
        public bool AuditMode { get; set; }

        /// <summary>
        /// Builds a new instance and assigns every property from this one; it calls no copy on the
        /// member objects themselves, so Employee, WorkLocation and LocationGeneric refer to
        /// whatever this instance refers to.
        /// </summary>
        public LogInCompleteData Copy()
        {
            LogInCompleteData data = new LogInCompleteData
            {
                Employee = Employee,
                WorkLocation = WorkLocation,
                WorkLocationParentId = WorkLocationParentId,
                LocationGeneric = LocationGeneric,
                WorkOrder = WorkOrder,
                Result = Result,
                HardwareBypassed = HardwareBypassed,
                AuditMode = AuditMode
            };

            return data;
        }
    }
}
