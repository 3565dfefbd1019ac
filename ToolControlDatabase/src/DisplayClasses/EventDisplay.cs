/*
 * Holds one event log row as a read-only, serializable display record carrying every id and name
 * the row has, and builds the jump links a user can follow from it. Only the constructor sets
 * values, apart from FilesAvailable, which is not serialized and must be filled in before
 * GetHotLinkOptions for a session file link to appear. Event times are stored as UTC and converted
 * to local time when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Only members marked DataMember go through the data-contract serializer, so EventTimeLocal
    /// and FilesAvailable are left out of it.
    /// </summary>
    [DataContract, Serializable]
    public class EventDisplay : IHotLinkListProvider
    {
        /// <summary>
        /// Arguments are stored unchanged apart from eventTime. The positional order puts dataIDWas
        /// before dataIDIs and roiID between drawer and toolID, so callers must follow this order
        /// and not the property order.
        /// </summary>
        public EventDisplay(int eventID, DateTime eventTime, LogActions actionId, string actionName, int? drawer, int? roiID, int? toolID,
            string partNumber, string toolName, int? locationSourceID, string locationSourceName, int? locationDestinationID, string locationDestinationName,
            int? locationGenericID, string locationGenericName,
            string workOrder, int? employeeID, string employeeName, int? affectedEmployeeID, string affectedEmployeeName, int? groupID, string groupName,
            decimal? quantity, int dataType, int? dataIDWas, int? dataIDIs, string data, int? affEmpParentId, string affEmpParentName,
            int? locSourceParentId, string locSourceParentName, int? locDestParentId, string locDestParentName, int? groupParentId, string groupParentName,
            int? sessionID, int? processID, int? deviceID, string dataIdString, int? masterToolId)
        {
            ID = eventID;
            // SpecifyKind relabels the value as UTC without shifting it. A stored 14:00 read back
            // with an unspecified kind becomes 14:00 UTC, and EventTimeLocal can then convert it
            // correctly.
            EventTime = DateTime.SpecifyKind(eventTime, DateTimeKind.Utc);
            ActionID = actionId;
            ActionName = actionName;
            Drawer = drawer;
            ToolID = toolID;
            PartNumber = partNumber;
            ToolName = toolName;
            EmployeeID = employeeID;
            EmployeeName = employeeName;
            AffectedEmployeeID = affectedEmployeeID;
            AffectedEmployeeName = affectedEmployeeName;
            LocationSourceID = locationSourceID;
            LocationSourceName = locationSourceName;
            LocationDestID = locationDestinationID;
            LocationDestName = locationDestinationName;
            LocationGenericID = locationGenericID;
            LocationGenericName = locationGenericName;
            WorkOrder = workOrder;
            GroupID = groupID;
            GroupName = groupName;
            Quantity = quantity;
            Data = data;
            DataType = dataType;
            DataIdIs = dataIDIs;
            DataIdWas = dataIDWas;

            LocationDestParentName = locDestParentName;
            LocationSourceParentName = locSourceParentName;
            AffectedEmployeeParentName = affEmpParentName;
            LocationGroupParentName = groupParentName;
            LocationDestParentId = locDestParentId;
            LocationSourceParentId = locSourceParentId;
            AffectedEmployeeParentId = affEmpParentId;
            LocationGroupParentId = groupParentId;
            SessionID = sessionID;
            ProcessID = processID;
            DeviceID = deviceID;
            RoiID = roiID;
            DataIdString = dataIdString;
            MasterToolId = masterToolId;
        }

        #region Serialized Properties
        [DataMember]
        public DateTime EventTime { get; private set; }

        /// <summary>
        /// Computed on every read from EventTime using the machine's time zone. For example, 14:00
        /// UTC shows as 15:00 where the zone is one hour ahead of UTC.
        /// </summary>
        public DateTime EventTimeLocal
        {
            get { return EventTime.ToLocalTime(); }
        }

        [DataMember]
        public string ActionName { get; private set; }

        [DataMember]
        public int? Drawer { get; private set; }

        [DataMember]
        public string PartNumber { get; private set; }

        [DataMember]
        public string ToolName { get; private set; }

        [DataMember]
        public string EmployeeName { get; private set; }

        [DataMember]
        public string AffectedEmployeeName { get; private set; }

        [DataMember]
        public string LocationSourceName { get; private set; }

        [DataMember]
        public string LocationDestName { get; private set; }

        [DataMember]
        public string LocationGenericName { get; private set; }

        [DataMember]
        public string WorkOrder { get; private set; }

        [DataMember]
        public string GroupName { get; private set; }

        [DataMember]
        public decimal? Quantity { get; private set; }

        [DataMember]
        public string Data { get; private set; }

        /// <summary>
        /// Parent names and ids of the affected employee, the source and destination locations and
        /// the group; the constructor maps the group parent into LocationGroupParentName and
        /// LocationGroupParentId.
        /// </summary>
        [DataMember]
        public string AffectedEmployeeParentName { get; private set; }

        [DataMember]
        public string LocationSourceParentName { get; private set; }

        [DataMember]
        public string LocationDestParentName { get; private set; }

        [DataMember]
        public string LocationGroupParentName { get; private set; }

        [DataMember]
        public int ID { get; private set; }

        [DataMember]
        public LogActions ActionID { get; private set; }

        [DataMember]
        public int? ToolID { get; private set; }

        [DataMember]
        public int? LocationSourceID { get; private set; }

        [DataMember]
        public int? LocationDestID { get; private set; }

        [DataMember]
        public int? LocationGenericID { get; private set; }

        [DataMember]
        public int? GroupID { get; private set; }

        [DataMember]
        public int? EmployeeID { get; private set; }

        [DataMember]
        public int? AffectedEmployeeID { get; private set; }

        [DataMember]
        public int? RoiID { get; private set; }

        /// <summary>
        /// Plain int category of the data the event touched. GetHotLinkOptions compares it with the
        /// EventLogDataTypes values to decide how DataIdIs and DataIdWas are read.
        /// </summary>
        [DataMember]
        public int DataType { get; private set; }

        /// <summary>
        /// Before and after ids of the changed data. For master tool events both are master tool
        /// ids, and either may be null.
        /// </summary>
        [DataMember]
        public int? DataIdWas { get; private set; }

        [DataMember]
        public int? DataIdIs { get; private set; }

        [DataMember]
        public int? AffectedEmployeeParentId { get; private set; }

        [DataMember]
        public int? LocationSourceParentId { get; private set; }

        [DataMember]
        public int? LocationDestParentId { get; private set; }

        [DataMember]
        public int? LocationGroupParentId { get; private set; }

        /// <summary>
        /// SessionID, DeviceID and the two location ids feed the session file link, where any
        /// missing one becomes -1.
        /// </summary>
        [DataMember]
        public int? SessionID { get; private set; }

        [DataMember]
        public int? ProcessID { get; private set; }

        [DataMember]
        public int? DeviceID { get; private set; }

        [DataMember]
        public string DataIdString { get; private set; }

        [DataMember]
        public int? MasterToolId { get; private set; }

        /// <summary>
        /// Not a DataMember and not set by the constructor, so it stays null until a caller fills
        /// it in. Null simply means no file links.
        /// </summary>
        public FileTypes[] FilesAvailable { get; set; }

        #endregion

        /// <summary>
        /// Builds jump links in a fixed order: tool, master tools, group, employee, affected
        /// employee, source location, destination location, session file. A multi-selection gets an
        /// empty list, never null. Each link is added only when its id is present, and employee
        /// links are not merged, so an event whose employee and affected employee share an id
        /// yields two employee links.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                if (ToolID != null)
                {
                    // One link to the tool (History, Transactions and the context menus all jump
                    // to the tool in the catalog).
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, ToolID.Value, -1, -1, -1));
                }

                // For a master tool event, DataIdIs and DataIdWas are master tool ids: each gives
                // one master tool link. The lifted comparison "> 0" drops null and non-positive
                // ids, and Distinct merges equal ones. For example, Is=5 and Was=5 give one link.
                if (DataType == (int)EventLogDataTypes.MasterTools)
                {
                    options.AddRange(new[] { DataIdIs, DataIdWas }.Where(mt => mt > 0).Distinct().Select(
                        mt => new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.MasterTool, mt.Value, 1, -1, -1)));
                }

                if (GroupID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, GroupID.Value, -1, -1, -1));
                }
                if (EmployeeID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, EmployeeID.Value, -1, -1, -1));
                }
                if (AffectedEmployeeID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, AffectedEmployeeID.Value, -1, -1, -1));
                }
                if (LocationSourceID != null)
                {
                    // Location links pass the location id in both id slots, the same form the
                    // location tree picker uses for its own location link.
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, LocationSourceID.Value, LocationSourceID.Value, -1, -1));
                }
                if (LocationDestID != null)
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, LocationDestID.Value, LocationDestID.Value, -1, -1));
                }
                // The session-file link appears only when FilesAvailable lists SessionFile.
                // Missing session, device and location ids fall back to -1, the value used for
                // unused arguments everywhere else.
                if (FilesAvailable != null && FilesAvailable.Contains(FileTypes.SessionFile))
                {
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.SessionFile, SessionID ?? -1, LocationSourceID ?? -1, DeviceID ?? -1, LocationDestID ?? -1));
                }
            }
            return options;
        }
    }
}
