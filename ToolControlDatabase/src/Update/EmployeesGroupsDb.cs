using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.DisplayClasses;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for Employees_Groups, the group membership of employees. A relation holds the
    /// employee in Id1 and the group in Id2.
    /// </summary>
    public class EmployeesGroupsDb : IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;
        private readonly LogInfo mLogInfo;

        /// <summary>
        /// Changes are not logged.
        /// </summary>
        public EmployeesGroupsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Every change is written to the event log under logInfo and returned.
        /// </summary>
        public EmployeesGroupsDb(LogInfo logInfo) : this(logInfo.DbConnection)
        {
            mLogInfo = logInfo;
        }

        public void Add(List<WcfIdRelation> relations)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("EmployeeId", typeof(int));
                table.Columns.Add("GroupId", typeof(int));
                relations.ForEach(r => table.Rows.Add(r.Id1, r.Id2));
                DalFactory.BulkInsert(mDbConnection, "Employees_Groups", table);
            }
        }

        /// <summary>
        /// Makes the employee a member of exactly the given groups.
        /// </summary>
        public List<WcfEventLog> UpdateGroupsForEmployee(int employeeId, List<int> groupIds)
        {
            var current = GetMemberships("EmployeeId", employeeId).Select(r => r.Id2).ToList();
            var removed = current.Except(groupIds).Select(g => new WcfIdRelation { Id1 = employeeId, Id2 = g });
            var added = groupIds.Distinct().Except(current).Select(g => new WcfIdRelation { Id1 = employeeId, Id2 = g });
            return Apply(removed.ToList(), added.ToList());
        }

        /// <summary>
        /// Gives the group exactly the given members.
        /// </summary>
        public List<WcfEventLog> UpdateEmployeesForGroup(int groupId, List<int> employeeIds)
        {
            var current = GetMemberships("GroupId", groupId).Select(r => r.Id1).ToList();
            var removed = current.Except(employeeIds).Select(e => new WcfIdRelation { Id1 = e, Id2 = groupId });
            var added = employeeIds.Distinct().Except(current).Select(e => new WcfIdRelation { Id1 = e, Id2 = groupId });
            return Apply(removed.ToList(), added.ToList());
        }

        /// <summary>
        /// Every active group, marked when the employee is a member. A group is visible and
        /// editable where the viewing employee holds GroupManagement at its home location.
        /// </summary>
        public List<ObjectIsMemberDisplay> GetGroupMembersWithDisplayForEmployee(int employeeId, int viewingEmployeeId, Action onChangedCallback = null)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT g.ID, g.Name, g.HomeLocationID,
                    CASE WHEN eg.EmployeeId IS NULL THEN 0 ELSE 1 END AS IsMember,
                    COALESCE(viewPermission.IsVisible, 0) AS IsVisible
                FROM Groups g
                LEFT JOIN Employees_Groups eg ON eg.GroupId = g.ID AND eg.EmployeeId = @targetId
                LEFT JOIN " + QueryStrings.PermissionSubQuery(Permissions.GroupManagement) + @" viewPermission ON viewPermission.Descendant = g.HomeLocationID
                WHERE g.Deactivated = 0", mDbConnection))
            {
                return ReadMemberDisplays(command, employeeId, viewingEmployeeId, null, HotLinkTargetTypes.GroupsTab, onChangedCallback);
            }
        }

        /// <summary>
        /// Every active employee, marked when a member of the group. An employee is visible where
        /// the viewing employee holds View at the employee's home location, and editable when also
        /// canChange.
        /// </summary>
        public List<ObjectIsMemberDisplay> GetEmployeeMembersWithDisplayForGroup(int groupId, int viewingEmployeeId, bool canChange, Action onChangedCallback)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT e.ID, e.DisplayName, e.HomeLocationID,
                    CASE WHEN eg.GroupId IS NULL THEN 0 ELSE 1 END AS IsMember,
                    COALESCE(viewPermission.IsVisible, 0) AS IsVisible
                FROM Employees e
                LEFT JOIN Employees_Groups eg ON eg.EmployeeId = e.ID AND eg.GroupId = @targetId
                LEFT JOIN " + QueryStrings.PermissionSubQuery(Permissions.View) + @" viewPermission ON viewPermission.Descendant = e.HomeLocationID
                WHERE e.Deactivated = 0", mDbConnection))
            {
                return ReadMemberDisplays(command, groupId, viewingEmployeeId, canChange, HotLinkTargetTypes.EmployeesTab, onChangedCallback);
            }
        }

        private static List<ObjectIsMemberDisplay> ReadMemberDisplays(DbCommand command, int targetId, int viewingEmployeeId, bool? canChange,
            HotLinkTargetTypes type, Action onChangedCallback)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, targetId));
            command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewingEmployeeId));
            var displays = new List<ObjectIsMemberDisplay>();
            using (var dr = command.ExecuteReader())
            {
                while (dr.Read())
                {
                    bool isVisible = Convert.ToInt32(dr[4]) != 0;
                    displays.Add(new ObjectIsMemberDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), Convert.ToInt32(dr[2]),
                        Convert.ToInt32(dr[3]) != 0, isVisible, isVisible && (canChange ?? true), type, onChangedCallback));
                }
            }
            return displays;
        }

        private List<WcfIdRelation> GetMemberships(string column, int id)
        {
            using (var command = DalFactory.GetDbCommand("SELECT EmployeeId, GroupId FROM Employees_Groups WHERE " + column + " = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                var relations = new List<WcfIdRelation>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        relations.Add(new WcfIdRelation { Id1 = Convert.ToInt32(dr[0]), Id2 = Convert.ToInt32(dr[1]) });
                    }
                }
                return relations;
            }
        }

        private List<WcfEventLog> Apply(List<WcfIdRelation> removed, List<WcfIdRelation> added)
        {
            var logs = new List<WcfEventLog>();
            foreach (var relation in removed)
            {
                Execute("DELETE FROM Employees_Groups WHERE EmployeeId = @employeeId AND GroupId = @groupId", relation);
                if (mLogInfo != null)
                {
                    logs.Add(Employee_GroupLogBuilder.Deleted(mLogInfo.LogTime, mLogInfo.EmployeeId, relation.Id2, relation.Id1,
                        GetHomeLocationId("Employees", relation.Id1), GetHomeLocationId("Groups", relation.Id2)));
                }
            }
            foreach (var relation in added)
            {
                Execute("INSERT INTO Employees_Groups (EmployeeId, GroupId) VALUES (@employeeId, @groupId)", relation);
                if (mLogInfo != null)
                {
                    logs.Add(Employee_GroupLogBuilder.Added(mLogInfo.LogTime, mLogInfo.EmployeeId, relation.Id1, relation.Id2,
                        GetHomeLocationId("Employees", relation.Id1), GetHomeLocationId("Groups", relation.Id2)));
                }
            }
            if (logs.Count > 0)
            {
                new EventLogDb(mDbConnection, true).AddEventLogs(logs);
            }
            return logs;
        }

        private void Execute(string sql, WcfIdRelation relation)
        {
            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, relation.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, relation.Id2));
                command.ExecuteNonQuery();
            }
        }

        private int GetHomeLocationId(string table, int id)
        {
            using (var command = DalFactory.GetDbCommand("SELECT HomeLocationID FROM " + table + " WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? -1 : Convert.ToInt32(result);
            }
        }
    }
}
