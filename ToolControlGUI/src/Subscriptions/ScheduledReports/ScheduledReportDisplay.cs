/*
 * Turns a WcfScheduledReport into a grid row. The constructor resolves the report, location,
 * employee and group ids to names through getters on the caller's open connection, and builds the
 * time and format text through DayTimeFormatting. Most fields are written directly, so during
 * construction only TimePretty and FormatPretty raise change notifications. After that, every
 * property setter raises PropertyChanged on each assignment, even when the value is unchanged.
 * GetHotLinkOptions reads OriginalReport, so replacing it changes the links but not the resolved
 * names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using Common;
using ToolControlDatabase.Getters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    /// <summary>
    /// Read-only row for the schedule grid; names are resolved from the database once, at
    /// construction.
    /// </summary>
    public class ScheduledReportDisplay : NotifyPropertyChangedBase, IScreenObject
    {
        /// <summary>
        /// The source record kept for GetHotLinkOptions; its ids decide which jump links are
        /// offered.
        /// </summary>
        public WcfScheduledReport OriginalReport
        {
            get => mOriginalReport;
            set
            {
                mOriginalReport = value;
                OnPropertyChanged(nameof(OriginalReport));
            }
        }

        public int Id
        {
            get => mId;
            set
            {
                mId = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string DisplayName
        {
            get => mDisplayName;
            set
            {
                mDisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string Description
        {
            get => mDescription;
            set
            {
                mDescription = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Location
        {
            get => mLocation;
            set
            {
                mLocation = value;
                OnPropertyChanged(nameof(Location));
            }
        }

        public string DestEmployee
        {
            get => mDestEmployee;
            set
            {
                mDestEmployee = value;
                OnPropertyChanged(nameof(DestEmployee));
            }
        }

        public string DestGroup
        {
            get => mDestGroup;
            set
            {
                mDestGroup = value;
                OnPropertyChanged(nameof(DestGroup));
            }
        }

        public string TimePretty
        {
            get => mTimePretty;
            set
            {
                mTimePretty = value;
                OnPropertyChanged(nameof(TimePretty));
            }
        }

        public string FormatPretty
        {
            get => mFormatPretty;
            set
            {
                mFormatPretty = value;
                OnPropertyChanged(nameof(FormatPretty));
            }
        }

        /// <summary>
        /// The constructor leaves this false; it changes only when assigned from outside.
        /// </summary>
        public bool CanDelete
        {
            get => mCanDelete;
            set
            {
                mCanDelete = value;
                OnPropertyChanged(nameof(CanDelete));
            }
        }

        private WcfScheduledReport mOriginalReport;
        private int mId;
        private string mDisplayName;
        private string mDescription;
        private string mLocation;
        private string mDestEmployee;
        private string mDestGroup;
        private string mTimePretty;
        private string mFormatPretty;
        private bool mCanDelete;

        /// <summary>
        /// The connection must be open. Every id that is looked up must exist, because the getters'
        /// results are used without null checks.
        /// </summary>
        public ScheduledReportDisplay(WcfScheduledReport report, DbConnection connection)
        {
            mOriginalReport = report;
            mId = report.Id;

            // Standard report names come from the ReportTypes type converter, formatted with
            // CurrentUICulture.
            var reportTypeConverter = TypeDescriptor.GetConverter(typeof(ReportTypes));
            // A schedule with no standard id is taken to be a custom report, so ReportCustomId
            // must then have a value or .Value throws.
            mDisplayName = report.ReportStandardId == null 
                               ? new WcfReportGetter(connection).GetByPrimaryKey(report.ReportCustomId.Value).Name 
                               : reportTypeConverter.ConvertToString(null, CultureInfo.CurrentUICulture, report.ReportStandardId);
            mDescription = report.Description;
            // The location is always looked up, so LocationId must exist even when no destination
            // is set.
            mLocation = new WcfLocationGetter(connection).GetByPrimaryKey(report.LocationId).Name;
            // Destinations are looked up only when their ids are set; an unset destination leaves
            // its text null.
            mDestEmployee = report.DestEmployeeId == null ? null : new WcfEmployeeGetter(connection).GetByPrimaryKey(report.DestEmployeeId.Value).DisplayName;
            mDestGroup = report.DestGroupId == null ? null : new WcfGroupGetter(connection).GetByPrimaryKey(report.DestGroupId.Value).DisplayName;

            // The time and format text are built once here, so they do not follow later changes to
            // OriginalReport.
            DayTimeFormatting.InitScheduledReportTimeDisplay(report, out string timePretty, out string formatPretty);
            TimePretty = timePretty;
            FormatPretty = formatPretty;
        }

        /// <summary>
        /// Links are offered only for a single selection: the employee and group when they are set,
        /// and always the location.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var result = new List<HotLinkOption>();

            // For a multiple selection the list stays empty.
            if (isSingleSelection)
            {
                // The employee and group links are added before the location link, so the location
                // link is always last.
                if (OriginalReport.DestEmployeeId != null)
                {
                    result.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.JumpLink,
                        HotLinkObjectTypes.Employee,
                        OriginalReport.DestEmployeeId.Value,
                        subId: -1,
                        homeLocationId2: -1,
                        homeLocationId: -1)
                    );
                }

                if (OriginalReport.DestGroupId != null)
                {
                    result.Add(new HotLinkOption(
                        HotLinkMenuGroupTypes.JumpLink,
                        HotLinkObjectTypes.Group,
                        OriginalReport.DestGroupId.Value,
                        subId: -1,
                        homeLocationId2: -1,
                        homeLocationId: -1)
                    );
                }

                // The location id is passed twice here, positionally, where the other options pass
                // -1 by name as homeLocationId.
                result.Add(new HotLinkOption(
                    HotLinkMenuGroupTypes.JumpLink,
                    HotLinkObjectTypes.Location,
                    OriginalReport.LocationId,
                    OriginalReport.LocationId,
                    subId: -1,
                    homeLocationId2: -1)
                );
            }

            return result;
        }
    }
}
