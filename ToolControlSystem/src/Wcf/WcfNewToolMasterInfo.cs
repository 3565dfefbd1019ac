/*
 * Extends the default tool data with an optional units id, built either from explicit values or by
 * copying an existing WcfDefaultTool.
 */
using ToolControlSystem.Enums;
using System;
using System.Text;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfNewToolMasterInfo : WcfDefaultTool
    {
        public WcfNewToolMasterInfo(int id, string partNumber, string description, int masterIdDefault, IssueBehavior issueBehavior,int? unitsId)
            : base(id, partNumber, description, masterIdDefault, issueBehavior)
        {
            UnitsId = unitsId;
        }

        /// <summary>
        /// Copies the five base values from defaultTool and chains to the first constructor, so
        /// both paths set up the base the same way. A null defaultTool throws.
        /// </summary>
        public WcfNewToolMasterInfo(WcfDefaultTool defaultTool, int? unitsId)
            : this(defaultTool.Id, defaultTool.PartNumber, defaultTool.Description, defaultTool.MasterIdDefault, defaultTool.IssueBehavior, unitsId)
        {
        }

        [DataMember]
        public int? UnitsId { get; set; }

        /// <summary>
        /// UnitsId is appended straight after the base text only when it has a value, e.g.
        /// "UnitsId: 4".
        /// </summary>
        public override string LogInfo()
        {
            var lStringBuilder = new StringBuilder();
            lStringBuilder.Append(base.LogInfo());
            if (UnitsId != null)
            {
                lStringBuilder.Append($"{nameof(UnitsId)}: {UnitsId}");
            }

            return lStringBuilder.ToString();
        }
    }
}
