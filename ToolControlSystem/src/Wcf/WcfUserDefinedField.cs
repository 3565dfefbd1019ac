/*
 * Defines one user-defined field: the table it extends, its data type, its name text and a delete
 * flag. It also holds limits on field count per table, title length and string value length.
 * GetDefaultValue gives the starting value for a field of this type.
 */
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [System.Serializable, DataContract]
    public class WcfUserDefinedField: ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int ID { get; set; }

        [ExcludeFromUpdateTest, DataMember]
        public UserDefinedFieldTargets TargetTable { get; set; }

        [ExcludeFromUpdateTest, DataMember]
        public UserDefinedFieldDataTypes DataType { get; set; }

        [DataMember]
        public WcfCustomText NameText { get; set; }

        [DataMember, ExcludeFromUpdateTest]
        public bool Delete { get; set; }

        /// <summary>
        /// These constants are not data members, so they are never serialized.
        /// </summary>
        public const int MAXIMUM_USER_DEFINED_FIELDS_PER_TABLE = 20;

        public const int MAXIMUM_COLUMN_TITLE_LENGTH = 50;

        public const int MAXIMUM_STRING_VALUE_LENGTH = 255;

        public object GetDefaultValue()
        {
            // Boolean fields default to false. Every other data type gets null, since default for
            // an object return is null.
            if (DataType is UserDefinedFieldDataTypes.Boolean)
                return false;

            return default;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(TargetTable)} = {TargetTable}; ");
            sb.Append($"{nameof(DataType)} = {DataType}; ");
            // A null NameText logs as "NameText = ; ".
            sb.Append($"{nameof(NameText)} = {NameText?.LogInfo()}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");

            return sb.ToString();
        }
    }
}
