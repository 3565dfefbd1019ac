/*
 * Reads issued-tool rows together with the employee, location and sub-location each one refers to.
 * The row is driven by an inner WcfIssuedToolGetter whose table, alias, keys and id queries this
 * class reuses. The other getters are LEFT JOINed to that getter's alias. It also provides the
 * join and the null test that tool queries use to filter on whether a tool is issued.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.Getters
{
    public class WcfIssuedToolDisplayGetter : AbstractGetter<WcfIssuedToolDisplay>
    {
        /// <summary>
        /// Stays null until GetJoinedGetters runs. Table, TableWithAlias, LeftJoin, PrimaryKey, the
        /// key filters and both id methods all dereference it, so GetJoinedGetters must run first.
        /// </summary>
        public WcfIssuedToolGetter WcfIssuedToolGetter;
        private WcfEmployeeGetter mWcfEmployeeGetter;
        private WcfLocationGetter mWcfLocationGetter;
        private WcfLocationGenericGetter mWcfLocationGenericGetter;

        /// <summary>
        /// Left empty because every selected column comes from the joined getters.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        public WcfIssuedToolDisplayGetter(DbConnection dbConnection, string inheritedAlias,
            string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table
        {
            get { return WcfIssuedToolGetter.Table; }
        }

        protected override string LocalAlias
        {
            get { return "itd"; }
        }

        protected override string TableWithAlias
        {
            // Uses the inner getter's alias instead of "itd", so the FROM clause matches the
            // column references built by WcfIssuedToolGetter.
            get { return Table + " AS " + WcfIssuedToolGetter.Alias; }
        }

        public override string LeftJoin
        {
            get { return WcfIssuedToolGetter.LeftJoin; }
        }

        internal override string PrimaryKey
        {
            get { return WcfIssuedToolGetter.PrimaryKey; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return WcfIssuedToolGetter.GetPrimaryKeyFilters(key);
        }

        public override int GetMaxId()
        {
            return WcfIssuedToolGetter.GetMaxId();
        }

        public override int GetNextAvailableLocalId()
        {
            // WcfIssuedToolGetter throws NotSupportedException here, so this call throws too.
            return WcfIssuedToolGetter.GetNextAvailableLocalId();
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            WcfIssuedToolGetter = new WcfIssuedToolGetter(mDbConnection, Alias);
            // Each joined getter is LEFT JOINed on a column of the issued-tool alias, so missing
            // rows come back as nulls rather than dropping the issued tool.
            mWcfEmployeeGetter = new WcfEmployeeGetter(mDbConnection, Alias, "ID = " + WcfIssuedToolGetter.Alias + ".EmployeeID");
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias, "Id = " + WcfIssuedToolGetter.Alias + ".LocationID");
            mWcfLocationGenericGetter = new WcfLocationGenericGetter(mDbConnection, Alias, "ID = " + WcfIssuedToolGetter.Alias + ".GenericID");

            return new List<IQueryBuilder>
            {
                WcfIssuedToolGetter,
                mWcfEmployeeGetter,
                mWcfLocationGetter,
                mWcfLocationGenericGetter,
            };
        }

        public BasicQueryBuilder GetIssuedToolQueryBuilderForFiltering(WcfToolGetter toolGetter)
        {
            // Being a LEFT JOIN, tools with no IssuedTools row get a null ToolID.
            // GetIsIssuedFilterString relies on that null.
            return new BasicQueryBuilder("LEFT JOIN " + WcfIssuedToolGetter.Table + " AS " + WcfIssuedToolGetter.Alias + " ON " + toolGetter.Alias + ".ID = " + WcfIssuedToolGetter.Alias + ".ToolID");
        }

        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath,
            string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins,
            List<Action> cleanupTasks)
        {
            // The nested path "employee.id" and the flat "employeeid" build the same EmployeeID
            // filter. Any other nested employee path is not handled and gives null.
            if (parameterRoot == "employee")
            {
                if (parameterResidualPath.Count == 1 &&
                    parameterResidualPath[0] == "id")
                {
                    return () =>
                    {
                        filters.Add(WcfIssuedToolGetter.Alias + ".EmployeeID = @" + WcfIssuedToolGetter.Alias + "_employeeId");
                        // The parameter name includes the alias so it stays unique when several
                        // getters add filters to the same lists.
                        parameters.Add(DalFactory.GetDbParameter("@" + WcfIssuedToolGetter.Alias + "_employeeId", SqlDbType.Int, filterValue));
                    };
                }
                return null;
            }

            if (parameterResidualPath.Count > 0)
                return null;

            switch (parameterRoot)
            {
                case "employeeid":
                    return () =>
                    {
                        filters.Add(WcfIssuedToolGetter.Alias + ".EmployeeID = @" + WcfIssuedToolGetter.Alias + "_employeeId");
                        parameters.Add(DalFactory.GetDbParameter("@" + WcfIssuedToolGetter.Alias + "_employeeId", SqlDbType.Int, filterValue));
                    };

                default:
                    return null;
            }
        }

        public string GetIsIssuedFilterString(bool isIssued)
        {
            var condition = isIssued ? "IS NOT NULL" : "IS NULL";
            // For example, if the inner alias is "itd_it", passing true gives "itd_it.ToolID IS
            // NOT NULL".
            var filter = WcfIssuedToolGetter.Alias + ".ToolID " + condition;
            
            return filter;
        }

        public override WcfIssuedToolDisplay ExtractFromDataReader(DbDataReader dr)
        {
            var issuedTool = WcfIssuedToolGetter.ExtractFromDataReader(dr);
            
            // No issued-tool row means no display object. The employee, location and sub-location
            // may each still be null on their own.
            if (issuedTool == null) 
                return null;

            return new WcfIssuedToolDisplay
            {
                IssuedTool = issuedTool,
                Employee = mWcfEmployeeGetter.ExtractFromDataReader(dr),
                Location = mWcfLocationGetter.ExtractFromDataReader(dr),
                SubLocation = mWcfLocationGenericGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
