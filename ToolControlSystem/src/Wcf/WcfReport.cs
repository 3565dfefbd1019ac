using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Reports table: a saved custom report. A null Owner shares the report with
    /// every employee; Data holds the serialized report nodes.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfReport : ILoggable, I_IdObject
    {
        public WcfReport(int id, string name, string description, ReportTypes reportType, int? owner, string data, bool delete = false)
        {
            Id = id;
            Name = name;
            Description = description;
            ReportType = reportType;
            Owner = owner;
            Data = data;
            Delete = delete;
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public ReportTypes ReportType { get; set; }
        [IsDbNullable]
        [DataMember]
        public int? Owner { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// Data is left out, as it can be long.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(ReportType)} = {ReportType}; ");
            sb.Append($"{nameof(Owner)} = {Owner}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");

            return sb.ToString();
        }
    }
}
