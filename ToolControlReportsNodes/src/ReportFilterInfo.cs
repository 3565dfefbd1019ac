using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// What a report column is filtered by. A filter gives the text shown for it ("Employee = A,
    /// B"), the SQL condition on the column with its parameters, and clears itself. Filters are
    /// saved with the report by the data contract serializer, so each kind is a known type.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ReportListFilter))]
    [KnownType(typeof(ReportDateTimeFilter))]
    [KnownType(typeof(ReportIntFilter))]
    public abstract class ReportFilterInfo
    {
        /// <summary>
        /// Called when the user changes the filter, with whether the filter now selects anything.
        /// Not saved with the report.
        /// </summary>
        [IgnoreDataMember]
        public Action<bool> OnIsChangedCallback { get; set; }

        /// <summary>
        /// The filter as shown to the user, or null when it filters nothing.
        /// </summary>
        public abstract string GetFilterByString(string columnDisplayName);

        /// <summary>
        /// The SQL condition of the filter, with parameters named from sqlParamBaseName, or null
        /// when it filters nothing. columnStringsDictionary gives the SQL expression of each
        /// report column.
        /// </summary>
        public abstract string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary);

        /// <summary>
        /// The parameters GetSqlFilterString names, or null when it filters nothing.
        /// </summary>
        public abstract List<DbParameter> GetFilterParameters(string sqlParamBaseName);

        /// <summary>
        /// Makes the filter select nothing (it then filters nothing).
        /// </summary>
        public abstract void ClearFilter();
    }
}
