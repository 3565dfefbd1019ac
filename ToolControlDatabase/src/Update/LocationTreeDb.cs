using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// The location tree, kept as a closure table: LocationsClosure holds a row for every
    /// ancestor/descendant pair with its distance (Depth), including each location with itself
    /// at depth 0. Also answers the permission questions that depend on the tree: a profile held
    /// at a location applies there and below.
    /// </summary>
    public class LocationTreeDb : IDbUpdaterBulk<WcfLocationClosure>
    {
        private readonly DbConnection mDbConnection;

        public LocationTreeDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        #region Tree Changes

        public void Add(List<WcfLocationClosure> links)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("Ancestor", typeof(int));
                table.Columns.Add("Descendant", typeof(int));
                table.Columns.Add("Depth", typeof(int));
                links.ForEach(l => table.Rows.Add(l.Ancestor, l.Descendant, l.Depth));
                DalFactory.BulkInsert(mDbConnection, "LocationsClosure", table);
            }
        }

        /// <summary>
        /// Adds the location Id2 as a new leaf under Id1: a row for each ancestor of Id1 and the
        /// row of Id2 with itself. A parent that is not in the tree gives only the self row.
        /// </summary>
        public void Add(WcfIdRelation parentChild)
        {
            Execute(mDbConnection, @"INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT Ancestor, @child, Depth + 1 FROM LocationsClosure WHERE Descendant = @parent AND @parent <> @child;
                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth) VALUES (@child, @child, 0);",
                V("@parent", SqlDbType.Int, parentChild.Id1), V("@child", SqlDbType.Int, parentChild.Id2));
        }

        public void AddSelfRelation(int locationId)
        {
            Execute(mDbConnection, "INSERT INTO LocationsClosure (Ancestor, Descendant, Depth) VALUES (@id, @id, 0)", V("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// Moves a location that has no children under a new parent.
        /// </summary>
        public void MoveLeaf(int locationId, int newParentId)
        {
            MoveSubTree(locationId, newParentId);
        }

        /// <summary>
        /// Moves the location with everything below it under a new parent.
        /// </summary>
        public void MoveSubTree(int locationId, int newParentId)
        {
            Execute(mDbConnection, @"DELETE FROM LocationsClosure
                WHERE Descendant IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id)
                  AND Ancestor NOT IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id);
                INSERT INTO LocationsClosure (Ancestor, Descendant, Depth)
                SELECT above.Ancestor, below.Descendant, above.Depth + below.Depth + 1
                FROM LocationsClosure above, LocationsClosure below
                WHERE above.Descendant = @parent AND below.Ancestor = @id;",
                V("@id", SqlDbType.Int, locationId), V("@parent", SqlDbType.Int, newParentId));
        }

        /// <summary>
        /// Puts the new location id in the place of the old one throughout the tree, so the old
        /// location's links belong to the new one.
        /// </summary>
        public void RemapSubTree(int oldLocationId, int newLocationId)
        {
            Execute(mDbConnection, @"UPDATE LocationsClosure SET Ancestor = @new WHERE Ancestor = @old;
                UPDATE LocationsClosure SET Descendant = @new WHERE Descendant = @old;",
                V("@old", SqlDbType.Int, oldLocationId), V("@new", SqlDbType.Int, newLocationId));
        }

        /// <summary>
        /// Moves the direct children of the location, with their subtrees, to the location's
        /// parent.
        /// </summary>
        public void MoveChildrenUpOneLevel(int locationId)
        {
            var parentId = new WcfLocationGetter(mDbConnection).GetByChildLocationId(locationId)?.Id;
            if (parentId == null)
            {
                return;
            }
            foreach (int childId in GetChildIds(locationId))
            {
                MoveSubTree(childId, parentId.Value);
            }
        }

        /// <summary>
        /// Replaces the whole tree with the given rows.
        /// </summary>
        public void ReplaceTree(List<WcfLocationClosure> links)
        {
            Execute(mDbConnection, "DELETE FROM LocationsClosure");
            Add(links);
        }

        #endregion Tree Changes

        #region Tree Queries

        public List<WcfLocationClosure> GetCompleteLinkList()
        {
            return ReadRows(mDbConnection, "SELECT Ancestor, Descendant, Depth FROM LocationsClosure", dr =>
                new WcfLocationClosure { Ancestor = Convert.ToInt32(dr[0]), Descendant = Convert.ToInt32(dr[1]), Depth = Convert.ToInt32(dr[2]) });
        }

        /// <summary>
        /// Parent (Id1) and child (Id2) of every location but the root.
        /// </summary>
        public List<WcfIdRelation> GetParentChildList()
        {
            return ReadRows(mDbConnection, "SELECT Ancestor, Descendant FROM LocationsClosure WHERE Depth = 1", dr =>
                new WcfIdRelation { Id1 = Convert.ToInt32(dr[0]), Id2 = Convert.ToInt32(dr[1]) });
        }

        /// <summary>
        /// True when Id2 is the direct child of Id1.
        /// </summary>
        public bool DoesRelationExist(WcfIdRelation parentChild)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = @ancestor AND Descendant = @descendant AND Depth = 1",
                V("@ancestor", SqlDbType.Int, parentChild.Id1), V("@descendant", SqlDbType.Int, parentChild.Id2))) > 0;
        }

        /// <summary>
        /// True when Id2 is Id1 or lies below it.
        /// </summary>
        public bool IsDescendant(WcfIdRelation ancestorDescendant)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = @ancestor AND Descendant = @descendant",
                V("@ancestor", SqlDbType.Int, ancestorDescendant.Id1), V("@descendant", SqlDbType.Int, ancestorDescendant.Id2))) > 0;
        }

        public bool IsAParent(int locationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM LocationsClosure WHERE Ancestor = @id AND Depth = 1", V("@id", SqlDbType.Int, locationId))) > 0;
        }

        /// <summary>
        /// True when the new parent is the location itself or lies below it.
        /// </summary>
        public bool IsNewParentCircularReference(int locationId, int newParentId)
        {
            return IsDescendant(new WcfIdRelation { Id1 = locationId, Id2 = newParentId });
        }

        /// <summary>
        /// The ids of every location below the location.
        /// </summary>
        public List<int> GetListOfChildrenIds(int locationId)
        {
            return ReadInts(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id AND Depth > 0", V("@id", SqlDbType.Int, locationId));
        }

        /// <summary>
        /// The location and every location below it whose type passes the filter.
        /// </summary>
        public List<int> GetListOfChildrenIds(int locationId, Func<LocationTypes, bool> locationTypeFilter)
        {
            return GetSubTree(locationId).Where(l => locationTypeFilter(l.Location.LocationType)).Select(l => l.Location.Id).ToList();
        }

        public int GetCountOfWorkLocationsUnderLocationId(int locationId)
        {
            return GetSubTree(locationId).Count(l => l.Location.Id != locationId && !l.Location.Deactivated && l.Location.LocationType == LocationTypes.WorkLocation);
        }

        /// <summary>
        /// The nearest location at or above the given one whose type is in the list; -1 if none.
        /// </summary>
        private int GetAncestorIdOfType(int locationId, Func<LocationTypes, bool> isType)
        {
            var ancestor = GetAncestors(locationId).FirstOrDefault(a => isType(a.LocationType));
            return ancestor?.Id ?? -1;
        }

        public int GetDeviceAncestorId(int locationId)
        {
            return GetAncestorIdOfType(locationId, t => t.IsDevice());
        }

        /// <summary>
        /// The location that event logs name as the parent of the given one: the nearest location
        /// at or above it of a non-moveable type; -1 if none.
        /// </summary>
        public int GetParentLocationLoggingForLocationId(int locationId)
        {
            var nonMoveable = GetNonMoveableLocationTypes();
            return GetAncestorIdOfType(locationId, nonMoveable.Contains);
        }

        /// <summary>
        /// As GetParentLocationLoggingForLocationId, remembering each answer; a null location
        /// gives null.
        /// </summary>
        public Func<int?, int?> GetParentLocationLoggingForLocationId_CachedGetter()
        {
            var cache = new Dictionary<int, int>();
            return locationId =>
            {
                if (locationId == null)
                {
                    return null;
                }
                if (!cache.TryGetValue(locationId.Value, out int parentId))
                {
                    parentId = GetParentLocationLoggingForLocationId(locationId.Value);
                    cache[locationId.Value] = parentId;
                }
                return parentId;
            };
        }

        /// <summary>
        /// The location administered for the given one, which event logs of a device name as the
        /// device's parent.
        /// </summary>
        public int GetAdminAncestorId(int locationId)
        {
            return GetParentLocationLoggingForLocationId(locationId);
        }

        /// <summary>
        /// Names from below stopAtLocationId down to the location, joined by " / ". The location's
        /// own name when it is stopAtLocationId.
        /// </summary>
        public string GetLocationPath(int locationId)
        {
            return GetLocationPath(locationId, EventLog.ROOT_LOCATION_ID);
        }

        public string GetLocationPath(int locationId, int stopAtLocationId)
        {
            var names = new List<string>();
            foreach (var ancestor in GetAncestors(locationId))
            {
                if (ancestor.Id == stopAtLocationId && names.Count > 0)
                {
                    break;
                }
                names.Insert(0, ancestor.Name);
                if (ancestor.Id == stopAtLocationId)
                {
                    break;
                }
            }
            return string.Join(" / ", names);
        }

        public WcfConfig GetAppliedConfigForLocationId(int locationId)
        {
            return new WcfConfigGetter(mDbConnection).GetAppliedConfigForLocationId(locationId);
        }

        /// <summary>
        /// The locations from the given one up to the root, nearest first.
        /// </summary>
        private List<WcfLocation> GetAncestors(int locationId)
        {
            var getter = new WcfLocationGetter(mDbConnection);
            var joins = new List<string> { $"INNER JOIN LocationsClosure AS {getter.Alias}_tree ON {getter.Alias}_tree.Ancestor = {getter.Alias}.ID" };
            var filters = new List<string> { $"{getter.Alias}_tree.Descendant = @locationId" };
            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) };
            var depths = ReadRows(mDbConnection, "SELECT Ancestor, Depth FROM LocationsClosure WHERE Descendant = @id",
                dr => (Ancestor: Convert.ToInt32(dr[0]), Depth: Convert.ToInt32(dr[1])), V("@id", SqlDbType.Int, locationId)).ToDictionary(d => d.Ancestor, d => d.Depth);
            return getter.GetFiltered(filters, parameters, joins).OrderBy(l => depths[l.Id]).ToList();
        }

        /// <summary>
        /// The location and all below it, each with its parent.
        /// </summary>
        private List<(WcfLocation Location, int ParentId)> GetSubTree(int locationId)
        {
            var getter = new WcfLocationGetter(mDbConnection);
            var joins = new List<string> { $"INNER JOIN LocationsClosure AS {getter.Alias}_tree ON {getter.Alias}_tree.Descendant = {getter.Alias}.ID" };
            var filters = new List<string> { $"{getter.Alias}_tree.Ancestor = @locationId" };
            var parameters = new List<DbParameter> { DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId) };
            var parents = GetParentChildList().GroupBy(l => l.Id2).ToDictionary(g => g.Key, g => g.First().Id1);
            return getter.GetFiltered(filters, parameters, joins)
                .Select(l => (l, parents.TryGetValue(l.Id, out int parentId) ? parentId : -1)).ToList();
        }

        private List<int> GetChildIds(int locationId)
        {
            return ReadInts(mDbConnection, "SELECT Descendant FROM LocationsClosure WHERE Ancestor = @id AND Depth = 1", V("@id", SqlDbType.Int, locationId));
        }

        #endregion Tree Queries

        #region Displays

        /// <summary>
        /// The location and everything below it, each knowing its parent.
        /// </summary>
        public List<LocationTreeDisplay> GetLocationTreeDisplay(int locationId, bool includeDeactivated = true)
        {
            return GetSubTree(locationId).Where(l => includeDeactivated || !l.Location.Deactivated)
                .Select(l => new LocationTreeDisplay(l.Location, l.ParentId)).ToList();
        }

        /// <summary>
        /// The active organisation locations, tool cribs and their sub locations, from the root:
        /// where a tool crib sub location may hang. With excludeSubTree the location and
        /// everything below it are left out, as a location cannot move under itself.
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForToolCribSub(int locationId, bool excludeSubTree)
        {
            var subTree = excludeSubTree ? new HashSet<int>(GetSubTree(locationId).Select(l => l.Location.Id)) : new HashSet<int>();
            return GetOrgLocationTreeForToolKiosk().Where(l => !subTree.Contains(l.Id)).ToList();
        }

        /// <summary>
        /// The active organisation locations, tool cribs and their sub locations, from the root:
        /// the tree a kiosk delivery destination is picked from.
        /// </summary>
        public List<LocationTreeDisplay> GetOrgLocationTreeForToolKiosk()
        {
            return GetLocationTreeDisplay(EventLog.ROOT_LOCATION_ID, false).Where(l => l.LocationType == LocationTypes.OrgLocation
                || l.LocationType == LocationTypes.ToolCrib || l.LocationType == LocationTypes.ToolCribSub).ToList();
        }

        public LocationTreeDisplay GetSingleLocationTreeDisplay(int locationId)
        {
            var location = new WcfLocationGetter(mDbConnection).GetByPrimaryKey(locationId);
            if (location == null)
            {
                return null;
            }
            return new LocationTreeDisplay(location, new WcfLocationGetter(mDbConnection).GetByChildLocationId(locationId)?.Id ?? -1);
        }

        /// <summary>
        /// The active direct children of the location.
        /// </summary>
        public List<LocationTreeDisplay> GetChildLocationTreeDisplayNoParent(int parentId)
        {
            var childIds = GetChildIds(parentId);
            return new WcfLocationGetter(mDbConnection).FilterByPrimaryKeys(childIds).Where(l => !l.Deactivated)
                .Select(l => new LocationTreeDisplay(l)).ToList();
        }

        /// <summary>
        /// The active locations at which the employee holds a profile allowing work locations to
        /// be picked (DepositWL).
        /// </summary>
        public List<LocationTreeDisplay> GetWorkLocationRootDisplay(int employeeId)
        {
            List<int> ids = ReadInts(mDbConnection, HeldProfileLocationsQuery + " WHERE p.[" + Permissions.DepositWL + "] = 1", V("@employeeId", SqlDbType.Int, employeeId));
            return new WcfLocationGetter(mDbConnection).FilterByPrimaryKeys(ids.Distinct()).Where(l => !l.Deactivated)
                .Select(l => new LocationTreeDisplay(l)).ToList();
        }

        #endregion Displays

        #region Permissions

        /// <summary>
        /// The locations (column 0) at which the employee @employeeId holds a profile directly or
        /// through a group, joined to the profile as p.
        /// </summary>
        private const string HeldProfileLocationsQuery = @"SELECT held.LocationId FROM
            (SELECT elp.LocationId, elp.ProfileId FROM Employees_Locations_Profiles elp WHERE elp.EmployeeId = @employeeId
             UNION
             SELECT glp.LocationId, glp.ProfileId FROM Groups_Locations_Profiles glp
                INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
                WHERE eg.EmployeeId = @employeeId) held
            INNER JOIN Profiles p ON p.ID = held.ProfileId";

        public bool PermissionCheck(int employeeId, int locationId, Permissions permission)
        {
            var permissions = new ProfileDb(mDbConnection).GetEmployeeCombinedPermissions(employeeId, locationId);
            return (int)permission >= 0 && (int)permission < permissions.Length && permissions[(int)permission];
        }

        /// <summary>
        /// True when a profile the employee holds anywhere allows the permission.
        /// </summary>
        public bool PermissionCheck(int employeeId, Permissions permission)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM (" + HeldProfileLocationsQuery + " WHERE p.[" + permission + "] = 1) allowed", V("@employeeId", SqlDbType.Int, employeeId))) > 0;
        }

        /// <summary>
        /// True when the employee holds any profile at the location or above it.
        /// </summary>
        public bool ProfileCheck(int employeeId, int locationId)
        {
            return Convert.ToInt32(Scalar(mDbConnection, "SELECT COUNT(*) FROM (" + HeldProfileLocationsQuery + @") held
                INNER JOIN LocationsClosure tree ON tree.Ancestor = held.LocationId
                WHERE tree.Descendant = @locationId", V("@employeeId", SqlDbType.Int, employeeId), V("@locationId", SqlDbType.Int, locationId))) > 0;
        }

        /// <summary>
        /// True when the employee may pick a work location somewhere (DepositWL).
        /// </summary>
        public bool ValidWorkLocationCheck(int employeeId)
        {
            return PermissionCheck(employeeId, Permissions.DepositWL);
        }

        /// <summary>
        /// A scalar subquery counting the profiles that allow the permission and that the employee
        /// (an SQL expression) holds at the location (an SQL expression) or above it.
        /// </summary>
        public static string CreatePermissionCheckQuery(string employeeIdSql, string locationIdSql, Permissions permission)
        {
            return $@"SELECT COUNT(*) FROM LocationsClosure pcTree
                INNER JOIN
                (SELECT pcElp.EmployeeId, pcElp.LocationId, pcElp.ProfileId FROM Employees_Locations_Profiles pcElp
                 UNION
                 SELECT pcEg.EmployeeId, pcGlp.LocationId, pcGlp.ProfileId FROM Groups_Locations_Profiles pcGlp
                    INNER JOIN Employees_Groups pcEg ON pcEg.GroupId = pcGlp.GroupId) pcHeld ON pcHeld.LocationId = pcTree.Ancestor
                INNER JOIN Profiles pcProfile ON pcProfile.ID = pcHeld.ProfileId
                WHERE pcTree.Descendant = {locationIdSql} AND pcHeld.EmployeeId = {employeeIdSql} AND pcProfile.[{permission}] = 1";
        }

        /// <summary>
        /// The location types that stay in place: every type but devices and moveable locations.
        /// </summary>
        public static List<LocationTypes> GetNonMoveableLocationTypes()
        {
            return Enum.GetValues(typeof(LocationTypes)).Cast<LocationTypes>().Where(t => !t.IsDevice()).ToList();
        }

        /// <summary>
        /// An SQL condition that is true when the location (by its alias) has a non-moveable type.
        /// </summary>
        public static string GenerateNonMoveableLocationTypesSqlFilter(string locationAlias)
        {
            return locationAlias + ".LocationType IN (" + string.Join(", ", GetNonMoveableLocationTypes().Select(t => ((int)t).ToString())) + ")";
        }

        #endregion Permissions
    }
}
