using System;
using System.Data.Common;
namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// For joins unrelated to any table getter just use the alias of that table
    /// </summary>
    public class BasicQueryBuilder : IQueryBuilder
    {
        /// <summary>
        /// Alias is always an empty string; the caller's joinToParent and joins text refers to the
        /// table alias directly.
        /// </summary>
        public String Alias { get; } = String.Empty;

        public BasicQueryBuilder(String joinToParent, String? selects = null, String? joins = null)
        {
            this.JoinToParent = joinToParent;
            this.Selects = selects;
            this.Joins = joins;
        }

        public String JoinToParent { get; }
        public String? Selects { get; }
        public String? Joins { get; }

        /// <summary>
        /// There is no connection to refresh; the builder only holds SQL text.
        /// </summary>
        public void RefreshDbConnection(DbConnection newConnection) { }
    }
}
