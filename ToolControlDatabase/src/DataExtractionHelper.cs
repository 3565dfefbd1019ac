/*
 * Renders every column of a reader's current row as semicolon-joined name=value text, for example
 * "Id=3;Name=Ann".
 */
using System;
using System.Data.Common;
using System.Linq;

namespace ToolControlDatabase
{
    public static class DataExtractionHelper
    {
        public static string LogInfo(this DbDataReader dr)
        {
            return string.Join(";", Enumerable.Range(0, dr.FieldCount).Select(idx => dr.GetName(idx) + "=" + dr[idx].ToString()));
        }
    }
}
