/*
 * Supplies query text fragments (alias, selects, joins and the join to a parent) along with a
 * replaceable database connection.
 */
using System.Data.Common;

namespace ToolControlDatabase.Getters
{
    public interface IQueryBuilder
    {
        string Alias { get; }
        string Selects { get; }
        string Joins { get; }
        string JoinToParent { get; }
        void RefreshDbConnection(DbConnection newConnection);
    }
}
