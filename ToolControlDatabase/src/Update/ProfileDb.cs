using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for the Profiles table. Each Permissions value is a bit column of the same
    /// name. A profile is active while its ReplacementProfileId is null.
    /// </summary>
    public class ProfileDb : IDbUpdater<WcfProfile>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;

        /// <summary>
        /// With useDbIdentity the database numbers new profiles; otherwise the profile's ID is
        /// written.
        /// </summary>
        public ProfileDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// For the service database, where the database numbers new profiles.
        /// </summary>
        public ProfileDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
        }

        private static List<string> PermissionNames => Enum.GetNames(typeof(Permissions)).ToList();

        /// <summary>
        /// A permission missing from the profile is stored as not allowed.
        /// </summary>
        private static void AddPermissionParameters(DbCommand command, WcfProfile profile)
        {
            foreach (string name in PermissionNames)
            {
                var task = (Permissions)Enum.Parse(typeof(Permissions), name);
                bool allowed = profile.Permissions?.FirstOrDefault(p => p.Task == task)?.Allowed ?? false;
                command.Parameters.Add(DalFactory.GetDbParameter("@" + name, SqlDbType.Bit, allowed));
            }
        }

        public void Add(WcfProfile profile)
        {
            var names = PermissionNames;
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO Profiles
            (" + (mUseDbIdentity ? string.Empty : "ID, ") + "Protected, Name, ReplacementProfileId" + string.Concat(names.Select(n => ", [" + n + "]")) + @")
            " + (mUseDbIdentity ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (" + (mUseDbIdentity ? string.Empty : "@id, ") + "@protected, @name, @replacementProfileId" + string.Concat(names.Select(n => ", @" + n)) + @");
            " + (mUseDbIdentity ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, profile.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@protected", SqlDbType.Bit, profile.Protected));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, profile.Name));
                command.Parameters.Add(DalFactory.GetDbParameter("@replacementProfileId", SqlDbType.Int, profile.ReplacementProfileId));
                AddPermissionParameters(command, profile);

                if (mUseDbIdentity)
                {
                    profile.Id = Convert.ToInt32(command.ExecuteScalar());
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes every column of the row with the profile's ID; with no such row nothing changes.
        /// </summary>
        public void Update(WcfProfile profile)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE Profiles SET
                Protected = @protected,
                Name = @name,
                ReplacementProfileId = @replacementProfileId" + string.Concat(PermissionNames.Select(n => ",\n[" + n + "] = @" + n)) + @"
            WHERE ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, profile.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@protected", SqlDbType.Bit, profile.Protected));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, profile.Name));
                command.Parameters.Add(DalFactory.GetDbParameter("@replacementProfileId", SqlDbType.Int, profile.ReplacementProfileId));
                AddPermissionParameters(command, profile);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The ID of the active profile with that name (ignoring case), or -1.
        /// </summary>
        public int GetActiveIdByName(string name)
        {
            using (var command = DalFactory.GetDbCommand("SELECT ID FROM Profiles WHERE Name = @name AND ReplacementProfileId IS NULL", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? -1 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Renames other active profiles holding the name, so the profile with the given ID can
        /// take it.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "Profiles", "Name", name, id, "ReplacementProfileId IS NULL");
        }

        /// <summary>
        /// Marks the profile replaced and moves its employee and group assignments to the
        /// replacement. Without a replacement the assignments are removed and the profile points at
        /// itself. The migration itself is logged by ProfileChangeLogger, so no further events
        /// come from here.
        /// </summary>
        public List<WcfEventLog> Delete(WcfProfile profile, WcfProfile replacementProfile)
        {
            string assignments = replacementProfile == null
                ? @"DELETE FROM Employees_Locations_Profiles WHERE ProfileId = @id;
                    DELETE FROM Groups_Locations_Profiles WHERE ProfileId = @id;"
                : @"UPDATE Employees_Locations_Profiles SET ProfileId = @replacementId WHERE ProfileId = @id;
                    UPDATE Groups_Locations_Profiles SET ProfileId = @replacementId WHERE ProfileId = @id;";
            using (var command = DalFactory.GetDbCommand(assignments + @"
                UPDATE Profiles SET ReplacementProfileId = @replacementId WHERE ID = @id;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, profile.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@replacementId", SqlDbType.Int, replacementProfile?.Id ?? profile.Id));
                command.ExecuteNonQuery();
            }
            profile.ReplacementProfileId = replacementProfile?.Id ?? profile.Id;
            return new List<WcfEventLog>();
        }

        /// <summary>
        /// Indexed by (int)Permissions. A permission is allowed when any profile the employee holds
        /// at the location or one of its ancestors, directly or through a group, allows it.
        /// </summary>
        public bool[] GetEmployeeCombinedPermissions(int employeeId, int locationId)
        {
            var permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().ToList();
            var combined = new bool[permissions.Count == 0 ? 0 : permissions.Max(p => (int)p) + 1];
            using (var command = DalFactory.GetDbCommand(@"SELECT p.* FROM Profiles p WHERE p.ID IN
                (SELECT elp.ProfileId FROM Employees_Locations_Profiles elp
                    INNER JOIN LocationsClosure tree ON tree.Ancestor = elp.LocationId
                    WHERE elp.EmployeeId = @employeeId AND tree.Descendant = @locationId
                 UNION
                 SELECT glp.ProfileId FROM Groups_Locations_Profiles glp
                    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    INNER JOIN LocationsClosure tree ON tree.Ancestor = glp.LocationId
                    WHERE eg.EmployeeId = @employeeId AND tree.Descendant = @locationId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        foreach (var permission in permissions)
                        {
                            combined[(int)permission] |= Convert.ToBoolean(dr[permission.ToString()]);
                        }
                    }
                }
            }
            return combined;
        }
    }
}
