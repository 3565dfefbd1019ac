using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControlDatabase;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Filters a date column to a window of ReportInterval minutes around now: the last ones, the
    /// next ones, or both. The view edits the window as days, hours and minutes. The database
    /// holds UTC times, so the window is in UTC. A window of no length filters nothing.
    /// </summary>
    [DataContract]
    public class ReportDateTimeFilter : ReportFilterInfo
    {
        public ReportDateTimeFilter(bool inThePast, bool inTheFuture)
        {
            InThePast = inThePast;
            InTheFuture = inTheFuture;
        }

        [DataMember]
        public bool InThePast { get; set; }

        [DataMember]
        public bool InTheFuture { get; set; }

        /// <summary>
        /// The length of the window in minutes.
        /// </summary>
        [DataMember]
        public int ReportInterval { get; set; }

        public int Days
        {
            get => ReportInterval / (24 * 60);
            set => SetInterval(value, Hours, Minutes);
        }

        public int Hours
        {
            get => ReportInterval / 60 % 24;
            set => SetInterval(Days, value, Minutes);
        }

        public int Minutes
        {
            get => ReportInterval % 60;
            set => SetInterval(Days, Hours, value);
        }

        private void SetInterval(int days, int hours, int minutes)
        {
            ReportInterval = (days * 24 + hours) * 60 + minutes;
            OnIsChangedCallback?.Invoke(ReportInterval > 0);
        }

        public override string GetFilterByString(string columnDisplayName)
        {
            if (ReportInterval <= 0)
            {
                return null;
            }

            var parts = new List<string>();
            if (InThePast)
            {
                parts.Add(GUIStrings.ReportsInTheLast);
            }
            if (InTheFuture)
            {
                parts.Add(GUIStrings.ReportsInTheNext);
            }
            return $"{columnDisplayName}: {string.Join(" / ", parts)} {TimeSpan.FromMinutes(ReportInterval)}";
        }

        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            if (ReportInterval <= 0)
            {
                return null;
            }

            return $"({sqlColumnName} >= @{sqlParamBaseName}0 AND {sqlColumnName} <= @{sqlParamBaseName}1)";
        }

        /// <summary>
        /// The start and the end of the window, named as in GetSqlFilterString.
        /// </summary>
        public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            if (ReportInterval <= 0)
            {
                return null;
            }

            DateTime now = DateTime.UtcNow;
            TimeSpan interval = TimeSpan.FromMinutes(ReportInterval);
            return new List<DbParameter>
            {
                DalFactory.GetDbParameter("@" + sqlParamBaseName + "0", SqlDbType.DateTime, InThePast ? now - interval : now),
                DalFactory.GetDbParameter("@" + sqlParamBaseName + "1", SqlDbType.DateTime, InTheFuture ? now + interval : now)
            };
        }

        public override void ClearFilter()
        {
            ReportInterval = 0;
        }
    }
}
