/*
 * Maps rows of the Employees table to WcfEmployee objects. Two LEFT JOINs onto Badges add the
 * employee's permanent and temporary badge columns to each row. Filtering either comes through
 * GetExtendedFilteringHandler, which returns a deferred action that appends SQL fragments and
 * parameters to caller-owned lists, or through the FilterBy methods, which build their own WHERE
 * conditions. ExtractFromDataReader then turns each row into an employee with its badges attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.Getters
{
    public class WcfEmployeeGetter : AbstractGetter<WcfEmployee>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "Deactivated",
            "LastName",
            "FirstName",
            "MiddleInitial",
            "Title",
            "DisplayName",
            "CustomerID", 
            "UserName",
            "HomeLocationID", 
            "ShiftID",
            "ImageUpdated",
            "Email",
            "CellPhone",
            "Carrier",
            "Language"
        };

        public WcfEmployeeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table
        {
            get { return "Employees"; }
        }

        protected override string LocalAlias
        {
            get { return "e"; }
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // Note the use of _b and _tb so the column names do not conflict with anything
            // If no Badge or no temp badge for a particular employee, its value will be null, 
            // which will mean the badge field will remain an empty string and the temporaty badge 
            // field will remain null.


            // We need to do this because of the way the reader returns the data and the columns in the query
            IQueryBuilder getBadgeJoinedGetter()
            {
                // The "_b" and "_tb" suffixes keep the two joins on the same Badges table apart
                // from each other and from the parent alias.
                var badge_alias = Alias + "_b";
                // Being a LEFT JOIN, an employee with no permanent badge still comes back, with a
                // null badge column.
                return new BasicQueryBuilder($"LEFT JOIN Badges AS {badge_alias} ON {badge_alias}.EmployeeId = {Alias}.Id AND {badge_alias}.Temporary = 0", 
                    $"{badge_alias}.badge AS {Alias}_badge");
            }

                IQueryBuilder getTempBadgeJoinedGetter() 
            {
                var temp_badge_alias = Alias + "_tb";
                // Selects the temporary badge and its end time; both are null when no temporary
                // badge row exists.
                return new BasicQueryBuilder($@"LEFT JOIN Badges AS {temp_badge_alias} ON {temp_badge_alias}.EmployeeId = {Alias}.Id AND {temp_badge_alias}.Temporary = 1", $@"
                        {temp_badge_alias}.badge AS {Alias}_tempBadge,
                        {temp_badge_alias}.EndTime AS {Alias}_tempEndTime"
                    );
            }

            return new List<IQueryBuilder>
                {
                    getBadgeJoinedGetter(),
                    getTempBadgeJoinedGetter(),
                };
        }

        /// <summary>
        /// Returns null when this getter does not handle the path. That covers any nested path and
        /// any root other than "customerid" or "email".
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath,
            string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins,
            List<Action> cleanupTasks)
        {
            if ( parameterResidualPath.Count > 0 )
                return null;

            string customerId = null;
            string email = null;
            
            switch ( parameterRoot )
            {
                case "customerid":
                    customerId = filterValue;
                    break;

                case "email":
                    email = filterValue;
                    break;

                default:
                    return null;
            }

            // The action only captures the value, and nothing is added until the caller runs it.
            return () => AddFiltering(filters, parameters, additionalJoins, customerId: customerId, email: email);
        }

        /// <summary>
        /// Each argument that is given adds one condition and one parameter to the shared lists. An
        /// empty email adds nothing, but an empty customerId still adds an equality filter.
        /// </summary>
        internal void AddFiltering(List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, string customerId = null, int? homeLocationId = null, string email = null)
        {
            if (homeLocationId.HasValue)
            {
                // Matches employees whose home location has the given id as an ancestor in
                // LocationsClosure.
                additionalJoins.Add($"INNER JOIN LocationsClosure lc ON lc.Descendant = {Alias}.HomeLocationId ");
                filters.Add("lc.Ancestor = @homeLocationId");
                parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, homeLocationId));
            }

            if (customerId != null)
            {
                filters.Add(Alias + ".CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }

            if (!string.IsNullOrEmpty(email))
            {
                filters.Add(Alias + ".Email = @email");
                parameters.Add(DalFactory.GetDbParameter("@email", SqlDbType.NVarChar, email));
            }
        }

        public List<WcfEmployee> FilterByIssuedToolAndToolHomeLocationId(int locationId)
        {
            // Keeps employees with at least one issued tool where either the tool's home location
            // or the location it was issued to has locationId as an ancestor. The closure alias is
            // prefixed with Alias so it cannot clash with outer joins.
            var filter = $@"
EXISTS (SELECT 1 FROM IssuedTools
INNER JOIN Tools ON Tools.ID = IssuedTools.ToolID
INNER JOIN LocationsClosure AS {Alias}_LocationsClosure ON {Alias}_LocationsClosure.Ancestor = @locationId
    AND ({Alias}_LocationsClosure.Descendant = Tools.HomeLocationID OR {Alias}_LocationsClosure.Descendant = IssuedTools.LocationID)
WHERE EmployeeID = {Alias}.ID)";

            var parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };

            return Get(GetDbQuery(filter), parameters);
        }

        /// <summary>
        /// Returns only employees granted the permission at every listed location. An empty list
        /// runs no queries and returns an empty list.
        /// </summary>
        public List<WcfEmployee> FilterByPermissionAtAllLocations(Permissions permission, List<int> locationIds)
        {
            var permissionCheckSubquery = LocationTreeDb.CreatePermissionCheckQuery(Alias + ".ID", "@locationId",
                permission);

            var allResults = new List<WcfEmployee>();

            // Runs one query per location, reusing the single "@locationId" parameter name each
            // time.
            foreach (var locationId in locationIds)
            {
                var parameters = new List<DbParameter>
                {
                    DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
                };

                allResults.AddRange(Get(GetDbQuery("0 <> (" + permissionCheckSubquery + ")"), parameters));
            }

            // Keeps employees returned once per location. For example, with locations [3, 7],
            // employee 5 returned for both has a count of 2 and is kept, while employee 9 returned
            // only for 3 is dropped.
            return allResults.GroupBy(e => e.Id)
                .Where(grp => grp.Count() == locationIds.Count)
                .Select(grp => grp.First()).ToList();
        }

        public override WcfEmployee ExtractFromDataReader(DbDataReader dr)
        {
            return ExtractFromDataReader(dr, ReadNullableInt(dr, "ID"));
        }

        internal WcfEmployee ExtractFromDataReader(DbDataReader dr, int? empId)
        {
            // A null ID means no employee row matched, as happens when this getter is LEFT JOINed
            // under a parent, so no object is built.
            if (!empId.HasValue)
                return null;

            var tempBadge = ReadString(dr, "tempBadge");
            WcfTemporaryBadge temporaryBadge = null;

            // A temporary badge object is created only when the temporary badge value is
            // non-blank; otherwise TemporaryBadge stays null.
            if ( !string.IsNullOrWhiteSpace(tempBadge) )
                temporaryBadge = new WcfTemporaryBadge {
                    Badge = tempBadge,
                    EmployeeId = empId.Value,
                    EndTime = ReadDateTime(dr, "tempEndTime")
                };

            var employee = new WcfEmployee
            {
                Id = empId.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                LastName = ReadString(dr, "LastName"),
                FirstName = ReadString(dr, "FirstName"),
                MiddleInitial = ReadString(dr, "MiddleInitial"),
                Title = ReadString(dr, "Title"),
                DisplayName = ReadString(dr, "DisplayName"),
                CustomerId = ReadString(dr, "CustomerID"),
                UserName = ReadString(dr, "UserName"),
                HomeLocationId = ReadInt(dr, "HomeLocationID"),
                ShiftId = ReadNullableInt(dr, "ShiftID"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                Email = ReadString(dr, "Email"),
                CellPhone = ReadString(dr, "CellPhone"),
                Carrier = ReadNullableInt(dr, "Carrier"),
                Badge = ReadString(dr, "badge"),
                TemporaryBadge = temporaryBadge,
            };

            var language = ReadNullableInt(dr, "Language");
            // A null Language column gives a null enum; any other integer is cast directly to
            // Languages.
            employee.Language = language == null ? default(Languages?) : (Languages)language;

            return employee;
        }
    }
}
