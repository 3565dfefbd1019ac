using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Tool template keyed by part number and issue behavior. The known type lets the derived
    /// WcfNewToolMasterInfo travel where a WcfDefaultTool is declared.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(WcfNewToolMasterInfo))]
    public class WcfDefaultTool: I_IdObject, ILoggable
    {
        // parameterless constructor for serialization
        [Obsolete("For serialization only", true)]
        private WcfDefaultTool() { }

        public WcfDefaultTool(int id, string partNumber, string description, int masterIdDefault, IssueBehavior issueBehavior)
        {
            Id = id;
            PartNumber = partNumber;
            Description = description;
            MasterIdDefault = masterIdDefault;
            IssueBehavior = issueBehavior;
        }

        /// <summary>
        /// A reference to the DefaultTool row in the database that is stored in this WcfDefaultTool object.
        /// A default value of -1 can be used if no DB record exists.
        /// </summary>
        [DataMember]
        [ExcludeFromUpdateTest]
        public int Id { get; set; }

        [DataMember]
        [SuppressMessage("Usage", "SUA103:Use the nameof keyword", Justification = "Data Contract and DataMember requires this format.")]
        public string PartNumber { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A reference to the Master row in the database that is stored in this WcfDefaultTool object.
        /// A default value of -1 can be used if no DB record exists.
        /// </summary>
        [DataMember]
        [IsDbForeignKey]
        public int MasterIdDefault { get; set; }

        [DataMember]
        public IssueBehavior IssueBehavior { get; set; }

        /// <summary>
        /// Virtual so derived types can append their own members.
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append("PartNumber = " + PartNumber + "; ");
            sb.Append("Description = " + Description + "; ");
            sb.Append($"{nameof(MasterIdDefault)} = {MasterIdDefault}; ");
            sb.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            return sb.ToString();
        }
    }

    public static class WcfDefaultToolExtensions
    {
        /// <summary>
        /// Matches the part number with case-sensitive ordinal Equals and returns null when there
        /// is no match. Throws if any entry has a null PartNumber.
        /// </summary>
        public static WcfDefaultTool GetByPartNumberIssueBehavior(this List<WcfDefaultTool> defaultTools, string partnumber, IssueBehavior issueBehavior)
        {
            return defaultTools.FirstOrDefault(dt => dt.PartNumber.Equals(partnumber) && dt.IssueBehavior == issueBehavior);
        }
    }
}
