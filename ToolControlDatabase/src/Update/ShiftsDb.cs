using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Shifts (named working hours employees are assigned to).
    /// </summary>
    public class ShiftsDb : IDbUpdater<WcfShift>, IDbUpdaterBulk<WcfShift>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public ShiftsDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service database, where employees moved off a deleted shift are logged.
        /// </summary>
        public ShiftsDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfShift shift)
        {
            shift.Id = Insert(mDbConnection, "Shifts", mUseDbIdentity, "ID", shift.Id, Values(shift));
        }

        public void Add(List<WcfShift> shifts)
        {
            var db = new ShiftsDb(mDbConnection, false);
            shifts.ForEach(db.Add);
        }

        public void Update(WcfShift shift)
        {
            DbRowHelper.Update(mDbConnection, "Shifts", V("ID", SqlDbType.Int, shift.Id), Values(shift));
        }

        public void Delete(WcfShift shift)
        {
            DbRowHelper.Delete(mDbConnection, "Shifts", V("ID", SqlDbType.Int, shift.Id));
        }

        /// <summary>
        /// Frees the name when another shift holds it (databases that take rows from the service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "Shifts", "Name", name, id);
        }

        /// <summary>
        /// Takes every employee off the shift (their shift becomes none) before it is deleted.
        /// Built with a LogInfo, each employee's change is logged and returned.
        /// </summary>
        public List<WcfEventLog> SwapShiftForAllEmployees(int shiftId)
        {
            var logs = new List<WcfEventLog>();
            if (mLogInfo != null)
            {
                var eventLogDb = new EventLogDb(mDbConnection, mUseDbIdentity);
                var getter = new WcfEmployeeGetter(mDbConnection);
                foreach (int employeeId in ReadInts(mDbConnection, "SELECT ID FROM Employees WHERE ShiftID = @shiftId", V("@shiftId", SqlDbType.Int, shiftId)))
                {
                    WcfEmployee previous = getter.GetByPrimaryKey(employeeId);
                    WcfEmployee changed = getter.GetByPrimaryKey(employeeId);
                    if (previous == null)
                        continue;
                    changed.ShiftId = null;
                    List<WcfEventLog> events = EmployeeChangeLogger.LogChanges(changed, previous, mLogInfo);
                    events.ForEach(eventLogDb.AddEventLog);
                    logs.AddRange(events);
                }
            }
            Execute(mDbConnection, "UPDATE Employees SET ShiftID = NULL WHERE ShiftID = @shiftId", V("@shiftId", SqlDbType.Int, shiftId));
            return logs;
        }

        private static DbValue[] Values(WcfShift shift)
        {
            return new[]
            {
                V("Name", SqlDbType.NVarChar, shift.Name ?? string.Empty),
                V("StartTime", SqlDbType.Int, shift.StartTime),
                V("EndTime", SqlDbType.Int, shift.EndTime),
                V("DayCode", SqlDbType.Int, shift.DayCode)
            };
        }
    }
}
