/*
 * Defines the request objects used to open database streams over WCF. WcfDbStreamRequest names the
 * data type, an optional key and optional event-log criteria. Its KnownType list lets the
 * serializer accept the derived request classes where the base type is declared.
 * WcfDbEventStreamRequest holds a time window and a filter set by one of three constructors: a
 * location filter, a forensic lookup of an object, or a forensic lookup of one tool in a device
 * drawer. It can also clone, log and validate itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A derived request sent through a member typed as this base class is accepted only when it is
    /// listed here, so each new subclass needs its own KnownType entry.
    /// </summary>
    [DataContract]
    [KnownType(typeof(WcfDbToolQuantityMonitorStreamRequest))]
    [KnownType(typeof(WcfCustomizationStreamRequest))]
    [KnownType(typeof(WcfToolDisplayStreamRequest))]
    [KnownType(typeof(WcfToolDisplay_DropOffCandidate_StreamRequest))]
    [KnownType(typeof(WcfToolDisplay_IssuedToolLockOut_StreamRequest))]
    public class  WcfDbStreamRequest
    {
        [DataMember]
        public DbStreamDataTypes DataType { get; set; }

        /// <summary>
        /// Location or Tool ID based on DataType
        /// </summary>
        [DataMember]
        public int? DataKey { get; set; }

        [DataMember]
        public WcfDbEventStreamRequest EventData { get; set; }

    }

    [DataContract]
    public class WcfDbEventStreamRequest
    {
        public WcfDbEventStreamRequest() { }
        
        /// <summary>
        /// Non-forensic search: the location id goes into ObjectID with ObjectType Empty, and
        /// DeviceLocationID, TargetAction and Drawer keep their defaults (null, null, 0). Language
        /// comes before displayText here but after it in the other two constructors.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, int filterLocationId, Languages language = Languages.English, string displayText = null)
        {
            this.StartTime = start;
            this.EndTime = end;
            this.IsForensicsMode = false;
            this.ObjectType = EventLogDataTypes.Empty;
            this.ObjectID = filterLocationId;
            this.Language = language;
            this.DisplayText = displayText;
        }

        /// <summary>
        /// Forensic search for one object of the given type; device, action and drawer stay unset.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, EventLogDataTypes objectType, int objectId, string displayText = null, Languages language = Languages.English)
        {
            this.IsForensicsMode = true;
            this.ObjectType = objectType;
            this.ObjectID = objectId;
            this.StartTime = start;
            this.EndTime = end;
            this.DisplayText = displayText;
            this.Language = language;
        }

        /// <summary>
        /// Forensic search narrowed to one tool, for one action, in one drawer of one device.
        /// ObjectType is always Tools here.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, int toolId, int deviceId, int drawer, LogActions targetAction, string displayText = null, Languages language = Languages.English)
        {
            this.TargetAction = targetAction;
            this.DeviceLocationID = deviceId;
            this.IsForensicsMode = true;
            this.ObjectType = EventLogDataTypes.Tools;
            this.ObjectID = toolId;
            this.Drawer = drawer;
            this.StartTime = start;
            this.EndTime = end;
            this.DisplayText = displayText;
            this.Language = language;
        }

        /// <summary>
        /// Copies each member individually. Every member is a value type, a nullable or a string,
        /// so the copy shares nothing mutable with the original. DisplayText is copied too,
        /// although it is not serialized.
        /// </summary>
        public WcfDbEventStreamRequest Clone()
        {
            var result = new WcfDbEventStreamRequest
            {
                StartTime = this.StartTime,
                EndTime = this.EndTime,
                Language = this.Language,
                IsForensicsMode = this.IsForensicsMode,
                ObjectType = this.ObjectType,
                ObjectID = this.ObjectID,
                DeviceLocationID = this.DeviceLocationID,
                TargetAction = this.TargetAction,
                DisplayText = this.DisplayText,
                Drawer = this.Drawer
            };

            return result;
        }

        [DataMember]
        public DateTime StartTime { get; set; }
        [DataMember]
        public DateTime EndTime { get; set; }
        [DataMember]
        public Languages Language { get; set; }

        [DataMember]
        public bool IsForensicsMode { get; set; }
        [DataMember]
        public EventLogDataTypes ObjectType { get; set; }
        [DataMember]
        public int ObjectID { get; set; }
        [DataMember]
        public int? DeviceLocationID { get; set; }
        [DataMember]
        public LogActions? TargetAction { get; set; }
        [DataMember]
        public int Drawer { get; set; }
        
        /// <summary>
        /// Text describing what we are searching for.  This is used to prefix the resulting columns with some filterable info
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// Dates are written as day-month-year only, so the time of day is dropped. Device, action
        /// and drawer appear only when set, and a drawer of 0 counts as unset.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder logOutput = new StringBuilder();

            logOutput.Append($"{nameof(this.IsForensicsMode)} = {this.IsForensicsMode}; ");
            logOutput.Append($"{nameof(this.ObjectType)} = {this.ObjectType}; ");
            logOutput.Append($"{nameof(this.ObjectID)} = {this.ObjectID}; ");
            logOutput.Append($"{nameof(this.StartTime)} = {this.StartTime:dd-MM-yyyy}; ");
            logOutput.Append($"{nameof(this.EndTime)} = {this.EndTime:dd-MM-yyyy}; ");
            logOutput.Append($"{nameof(this.Language)} = {this.Language}; ");
            if (this.DeviceLocationID.HasValue)
            {
                logOutput.Append($"{nameof(this.DeviceLocationID)} = {this.DeviceLocationID.Value}; ");
            }
            if (this.TargetAction.HasValue)
            {
                logOutput.Append($"{nameof(this.TargetAction)} = {this.TargetAction.Value}; ");
            }
            if (this.Drawer > 0)
            {
                logOutput.Append($"{nameof(this.Drawer)} = {this.Drawer}; ");
            }

            return logOutput.ToString();
        }

        /// <summary>
        /// Returns one localized message for each bad date, so an empty list means the request is
        /// valid. Only the lower bound is checked; the two dates are not compared with each other.
        /// </summary>
        public List<string> Validate()
        {
            List<string> invalidParams = new List<string>();

            if (!IsValidSqlDate(StartTime))
            {
                invalidParams.Add(GUIStrings.DateStart + ": " + GUIStrings.InvalidParameter);
            }
            if (!IsValidSqlDate(EndTime))
            {
                invalidParams.Add(GUIStrings.DateEnd + ": " + GUIStrings.InvalidParameter);
            }            

            return invalidParams;
        }

        /// <summary>
        /// SqlDateTime cannot hold values before its MinValue, and default(DateTime) is below that,
        /// so an unset StartTime or EndTime fails here.
        /// </summary>
        private bool IsValidSqlDate(DateTime dateTime)
        {
            return dateTime >= System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }
    }

    [DataContract]
    public class WcfDbToolQuantityMonitorStreamRequest : WcfDbStreamRequest
    {
        [DataMember]
        public int LocationId { get; set; }
        [DataMember]
        public int? MasterToolId { get; set; }
    }

    [DataContract]
    public class WcfCustomizationStreamRequest : WcfDbStreamRequest
    {
        [DataMember]
        public int? EmployeeId { get; set; }
        [DataMember]
        public int? LocationId { get; set; }
        [DataMember]
        public int? CustomizationId { get; set; }
    }

    [DataContract]
    public class WcfToolDisplayStreamRequest : WcfDbStreamRequest
    {
        /// <summary>
        /// Every tool-display request, including both subclasses below, gets DataType
        /// WcfToolDisplay here, because their constructors call this one implicitly.
        /// </summary>
        public WcfToolDisplayStreamRequest()
        {
            this.DataType = DbStreamDataTypes.WcfToolDisplay;
        }
    }

    [DataContract]
    public class WcfToolDisplay_DropOffCandidate_StreamRequest : WcfToolDisplayStreamRequest
    {
        /// <summary>
        /// FilterByEmployeeId selects whose tools are listed and RequestingEmployeeId records who
        /// asked; both are stored as given.
        /// </summary>
        public WcfToolDisplay_DropOffCandidate_StreamRequest(int filterByEmployeeId, int requestingEmployeeId)
        {
            this.FilterByEmployeeId = filterByEmployeeId;
            this.RequestingEmployeeId = requestingEmployeeId;
        }

        [DataMember]
        public int FilterByEmployeeId { get; set; }
        [DataMember]
        public int RequestingEmployeeId { get; set; }
    }

    [DataContract]
    public class WcfToolDisplay_IssuedToolLockOut_StreamRequest : WcfToolDisplayStreamRequest
    {
        public WcfToolDisplay_IssuedToolLockOut_StreamRequest(int filterByEmployeeId)
        {
            this.FilterByEmployeeId = filterByEmployeeId;
        }

        [DataMember]
        public int FilterByEmployeeId { get; set; }

        /// <summary>
        /// Keeps tools whose home location is an optical toolbox and which have either no status
        /// list or no status whose type behaves as ManagedOutOfBox. Example: of three toolbox
        /// tools, one carrying a ManagedOutOfBox status, two are returned. A null list, or a tool
        /// with a null HomeLocation, throws.
        /// </summary>
        public static List<WcfToolDisplay> FilterByToolboxTools(List<WcfToolDisplay> issuedTools)
        {
            return issuedTools.Where(it => it.HomeLocation.LocationType == LocationTypes.OpticalToolBox)
                              .Where(it => it.Status == null || !it.Status.Any(s => s.StatusType.Behavior == StatusTypeBehaviors.ManagedOutOfBox))
                              .ToList();
        }
    }

}
