/*
 * Wraps one WcfAuditType for display and selection, copying its Id and Name and starting with an
 * empty, replaceable Eventlogs list.
 */
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice {
    public class AuditScreenObject : IScreenObject {
        public string DisplayName { get; private set; }
        public int Id { get; private set; }
        public WcfAuditType AuditType { get; private set; }
        public List<WcfEventLog> Eventlogs { get; set; }

        public AuditScreenObject(WcfAuditType audit) {
            Id = audit.Id;
            DisplayName = audit.Name;
            AuditType = audit;
            Eventlogs = new List<WcfEventLog>();
        }
    }
}
