/*
 * Holds the device's location ids, the signed-in employee and an optional work session (work
 * location, sub-location, work order), and stamps them onto WcfEventLog records. StartSession
 * fills the session fields and sets SessionID, EndSession blanks them, and Clear also drops the
 * employee. The Create methods differ in what they copy: the device form uses session state, the
 * logged-out form only device and time, the tool form uses the tool's home location as source, and
 * the previously-issued form takes destination and work order from its arguments. LogInfo and
 * WorkLocationDisplayString render the current state as text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    [Serializable]
    [DataContract]
    public class EventLogInfo : ILoggable
    {
        #region SessionID

        /// <summary>
        /// Its Kind is Unspecified. StartSession subtracts it from UtcNow, so a session id counts
        /// seconds from this base read as UTC, and the value returned by GetDateTimeFromSessionId
        /// carries no Kind.
        /// </summary>
        [NonSerialized]
        private static readonly DateTime BaseDateTime = new DateTime(2019, 1, 1);

        /// <summary>
        /// Inverse of the id set by StartSession: an id of 86400 gives one day after the base.
        /// </summary>
        public static DateTime GetDateTimeFromSessionId(int sessionId)
        {
            return BaseDateTime.AddSeconds(sessionId);
        }

        #endregion

        #region WorkLocation

        [DataMember]
        public WcfLocation WorkLocation { get; private set; }

        [DataMember]
        public WcfLocationGeneric LocationGeneric { get; private set; }

        #endregion

        [DataMember]
        public int DeviceLocationId { get; set; }

        [DataMember]
        public int DeviceParentLocationId { get; set; }

        [DataMember]
        public int? CurrentEmployeeId { get; set; }

        [DataMember]
        public int? WorkLocationParentId { get; private set; }

        [DataMember]
        public string WorkOrder { get; private set; }

        [DataMember]
        public int? SessionID { get; private set; }

        public void StartSession(int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric subLocation, string workOrder)
        {
            // The cast drops fractional seconds, so two sessions started within the same second
            // get equal ids. An int holds about 68 years of seconds.
            SessionID = (int)(DateTime.UtcNow - BaseDateTime).TotalSeconds;
            WorkLocation = workLocation;
            WorkLocationParentId = workLocationParentId;
            LocationGeneric = subLocation;
            WorkOrder = workOrder;
        }

        public void EndSession()
        {
            SessionID = null;
            WorkLocation = null;
            WorkLocationParentId = null;
            LocationGeneric = null;
            WorkOrder = null;
        }

        public WcfEventLog CreateEventLogDevice(LogActions action, DateTime? eventTime, string data = null, int? employeeIdOverride = null)
        {
            // A null eventTime means "now" in UTC, and employeeIdOverride takes precedence over
            // the signed-in employee. The device is identified by its location id.
            WcfEventLog result = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,

                LocationSourceID = DeviceLocationId,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = employeeIdOverride ?? CurrentEmployeeId,

                LocationDestID = WorkLocation?.Id,
                ParentDestID = WorkLocationParentId,

                LocationGenericID = LocationGeneric?.Id,

                WorkOrder = WorkOrder,

                Data = data,

                SessionID = SessionID,

                DeviceID = DeviceLocationId
            };

            return result;
        }

        /// <summary>
        /// For events with nobody signed in: it carries no employee, session, destination or work
        /// order, and leaves DeviceID unset.
        /// </summary>
        public WcfEventLog CreateEventLogDeviceLoggedOut(LogActions action, DateTime? eventTime, string data = null)
        {
            WcfEventLog result = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = DeviceLocationId,
                ParentSourceID = DeviceParentLocationId,
                Data = data
            };

            return result;
        }

        /// <summary>
        /// The source is the tool's home location rather than the device, while the parent source,
        /// employee, destination and session still come from the current state.
        /// </summary>
        public WcfEventLog CreateEventLogForToolInDevice(LogActions action, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawerNumber, string data = null)
        {
            WcfEventLog result = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,

                ToolId = toolId,
                LocationSourceID = toolHomeLocationId,
                Drawer = drawerNumber,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = CurrentEmployeeId,

                LocationDestID = WorkLocation?.Id,
                ParentDestID = WorkLocationParentId,

                LocationGenericID = LocationGeneric?.Id,

                WorkOrder = WorkOrder,

                Data = data,

                SessionID = SessionID,

                DeviceID = DeviceLocationId
            };

            return result;
        }

        /// <summary>
        /// Destination, sub-location and work order come from the tool's earlier issue, not from
        /// the current session; only the employee and SessionID reflect the present login.
        /// </summary>
        public WcfEventLog CreateEventLogForPreviouslyIssuedToolInDevice(LogActions action, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawerNumber, int? issuedLocationId, int? issuedLocationParentId, int? issuedGenericId, string workOrder, string data = null)
        {
            WcfEventLog result = new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,

                ToolId = toolId,
                Drawer = drawerNumber,

                LocationSourceID = toolHomeLocationId,
                ParentSourceID = DeviceParentLocationId,
                EmployeeId = CurrentEmployeeId,

                LocationDestID = issuedLocationId,
                ParentDestID = issuedLocationParentId,

                LocationGenericID = issuedGenericId,

                WorkOrder = workOrder,

                Data = data,

                SessionID = SessionID,

                DeviceID = DeviceLocationId
            };

            return result;
        }

        /// <summary>
        /// EndSession alone keeps the employee; this also clears it.
        /// </summary>
        public void Clear()
        {
            CurrentEmployeeId = null;
            EndSession();
        }

        /// <summary>
        /// Each optional field appears only when set, as "Name = value; " pairs on one line.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder strBldr = new StringBuilder();
            strBldr.Append($"{nameof(DeviceLocationId)} = {DeviceLocationId}; ");
            strBldr.Append($"{nameof(DeviceParentLocationId)} = {DeviceParentLocationId}; ");

            if (CurrentEmployeeId.HasValue)
            { strBldr.Append($"{nameof(CurrentEmployeeId)} = {CurrentEmployeeId.Value}; "); }

            if (WorkLocation != null)
            { strBldr.Append($"{nameof(WorkLocation)} = {WorkLocation.Id} / {WorkLocation.DisplayName}; "); }

            if (WorkLocationParentId.HasValue)
            { strBldr.Append($"{nameof(WorkLocationParentId)} = {WorkLocationParentId.Value}; "); }

            if (LocationGeneric != null)
            { strBldr.Append($"{nameof(LocationGeneric)} = {LocationGeneric.Id} / {LocationGeneric.DisplayName}; "); }

            if (WorkOrder != null)
            { strBldr.Append($"{nameof(WorkOrder)} = {WorkOrder}; "); }

            if (SessionID.HasValue)
            { strBldr.Append($"{nameof(SessionID)} = {SessionID.Value}; "); }

            return strBldr.ToString();
        }

        /// <summary>
        /// Joins the parts that are present with " / ", and the hasContent flag prevents a leading
        /// separator. For example, location "Bay 3", no sub-location and work order "WO1" give "Bay
        /// 3 / WO1"; with nothing set the result is an empty string.
        /// </summary>
        public string WorkLocationDisplayString
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                bool hasContent = false;

                if (WorkLocation != null)
                {
                    sb.Append(WorkLocation.DisplayName);
                    hasContent = true;
                }

                if (LocationGeneric != null)
                {
                    if (hasContent)
                    { sb.Append(" / "); }

                    sb.Append(LocationGeneric.DisplayName);
                    hasContent = true;
                }

                if (WorkOrder != null)
                {
                    if (hasContent)
                    { sb.Append(" / "); }

                    sb.Append(WorkOrder);
                    hasContent = true;
                }

                return sb.ToString();
            }
        }
    }

    #region Event Classes
    /// <summary>
    /// Event types for the composite presentation event aggregator, each carrying an untyped object
    /// payload.
    /// </summary>
    public class Events
    {
        public class DateChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<Object> { }
        public class UserChangedTimeEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<Object> { }
    }
    #endregion
}
