using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the MasterTools table (a part number), with its tag and user-defined fields.
    /// IssueUnit, IssueVerify and ReturnVerify hold the ids of a unit and of two verifications.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterTool : AbstractWcfObjectWithUserDefinedFields, IActiveScreenObject, IScreenObject, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public bool Deactivated { get; set; }
        [DataMember]
        public string PartNumber { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public IssueBehavior IssueBehavior { get; set; }
        [IsDbNullable]
        [DataMember]
        public DateTime? ImageUpdated { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? IssueUnit { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? ReturnVerify { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? IssueVerify { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? DefaultTolerance { get; set; }
        [DataMember]
        public bool RecordChildEvents { get; set; }
        [DataMember]
        public bool StatusOnTemplateMismatch { get; set; }
        [IsDbNullable]
        [DataMember]
        public string Tag { get; set; }

        public string DisplayName => PartNumber;

        protected override void AddLogInfo(StringBuilder info)
        {
            info.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            info.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            info.Append("PartNumber = " + PartNumber + "; ");
            info.Append("Description = " + Description + "; ");
            info.Append(string.Format("{0} = {1}; ", nameof(IssueBehavior), IssueBehavior));
            if (ImageUpdated.HasValue)
                info.Append(string.Format("{0} = {1}; ", nameof(ImageUpdated), ImageUpdated.Value));
            if (IssueUnit.HasValue)
                info.Append(string.Format("{0} = {1}; ", nameof(IssueUnit), IssueUnit.Value));
            if (ReturnVerify.HasValue)
                info.Append(string.Format("{0} = {1}; ", nameof(ReturnVerify), ReturnVerify.Value));
            if (IssueVerify.HasValue)
                info.Append(string.Format("{0} = {1}; ", nameof(IssueVerify), IssueVerify.Value));
            if (DefaultTolerance.HasValue)
                info.Append(string.Format("{0} = {1}; ", nameof(DefaultTolerance), DefaultTolerance.Value));
            info.Append(string.Format("{0} = {1}; ", nameof(RecordChildEvents), RecordChildEvents));
            info.Append(string.Format("{0} = {1}; ", nameof(StatusOnTemplateMismatch), StatusOnTemplateMismatch));
            info.Append("Tag = " + Tag + "; ");
        }
    }
}
