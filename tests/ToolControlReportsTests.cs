using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Data.Sqlite;
using ToolControlDatabase;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 008_ToolControlReportsNodes: the list filter of a report column. Its item lists are built
    /// by WPF views, which don't run here, so the filter is made as the data contract serializer
    /// makes a saved one (without a constructor) and given its selection.
    /// </summary>
    public class ToolControlReportsTests
    {
        private static ReportListFilter SavedFilter(ReportHeadersEnum column, params ReportFilterItem[] selected)
        {
            var filter = (ReportListFilter)FormatterServices.GetUninitializedObject(typeof(ReportListFilter));
            filter.FilterColumn = column;
            filter.SelectedItems = new ObservableCollectionRange<ReportFilterItem>(selected.ToList());
            return filter;
        }

        [Fact]
        public void ListFilterSelectsTheRowsOfTheChosenItems()
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName,
                new ReportFilterItem(2, "Baker"), new ReportFilterItem(4, "Dunn"));
            var columns = new Dictionary<ReportHeadersEnum, string> { { ReportHeadersEnum.EmployeeId, "it.EmployeeID" } };

            string sql = filter.GetSqlFilterString("ignored", "emp", columns);
            List<DbParameter> parameters = filter.GetFilterParameters("emp");

            Assert.Equal("(it.EmployeeID = @emp0 OR it.EmployeeID = @emp1)", sql);
            Assert.Equal(new object[] { 2, 4 }, parameters.Select(p => p.Value).ToArray());
            Assert.Equal("Employee = Baker, Dunn", filter.GetFilterByString("Employee"));

            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE IssuedTools (ToolID int, EmployeeID int); " +
                        "INSERT INTO IssuedTools VALUES (10, 1), (11, 2), (12, 3), (13, 4), (14, 2);";
                    create.ExecuteNonQuery();
                }
                using (var select = connection.CreateCommand())
                {
                    select.CommandText = "SELECT it.ToolID FROM IssuedTools it WHERE " + sql + " ORDER BY it.ToolID";
                    parameters.ForEach(p => select.Parameters.Add(p));
                    var tools = new List<int>();
                    using (var reader = select.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tools.Add(reader.GetInt32(0));
                        }
                    }
                    Assert.Equal(new[] { 11, 13, 14 }, tools);
                }
            }
        }

        [Fact]
        public void EmptyListFilterFiltersNothing()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName);

            Assert.Null(filter.GetSqlFilterString("ignored", "p", new Dictionary<ReportHeadersEnum, string>()));
            Assert.Null(filter.GetFilterParameters("p"));
            Assert.Null(filter.GetFilterByString("Employee"));
        }

        [Fact]
        public void GroupFilterMatchesTheGroupsMembers()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeesDisplayName, new ReportFilterItem(3, "Night"), new ReportFilterItem(7, "Day"));

            Assert.Equal("(it.EmployeeID IN(SELECT DISTINCT EmployeeId FROM Employees_Groups WHERE GroupId IN (3,7)))",
                filter.GetSqlFilterString("ignored", "p", new Dictionary<ReportHeadersEnum, string>()));
        }

        [Fact]
        public void FilterTextKeepsTheItemsThatContainIt()
        {
            ReportListFilter filter = SavedFilter(ReportHeadersEnum.EmployeeDisplayName);
            MethodInfo listBoxFilter = typeof(ReportListFilter).GetMethod("ReportListBoxFilter", BindingFlags.NonPublic | BindingFlags.Instance);
            var items = new[] { new ReportFilterItem(1, "Anna Baker"), new ReportFilterItem(2, "BOB bakersfield"), new ReportFilterItem(3, "Carl"), new ReportFilterItem(4, null) };

            filter.FilterText = "baker";
            List<int> shown = items.Where(i => (bool)listBoxFilter.Invoke(filter, new object[] { i })).Select(i => i.Id).ToList();
            Assert.Equal(new[] { 1, 2 }, shown);

            filter.FilterText = string.Empty;
            Assert.Equal(4, items.Count(i => (bool)listBoxFilter.Invoke(filter, new object[] { i })));
        }
    }
}
