using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    /// <summary>
    /// Data contract that carries a what/where error pair across service calls, with optional free
    /// text.
    /// </summary>
    [DataContract]
    public class ConditionInfo
    {
        /// <summary>
        /// A pre-determined error to explain to the developer what went wrong.
        /// The developer then would know what block of code that it's tied to it.
        /// Then the developer would know where to start looking for bugs.
        /// This token indicates "what" went wrong.
        /// </summary>
        [DataMember]
        public ConditionCodes Condition { get; set; }

        /// <summary>
        /// A pre-determined error location to explain to the developer where the action being performed.
        /// Then the developer would know where to start looking for bugs.
        /// This token indicates "where" the error occurred.
        /// </summary>
        [DataMember]
        public ConditionLocations Location { get; set; }

        /// <summary>
        /// Optional detail text. A null value omits the extra line in DevInfo.
        /// </summary>
        [DataMember]
        public string Details { get; set; }

        /// <summary>
        /// For developers... to help them tell what went wrong at and find the origin to debug.
        /// By default, it prints out the Condition and Location to speed up debugging time.
        /// 
        /// This method should not be called too often.
        /// </summary>
        public string DevInfo()
        {
            // A no-condition result prints only the names. Real errors add a localized prefix and
            // numeric codes like "Error 12-34:".
            return Condition == ConditionCodes.Success
? $"{Condition} @ {Location}"
: $"{GUIStrings.Error} {(int)Condition}-{(int)Location}: {Condition} @ {Location}{(Details != null ? "\n" + Details : "")}";
        }

        /// <summary>
        /// Simple version of Condition info only displaying ConditionCode with dash and ConditionLocation.
        /// </summary>
        /// <returns>string formatted as ConditionCode-ConditionLocation</returns>
        public string ShortDisplay => $"({(int)Condition}-{(int)Location}) {Condition}";

        /// <summary>
        /// Details defaults to null, so ToString shows no detail line.
        /// </summary>
        public ConditionInfo(ConditionCodes condition, ConditionLocations location, string details = null)
        {
            Condition = condition;
            Location = location;
            Details = details;
        }

        /// <summary>
        /// Parameterless constructor kept for serializers.
        /// </summary>
        public ConditionInfo() { }

        public override string ToString()
        {
            return DevInfo();
        }
    }
}
