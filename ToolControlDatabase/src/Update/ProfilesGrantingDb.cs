using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for ProfilesGranting: which profiles a holder of a profile may give to others.
    /// </summary>
    public class ProfilesGrantingDb : IDbUpdaterBulk<WcfProfileGranting>
    {
        private readonly DbConnection mDbConnection;

        public ProfilesGrantingDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(List<WcfProfileGranting> profilesGranting)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("GrantingProfileId", typeof(int));
                table.Columns.Add("TargetProfileId", typeof(int));
                profilesGranting.ForEach(pg => table.Rows.Add(pg.GrantingProfileId, pg.TargetProfileId));
                DalFactory.BulkInsert(mDbConnection, "ProfilesGranting", table);
            }
        }

        public List<WcfProfileGranting> GetProfilesGrantingList()
        {
            return Get("SELECT GrantingProfileId, TargetProfileId FROM ProfilesGranting", null);
        }

        /// <summary>
        /// The profiles that the given profile may grant.
        /// </summary>
        public List<WcfProfileGranting> GetProfilesGrantingForId(int profileId)
        {
            return Get("SELECT GrantingProfileId, TargetProfileId FROM ProfilesGranting WHERE GrantingProfileId = @profileId", profileId);
        }

        /// <summary>
        /// The protected profiles that the given profile may grant.
        /// </summary>
        public List<WcfProfileGranting> GetProtectedProfilesGranting(int profileId)
        {
            return Get(@"SELECT pg.GrantingProfileId, pg.TargetProfileId FROM ProfilesGranting pg
                INNER JOIN Profiles p ON p.ID = pg.TargetProfileId
                WHERE pg.GrantingProfileId = @profileId AND p.Protected = 1", profileId);
        }

        /// <summary>
        /// The active profiles that any profile the employee holds at the location or one of its
        /// ancestors, directly or through a group, may grant.
        /// </summary>
        public List<NameId> GetProfilesGrantableByEmployeeAtLocation(int employeeId, int locationId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT DISTINCT p.ID, p.Name FROM ProfilesGranting pg
                INNER JOIN Profiles p ON p.ID = pg.TargetProfileId
                WHERE p.ReplacementProfileId IS NULL AND pg.GrantingProfileId IN
                (SELECT elp.ProfileId FROM Employees_Locations_Profiles elp
                    INNER JOIN LocationsClosure tree ON tree.Ancestor = elp.LocationId
                    WHERE elp.EmployeeId = @employeeId AND tree.Descendant = @locationId
                 UNION
                 SELECT glp.ProfileId FROM Groups_Locations_Profiles glp
                    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                    INNER JOIN LocationsClosure tree ON tree.Ancestor = glp.LocationId
                    WHERE eg.EmployeeId = @employeeId AND tree.Descendant = @locationId)
                ORDER BY p.Name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                var profiles = new List<NameId>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        profiles.Add(new NameId(Convert.ToInt32(dr["ID"]), Convert.ToString(dr["Name"])));
                    }
                }
                return profiles;
            }
        }

        /// <summary>
        /// Removes the rows in which the profile grants or is granted.
        /// </summary>
        public void RemoveAllProfilesGranting(int profileId)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM ProfilesGranting WHERE GrantingProfileId = @profileId OR TargetProfileId = @profileId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Replaces what the profile may grant with the given list.
        /// </summary>
        public void UpdateProfilesGrantingForMaster(int profileId, WcfProfileGranting[] profilesGranted)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM ProfilesGranting WHERE GrantingProfileId = @profileId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId));
                command.ExecuteNonQuery();
            }
            foreach (var granted in profilesGranted)
            {
                using (var command = DalFactory.GetDbCommand("INSERT INTO ProfilesGranting (GrantingProfileId, TargetProfileId) VALUES (@profileId, @targetProfileId)", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetProfileId", SqlDbType.Int, granted.TargetProfileId));
                    command.ExecuteNonQuery();
                }
            }
        }

        private List<WcfProfileGranting> Get(string query, int? profileId)
        {
            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                if (profileId.HasValue)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, profileId.Value));
                }
                var grantings = new List<WcfProfileGranting>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        grantings.Add(new WcfProfileGranting
                        {
                            GrantingProfileId = Convert.ToInt32(dr["GrantingProfileId"]),
                            TargetProfileId = Convert.ToInt32(dr["TargetProfileId"])
                        });
                    }
                }
                return grantings;
            }
        }
    }
}
