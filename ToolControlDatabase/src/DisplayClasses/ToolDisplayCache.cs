using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// A snapshot of display settings and status types, read once in the constructor and never
    /// refreshed afterwards.
    /// </summary>
    public class ToolDisplayCache
    {
        /// <summary> User defined field title for tool... </summary>
        public string UserDefinedFieldTitle01 { get; }
        /// <summary> User defined field title for tool... </summary>
        public string UserDefinedFieldTitle02 { get; }
        /// <summary> List of status types, to appropriately label tools </summary>
        public IReadOnlyList<WcfStatusType> StatusTypes { get; }
        /// <summary> The time in minutes an issued tool is considered to be past due </summary>
        public int IssuedToolsPastDueTimeMinutes { get; }
        /// <summary> Function that gets the tool row's default tool column header from display formatting </summary>
        public Func<string> PrimaryHeaderGetter { get; }
        /// <summary> Format string for how primary display text should look </summary>
        public string PrimaryStringFormat { get; }
        /// <summary> Format string for how details text should look below the primary display text </summary>
        public string DetailsStringFormat { get; }
        /// <summary> Display formatting </summary>
        public (string primaryFormatting, string detailsFormatting) DisplayFormattingParameters { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbConnection">DB connection</param>
        /// <param name="udfCache">UDF cache for UDFs associated with MasterTool table</param>
        public ToolDisplayCache(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
        {
            // Exposed read-only so displays sharing one cache cannot change the list.
            StatusTypes = new WcfStatusTypeGetter(dbConnection).GetAll().AsReadOnly();

            ServiceParametersDb serviceParametersDb = new ServiceParametersDb(dbConnection);
            string[] udfTitles = serviceParametersDb.GetUserDefinedFieldTitles();
            // GetUserDefinedFieldTitles must return at least two entries. Only the first two are
            // used, and fewer throws here.
            UserDefinedFieldTitle01 = udfTitles[0];
            UserDefinedFieldTitle02 = udfTitles[1];

            IssuedToolsPastDueTimeMinutes = serviceParametersDb.GetIssuedToolPastDueMinutes();

            DisplayFormattingParameters = serviceParametersDb.GetToolDisplayFormatting();

            // Capture list of UDFs from current MasterTool table. Prefer cache, otherwise pull from database.
            List<WcfUserDefinedField> masterToolUdfs = udfCache?.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool) ??
                                                       new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(UserDefinedFieldTargets.MasterTool);

            // The header is worked out again on each call, unlike the two format strings below
            // which are fixed now. It always uses the UDF list captured here.
            PrimaryHeaderGetter = () => ToolDisplayFormatting.GetColumnHeaderFromFormatting(masterToolUdfs, DisplayFormattingParameters.primaryFormatting);

            PrimaryStringFormat = ToolDisplayFormatting.ConvertDisplayFormattingToStringFormat(masterToolUdfs, DisplayFormattingParameters.primaryFormatting);

            DetailsStringFormat = ToolDisplayFormatting.ConvertDisplayFormattingToStringFormat(masterToolUdfs, DisplayFormattingParameters.detailsFormatting);
        }

        /// <summary>
        /// Constructor for unit tests so they don't have to use a valid database connection.
        /// </summary>
        internal ToolDisplayCache(string userDefinedFieldTitle01, string userDefinedFieldTitle02, List<WcfStatusType> statusTypes, int issuedToolPastDueMinutes)
        {
            // This constructor leaves PrimaryHeaderGetter, both format strings and
            // DisplayFormattingParameters unset. Calling PrimaryHeaderGetter on such an instance
            // throws.
            UserDefinedFieldTitle01 = userDefinedFieldTitle01;
            UserDefinedFieldTitle02 = userDefinedFieldTitle02;
            StatusTypes = statusTypes.AsReadOnly();
            IssuedToolsPastDueTimeMinutes = issuedToolPastDueMinutes;
        }

    }
}
