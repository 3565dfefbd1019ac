using ToolControlSystem.Enums;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// SQL fragments shared by several queries.
    /// </summary>
    public static class QueryStrings
    {
        /// <summary>
        /// A derived table of the locations (Descendant) at which the employee @viewingEmployeeId
        /// holds the permission, with IsVisible = 1. A profile held at a location, directly or
        /// through a group, applies to the location and everything below it.
        /// </summary>
        public static string PermissionSubQuery(Permissions permission)
        {
            return @"
(SELECT DISTINCT
   permTree.Descendant
  ,1 AS IsVisible
  FROM LocationsClosure permTree
    INNER JOIN
    (  SELECT elp.LocationId, elp.ProfileId
       FROM Employees_Locations_Profiles elp
       WHERE elp.EmployeeId = @viewingEmployeeId
       UNION
       SELECT glp.LocationId, glp.ProfileId
       FROM Groups_Locations_Profiles glp
         INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       WHERE eg.EmployeeId = @viewingEmployeeId) held ON held.LocationId = permTree.Ancestor
    INNER JOIN Profiles permProfile ON permProfile.ID = held.ProfileId
  WHERE permProfile.[" + permission + "] = 1)";
        }
    }
}
