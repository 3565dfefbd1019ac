using System;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Holds the actual value of a parameter.  Id is primary key.  
    /// Through relationship to Parameters, holds name and type of parameter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfParameter : ILoggable
    {
        /// <summary>
        /// Parameterless constructor kept private for serialization; code must name the parameter.
        /// </summary>
        private WcfParameter()
        {
        }

        /// <summary>
        /// The enum's name becomes the stored parameter Name, so renaming an enum member changes
        /// which row it refers to.
        /// </summary>
        public WcfParameter(ParameterNamesDevice paramName, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null) :
            this(paramName.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        {
        }

        public WcfParameter(ParameterNamesService paramName, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null) :
            this(paramName.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        {
        }

        /// <summary>
        /// Every value slot is optional, and nothing here stops several typed values from being set
        /// at once.
        /// </summary>
        public WcfParameter(string name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
        {
            this.Name = name;
            this.ValueText = valueText;
            this.ValueDateTime = valueDateTime;
            this.ValueLong = valueLong;
            this.ValueDouble = valueDouble;
            this.ValueBoolean = valueBoolean;
        }
        
        /// <summary>
        /// Unique, non-null, and limited to 48 characters.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, case sensitive, and limited to 512 characters.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public string ValueText { get; set; }

        /// <summary>
        /// Nullable, uses millisecond precision.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public DateTime? ValueDateTime { get; set; }

        /// <summary>
        /// Nullable, SQL type is INT in range of -2,147,483,648 to 2,147,483,647.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public int? ValueLong { get; set; }

        /// <summary>
        /// Nullable, SQL type is FLOAT in range of -1.79E+308 to -2.23E-308 and 2.23E-308 to 1.79E+308.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public double? ValueDouble { get; set; }

        /// <summary>
        /// Nullable, SQL type is BIT which represents 1 or 0, true or false, respectively.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        public bool? ValueBoolean { get; set; }
        
        /// <summary>
        /// Only non-null values are logged, so the output shows which typed slot a parameter uses.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();

            sb.Append($"Name = {this.Name}; ");

            if (this.ValueText != null)
            {
                sb.Append($"ValueText = {this.ValueText}; ");
            }

            if (this.ValueDateTime != null)
            {
                sb.Append($"{nameof(this.ValueDateTime)} = {this.ValueDateTime.Value}; ");
            }

            if (this.ValueLong != null)
            {
                sb.Append($"{nameof(this.ValueLong)} = {this.ValueLong}; ");
            }

            if (this.ValueDouble != null)
            {
                sb.Append($"{nameof(this.ValueDouble)} = {this.ValueDouble}; ");
            }

            if (this.ValueBoolean != null)
            {
                sb.Append($"{nameof(this.ValueBoolean)} = {this.ValueBoolean}; ");
            }

            return sb.ToString();
        }
    }
}
