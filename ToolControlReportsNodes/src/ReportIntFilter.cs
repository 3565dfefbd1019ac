using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControlDatabase;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Compares a number column with FilterValue ("ID &gt;= 5"); no value filters nothing.
    /// </summary>
    [DataContract]
    public class ReportIntFilter : ReportFilterInfo
    {
        [DataMember]
        public int? FilterValue { get; set; }

        [DataMember]
        public ReportComparatorOptions ReportComparator { get; set; }

        public override string GetFilterByString(string columnDisplayName)
        {
            return FilterValue == null ? null : $"{columnDisplayName} {ReportComparator.CompareString()} {FilterValue}";
        }

        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            return FilterValue == null ? null : $"({sqlColumnName} {ReportComparator.CompareString()} @{sqlParamBaseName}0)";
        }

        public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            return FilterValue == null ? null : new List<DbParameter> { DalFactory.GetDbParameter("@" + sqlParamBaseName + "0", SqlDbType.Int, FilterValue) };
        }

        public override void ClearFilter()
        {
            FilterValue = null;
        }
    }
}
