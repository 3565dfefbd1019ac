/*
 * Builds a new scheduled report from an overlay form. The constructor sets defaults and loads the
 * employee and group pickers from the database, and the bound properties collect the user's
 * choices. AnswerCommand passes its bool parameter to Answered. On true, Answered packs the
 * choices into a WcfScheduledReport and runs the database validator over it on a new connection;
 * only when the validator returns no errors does it invoke the callback and finish.
 * DisplayToDateCode encodes the date choice, and WeekDaysToIntCode packs the weekday flags into a
 * bit mask. The picker views are created on the UI thread from lists filled before that call.
 */
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static System.String;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
    /// <summary>
    /// Overlay view model that builds a new scheduled report from the user's choices, validates it
    /// against the database and hands it to the callback.
    /// </summary>
    public class ScheduleReportVM : AbstractOverlayVM
    {
        /// <summary>
        /// Receives the built schedule only after it passes validation. It may be null, in which
        /// case saving still validates and finishes but hands nothing back.
        /// </summary>
        private readonly Action<WcfScheduledReport> mCallback;
        public ScheduleReportVM(IDisplayManagerInfo info, int reportId, string reportName, Action<WcfScheduledReport> callback) : base(info)
        {
            ReportId = reportId;
            // The name shown is the localized prefix followed directly by reportName, with no
            // separator added here.
            ScheduledReportName = GUIStrings.CreatingScheduledReport + reportName;
            mCallback = callback;

            // Sending to an employee starts on and sending to a group starts off, so a schedule
            // saved without touching either flag carries only the picked employee.
            SendToEmployee = true;
            // Only specific cultures are offered, sorted by display name, so the picker lists
            // concrete locales rather than neutral languages.
            SystemCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(t => t.DisplayName).ToList();
            SystemTimeZones = TimeZoneInfo.GetSystemTimeZones();
            Attachment = ReportAttachmentTypes.Csv;
            // CurrentCulture, not CurrentUICulture, seeds the format choice; Answered saves it by
            // its Name, for example "en-US".
            CultureInfoName = CultureInfo.CurrentCulture;
            MonthDay = 1;
            // Defaults to 17:00 in the local time zone, with CSV attachment, day 1 and sending to
            // an employee.
            TimeOfDay = new TimeSpan(17, 00, 00);
            TimeZone = TimeZoneInfo.Local;

            // These lists are filled inside the using block and read by the UI-thread lambda
            // below, so they are complete before the views are built.
            List<ReportFilterItem> elpItems;
            List<ReportFilterItem> egItems;

            // The pickers are loaded in full once here; they are not refreshed while the overlay
            // is open.
            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();

                // Employees offered for the current location as seen by the current employee,
                // mapped to id and name pairs and sorted by name; the trailing null argument is
                // passed as is.
                elpItems = new EmployeeLocationProfilesDb(connection)
                    .GetEmployeesProfilePickerForLocation(Info.CurrentLocation.Id, Info.CurrentEmployee.Id, null)
                    .Select(x => new ReportFilterItem() { Id = x.ObjectId, DisplayName = x.ObjectName })
                    .OrderBy(x => x.DisplayName).ToList();

                // Groups for the current employee, whose id is passed for both arguments; hidden
                // entries are dropped before the list is sorted by name.
                egItems = new EmployeesGroupsDb(connection)
                    .GetGroupMembersWithDisplayForEmployee(Info.CurrentEmployee.Id, Info.CurrentEmployee.Id)
                    .Where(x => x.IsVisible)
                    .Select(x => new ReportFilterItem() { Id = x.ObjectId, DisplayName = x.ObjectName })
                    .OrderBy(x => x.DisplayName).ToList();
            }

            // Collection views are created on the UI thread because WPF views are bound to the
            // dispatcher that creates them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mDestEmployeesCollection = new CollectionViewSource() { Source = elpItems };
                DestEmployeesView = mDestEmployeesCollection.View;
                mDestGroupsCollection = new CollectionViewSource() { Source = egItems };
                DestGroupsView = mDestGroupsCollection.View;
            });

            // CanExecute always returns true, so the command is never disabled. The parameter is
            // unboxed to bool, so a null or non-bool parameter throws before Answered runs.
            AnswerCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.DisplayOverlay_ScheduledReportSubscriptionVM_AnswerCommand_CanExecute,
                HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Answered((bool) x)
            };
        }

        private int mReportId;

        /// <summary>
        /// Answered treats ids of 1000 and above as custom reports and casts lower ids to
        /// ReportTypes.
        /// </summary>
        public int ReportId
        {
            get => mReportId;
            set
            {
                if (value != mReportId)
                {
                    mReportId = value;
                    OnPropertyChanged(nameof(ReportId));
                }
            }
        }

        #region Name

        private string mScheduledReportName;

        public string ScheduledReportName
        {
            get => mScheduledReportName;
            set
            {
                if (value != mScheduledReportName)
                {
                    mScheduledReportName = value;
                    OnPropertyChanged(nameof(ScheduledReportName));
                }
            }
        }

        #endregion

        #region Description

        private string mScheduledReportDescription;

        public string ScheduledReportDescription
        {
            get => mScheduledReportDescription;
            set
            {
                if (value != mScheduledReportDescription)
                {
                    mScheduledReportDescription = value;
                    OnPropertyChanged(nameof(ScheduledReportDescription));
                }
            }
        }

        #endregion

        #region  Destination

        private bool mSendToEmployee;

        public bool SendToEmployee
        {
            get => mSendToEmployee;
            set
            {
                if (value != mSendToEmployee)
                {
                    mSendToEmployee = value;
                    OnPropertyChanged(nameof(SendToEmployee));
                }
            }
        }

        /// <summary>
        /// Both flags can be on at once, in which case Answered fills both destination ids.
        /// </summary>
        private bool mSendToGroup;

        public bool SendToGroup
        {
            get => mSendToGroup;
            set
            {
                if (value != mSendToGroup)
                {
                    mSendToGroup = value;
                    OnPropertyChanged(nameof(SendToGroup));
                }
            }
        }

        /// <summary>
        /// Both views are built once, from the lists loaded in the constructor, and are never
        /// replaced afterwards.
        /// </summary>
        public ICollectionView DestEmployeesView { get; private set; }
        public ICollectionView DestGroupsView { get; private set; }

        /// <summary>
        /// Answered reads this only when SendToEmployee is on. With the flag on and nothing picked,
        /// the saved DestEmployeeId is null; the same holds for DestGroup and SendToGroup.
        /// </summary>
        private ReportFilterItem mDestEmployee;
        public ReportFilterItem DestEmployee
        {
            get => mDestEmployee;
            set
            {
                if (value != mDestEmployee)
                {
                    mDestEmployee = value;
                    OnPropertyChanged(nameof(DestEmployee));
                }
            }
        }

        private ReportFilterItem mDestGroup;
        public ReportFilterItem DestGroup
        {
            get => mDestGroup;
            set
            {
                if (value != mDestGroup)
                {
                    mDestGroup = value;
                    OnPropertyChanged(nameof(DestGroup));
                }
            }
        }

        #endregion

        #region Attachment

        private ReportAttachmentTypes mAttachment;

        public ReportAttachmentTypes Attachment
        {
            get => mAttachment;
            set
            {
                if (value != mAttachment)
                {
                    mAttachment = value;
                    OnPropertyChanged(nameof(Attachment));
                }
            }
        }

        #endregion

        #region DateTime Format

        /// <summary>
        /// Retrieves all locales / cultures on the system.
        /// </summary>
        public List<System.Globalization.CultureInfo> SystemCultures { get; }

        private System.Globalization.CultureInfo mCultureInfoName;

        public System.Globalization.CultureInfo CultureInfoName
        {
            get => mCultureInfoName;
            set
            {
                if (value != mCultureInfoName)
                {
                    mCultureInfoName = value;
                    OnPropertyChanged(nameof(CultureInfoName));
                }
            }
        }

        /// <summary>
        /// Language is never set in the constructor, so it starts at the enum's default value.
        /// </summary>
        private Languages mLanguage;

        public Languages Language
        {
            get => mLanguage;
            set
            {
                if (value != mLanguage)
                {
                    mLanguage = value;
                    OnPropertyChanged(nameof(Language));
                }
            }
        }

        #endregion

        #region Datetime

        /// <summary>
        /// DateType starts at the enum's default value. It chooses which branch of
        /// DisplayToDateCode runs and whether DayOfMonth or DayOfWeek receives the code.
        /// </summary>
        private ScheduledReportDateTypes mDateType;

        public ScheduledReportDateTypes DateType
        {
            get => mDateType;
            set
            {
                if (value != mDateType)
                {
                    mDateType = value;
                    OnPropertyChanged(nameof(DateType));
                }
            }
        }

        /// <summary>
        /// One flag per weekday, index 0 to 6, packed into a bit mask by WeekDaysToIntCode.
        /// </summary>
        public bool[] WeekDays { get; } = new[] { false, false, false, false, false, false, false };

        private int mMonthDay;

        /// <summary>
        /// No range check is done in this class; when DateType is EveryMonth the value goes into
        /// DayOfMonth unchanged.
        /// </summary>
        public int MonthDay
        {
            get => mMonthDay;
            set
            {
                if (mMonthDay != value)
                {
                    mMonthDay = value;
                    OnPropertyChanged(nameof(MonthDay));
                }
            }
        }

        private TimeSpan mTimeOfDay;

        public TimeSpan TimeOfDay
        {
            get => mTimeOfDay;
            set
            {
                // Compared by whole TotalMinutes because only minutes are stored; the saved value
                // truncates any seconds.
                if (value.TotalMinutes != mTimeOfDay.TotalMinutes)
                {
                    mTimeOfDay = value;
                    OnPropertyChanged(nameof(TimeOfDay));
                }
            }
        }

        private TimeZoneInfo mTimeZone;

        /// <summary>
        /// Answered saves only the zone's Id string, not its offset.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get => mTimeZone;
            set
            {
                if (mTimeZone != value)
                {
                    mTimeZone = value;
                    OnPropertyChanged(nameof(TimeZone));
                }
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> SystemTimeZones { get; }

        #endregion

        private CollectionViewSource mDestEmployeesCollection;
        private CollectionViewSource mDestGroupsCollection;

        public ICommand AnswerCommand { get; }

        #region On Finish / Save

        /// <summary>
        /// With true, the schedule is built, validated and passed to the callback; with false, the
        /// overlay just closes.
        /// </summary>
        private void Answered(bool saveReport)
        {
            Log.Write($"User input: {nameof(saveReport)}: {saveReport}");

            WcfScheduledReport result = null;

            if (saveReport)
            {
                // ReportId 1005 gives ReportCustomId 1005 and no standard id, while ReportId 12
                // gives ReportStandardId (ReportTypes)12. TimeOfDay 17:30:45 is 1050.75 minutes,
                // saved as 1050. For EveryDay the weekday mask goes into DayOfWeek and DayOfMonth
                // stays null. For the other date types the code goes into DayOfMonth, so
                // EndOfMonth stores -1 there.
                var newScheduledReport = new WcfScheduledReport()
                {
                    LocationId = Info.CurrentLocation.Id,
                    Id = -1,
                    Description = ScheduledReportDescription,
                    ReportStandardId = ReportId >= 1000 ? null : (ReportTypes?)ReportId,
                    ReportCustomId = ReportId >= 1000 ? ReportId : (int?)null,
                    AttachmentType = Attachment,
                    DestEmployeeId = SendToEmployee ? DestEmployee?.Id : null,
                    DestGroupId = SendToGroup ? DestGroup?.Id : null,
                    Language = Language,
                    DateTimeFormat = CultureInfoName.Name,
                    TimeZoneId = TimeZone.Id,
                    TimeOfDayMinutes = (int)TimeOfDay.TotalMinutes,
                    DayOfMonth = DateType != ScheduledReportDateTypes.EveryDay ?  (int?)DisplayToDateCode() : null,
                    DayOfWeek = DateType != ScheduledReportDateTypes.EveryDay ?  null : (int?)DisplayToDateCode()
                };

                result = newScheduledReport;

                List<ValidationError> validationErrors;

                using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    connection.Open();

                    // Validation uses its own connection, which is opened and disposed around this
                    // call only.
                    validationErrors = ToolControlDatabase.Validators.WcfScheduledReportValidator.Validate(result, connection, false);
                }

                // On validation errors nothing is handed back and the overlay stays open; the
                // exception goes to the command's error handler.
                if (validationErrors.Count > 0)
                {
                    throw new ToolControlValidationException(ConditionLocations.DisplayOverlay_ScheduledReportSubscriptionVM_AnswerCommand_CanExecute, validationErrors);
                }

                // The callback runs before OnFinished, so if the callback throws, OnFinished is
                // skipped.
                mCallback?.Invoke(result);
                OnFinished();
            }
            else OnFinished();
        }

        /// <summary>
        /// Turns the date choice into a single code: a weekday bit mask, the day of the month, or
        /// -1 for the end of the month.
        /// </summary>
        private int DisplayToDateCode()
        {
            // Reads the backing field directly, which holds the same value as DateType.
            switch (mDateType)
            {
                case ScheduledReportDateTypes.EveryDay:
                    return WeekDaysToIntCode();
                case ScheduledReportDateTypes.EveryMonth:
                    return mMonthDay;
                case ScheduledReportDateTypes.EndOfMonth:
                    return -1;
                default:
                    // Any new ScheduledReportDateTypes value must be mapped here, or saving will
                    // throw.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Bit n is set when WeekDays[n] is set; for example, indexes 0 and 2 give 1 + 4 = 5, and
        /// all seven give 127.
        /// </summary>
        private int WeekDaysToIntCode()
        {
            var result = 0;
            // Only indexes 0 to 6 are read, matching the seven-element WeekDays array. With no day
            // ticked the result is 0.
            for (var index = 0; index < 7; index++)
                if (WeekDays[index]) result |= 1 << index;

            return result;
        }

        #endregion
    }
}
