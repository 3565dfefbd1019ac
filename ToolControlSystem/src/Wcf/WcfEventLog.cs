using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the EventLog table. Every id but ID is nullable, as its column is; at least one
    /// of the four Parent ids must be set before the row is stored.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfEventLog : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public DateTime EventTime { get; set; }
        [DataMember]
        public LogActions Action { get; set; }
        [DataMember]
        public int? ToolId { get; set; }
        [DataMember]
        public int? Drawer { get; set; }
        [DataMember]
        public int? RoiID { get; set; }
        [DataMember]
        public int? LocationSourceID { get; set; }
        [DataMember]
        public int? LocationDestID { get; set; }
        [DataMember]
        public int? LocationGenericID { get; set; }
        [DataMember]
        public string WorkOrder { get; set; }
        [DataMember]
        public int? ParentAffEmpID { get; set; }
        [DataMember]
        public int? ParentSourceID { get; set; }
        [DataMember]
        public int? ParentDestID { get; set; }
        [DataMember]
        public int? ParentGroupID { get; set; }
        [DataMember]
        public int? EmployeeId { get; set; }
        [DataMember]
        public int? AffectedEmployeeId { get; set; }
        [DataMember]
        public int? GroupID { get; set; }
        [DataMember]
        public decimal? Quantity { get; set; }
        [DataMember]
        public EventLogDataTypes DataType { get; set; }
        [DataMember]
        public int? DataIDWas { get; set; }
        [DataMember]
        public int? DataIDIs { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public int? SessionID { get; set; }
        [DataMember]
        public int? ProcessID { get; set; }
        [DataMember]
        public int? DeviceID { get; set; }

        /// <summary>
        /// Set when Drawer and RoiID are to be taken from the tool's pocket as the event is stored
        /// on the device.
        /// </summary>
        [DataMember]
        public bool NeedsPocketLookup { get; set; }

        /// <summary>
        /// Returns a log string that provides the value for each property that is set.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", nameof(ID), ID));
            sb.Append(string.Format("{0} = {1}; ", nameof(EventTime), EventTime));
            sb.Append(string.Format("{0} = {1}; ", nameof(Action), Action));
            Append(sb, nameof(ToolId), ToolId);
            Append(sb, nameof(Drawer), Drawer);
            Append(sb, nameof(RoiID), RoiID);
            Append(sb, nameof(LocationSourceID), LocationSourceID);
            Append(sb, nameof(LocationDestID), LocationDestID);
            Append(sb, nameof(LocationGenericID), LocationGenericID);
            if (WorkOrder != null)
                sb.Append("WorkOrder = " + WorkOrder + "; ");
            Append(sb, nameof(ParentAffEmpID), ParentAffEmpID);
            Append(sb, nameof(ParentSourceID), ParentSourceID);
            Append(sb, nameof(ParentDestID), ParentDestID);
            Append(sb, nameof(ParentGroupID), ParentGroupID);
            Append(sb, nameof(EmployeeId), EmployeeId);
            Append(sb, nameof(AffectedEmployeeId), AffectedEmployeeId);
            Append(sb, nameof(GroupID), GroupID);
            if (Quantity.HasValue)
                sb.Append(string.Format("{0} = {1}; ", nameof(Quantity), Quantity.Value));
            sb.Append(string.Format("{0} = {1}; ", nameof(DataType), DataType));
            Append(sb, nameof(DataIDWas), DataIDWas);
            Append(sb, nameof(DataIDIs), DataIDIs);
            if (Data != null)
                sb.Append("Data = " + Data + "; ");
            Append(sb, nameof(SessionID), SessionID);
            Append(sb, nameof(ProcessID), ProcessID);
            Append(sb, nameof(DeviceID), DeviceID);
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string name, int? value)
        {
            if (value.HasValue)
                sb.Append(string.Format("{0} = {1}; ", name, value.Value));
        }
    }
}
