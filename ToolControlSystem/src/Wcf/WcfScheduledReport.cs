using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfScheduledReport : ILoggable
    {
        [DataMember, IsDbForeignKey]
        public int LocationId { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public bool Delete { get; set; }
        [DataMember]
        public string Description { get; set; }

        // Either a standard report or a custom report must be defined.
        [DataMember]
        public ReportTypes? ReportStandardId { get; set; }
        [DataMember, IsDbForeignKey]
        public int? ReportCustomId { get; set; }

        [DataMember]
        public ReportAttachmentTypes AttachmentType { get; set; }

        // destinations are always internal: email to an employee or to all non-suspended employees assigned to a group
        [DataMember, IsDbForeignKey]
        public int? DestEmployeeId { get; set; }
        [DataMember, IsDbForeignKey]
        public int? DestGroupId { get; set; }

        [DataMember]
        public Languages Language { get; set; }
        [DataMember]
        public string DateTimeFormat { get; set; }

        // Eg "(GMT-04:00) Atlantic Time (Canada)"
        [DataMember]
        public string TimeZoneId { get; set; }

        // Time of day to send report, measured in minutes. Offset from midnight. Eg 2:00 PM = [14 * 60 minutes per hour = 840 minutes]
        [DataMember]
        public int TimeOfDayMinutes { get; set; }

        // Either every week or every month the report is sent by email on specific days. See Enums.DaysOfWeek for possible values.
        [DataMember]
        public int? DayOfWeek { get; set; }

        // Either every week or every month the report is sent by email on specific days. Values may be 1 through 28, or -1 for the last day of the month.
        [DataMember]
        public int? DayOfMonth { get; set; }

        public string LogInfo()
        {
            var log = new System.Text.StringBuilder();

            log.Append($"{nameof(this.LocationId)} = {this.LocationId}; ");

            log.Append($"{nameof(this.Id)} = {this.Id}; ");
            log.Append($"{nameof(this.Delete)} = {this.Delete}; ");
            log.Append($"{nameof(this.Description)} = {this.Description}; ");

            if (this.ReportStandardId.HasValue)
            {
                log.Append($"{nameof(this.ReportStandardId)} = {this.ReportStandardId.Value}; ");
            }

            log.Append($"{nameof(this.ReportCustomId)} = {this.ReportCustomId}; ");
            log.Append($"{nameof(this.AttachmentType)} = {this.AttachmentType}; ");
            log.Append($"{nameof(this.DestEmployeeId)} = {this.DestEmployeeId}; ");
            log.Append($"{nameof(this.DestGroupId)} = {this.DestGroupId}; ");
            log.Append($"{nameof(this.Language)} = {this.Language}; ");
            log.Append($"{nameof(this.DateTimeFormat)} = {this.DateTimeFormat}; ");
            log.Append($"{nameof(this.TimeZoneId)} = {this.TimeZoneId}; ");
            log.Append($"{nameof(this.TimeOfDayMinutes)} = {this.TimeOfDayMinutes}; ");
            log.Append($"{nameof(this.DayOfWeek)} = {this.DayOfWeek}; ");
            log.Append($"{nameof(this.DayOfMonth)} = {this.DayOfMonth}; ");

            return log.ToString();
        }

        /// <summary>
        /// Takes a UTC time and returns the next send time in UTC. DayOfWeek wins when both
        /// schedule fields are set; with neither set this throws.
        /// </summary>
        public DateTime GetNextScheduledTime(DateTime fromNow)
        {
            // Now in local time of report user.
            var localNow = this.ConvertTimeCheckDaylightSavings(fromNow, TimeZoneInfo.Utc.Id, this.TimeZoneId);
            // Example: TimeOfDayMinutes 840 gives 14:00 local time.
            var timeOfDay = TimeSpan.FromMinutes(this.TimeOfDayMinutes);

            if (this.DayOfWeek != null)
            {
                // The weekday bit is 2 raised to the DayOfWeek number, with Sunday 1 and Saturday
                // 64, and it is tested against the DayOfWeek mask.
                DaysOfWeek localNowDow = (DaysOfWeek)Math.Pow(2, (int)localNow.DayOfWeek);
                // Check if report is later today.
                if ((this.DayOfWeek.Value & (int)localNowDow) == (int)localNowDow)
                {
                    var localScheduled = new DateTime(localNow.Year, localNow.Month, localNow.Day) + timeOfDay;

                    // Strictly earlier, so a call at exactly the scheduled minute moves on to a
                    // later day.
                    if (localNow < localScheduled)
                    {
                        // It is still possible to send today.
                        return this.ConvertTimeCheckDaylightSavings(localScheduled, this.TimeZoneId, TimeZoneInfo.Utc.Id);
                    }
                }

                // It is not today. Find next day.
                for (int i = 1; i <= 7; i++)
                {
                    var localDay = localNow.AddDays(i);
                    var dowPow2 = (DaysOfWeek)Math.Pow(2, (int)localDay.DayOfWeek);

                    if ((this.DayOfWeek.Value & (int)dowPow2) == (int)dowPow2)
                    {
                        var localScheduled = new DateTime(localDay.Year, localDay.Month, localDay.Day) + timeOfDay;
                        return this.ConvertTimeCheckDaylightSavings(localScheduled, this.TimeZoneId, TimeZoneInfo.Utc.Id);
                    }
                }
            }
            else if (DayOfMonth != null)
            {
                DateTime localScheduled;
                // The current month's length decides where day 29, 30, 31 or -1 lands. Example: in
                // February 2023, DayOfMonth 31 is sent on the 28th.
                int maxDayEachMonth = DateTime.DaysInMonth(localNow.Year, localNow.Month);

                // The last day of the month (-1) and days beyond the end of the month fall on the month's last day.
                if (this.DayOfMonth == -1 || this.DayOfMonth > maxDayEachMonth)
                {
                    localScheduled = new DateTime(localNow.Year, localNow.Month, maxDayEachMonth) + timeOfDay;
                }
                else
                {
                    localScheduled = new DateTime(localNow.Year, localNow.Month, DayOfMonth.Value) + timeOfDay;
                }

                if (localNow >= localScheduled)
                {
                    // The calculation starts from the first of the month before adding a month, so
                    // a late day such as the 31st cannot be clipped by AddMonths. The day is then
                    // clamped again for the next month's length.
                    var nextMonth = new DateTime(localNow.Year, localNow.Month, 1).AddMonths(1);
                    int maxDayNextMonth = DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month);
                    int day = (this.DayOfMonth == -1 || this.DayOfMonth > maxDayNextMonth) ? maxDayNextMonth : DayOfMonth.Value;
                    localScheduled = new DateTime(nextMonth.Year, nextMonth.Month, day) + timeOfDay;
                }

                return this.ConvertTimeCheckDaylightSavings(localScheduled, this.TimeZoneId, TimeZoneInfo.Utc.Id);
            }

            var exMessage = $"{nameof(GetNextScheduledTime)} in failed to get a valid datetime for the next scheduled report";
            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.UpdateAtService, exMessage));
        }

        /// <summary>
        /// Converts between system time zone ids. A local time that does not exist because of a
        /// daylight saving jump is retried one hour later.
        /// </summary>
        private DateTime ConvertTimeCheckDaylightSavings(DateTime date, string fromTimeZoneInfoId, string toTimeZoneInfoId)
        {
            try
            {
                // An unknown zone id raises TimeZoneNotFoundException, which this catch does not
                // handle, so it reaches the caller.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(date, fromTimeZoneInfoId, toTimeZoneInfoId);
            }
            catch (ArgumentException) // Usually not a valid time. Eg specifying 2:30am when clock jumps ahead to 3am due to daylight savings.
            {
                // Add one hour to cause datetime to become valid. This also moves into new hour later in the day :(.
                return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(date.AddHours(1), fromTimeZoneInfoId, toTimeZoneInfoId);
            }
        }
    }
}
