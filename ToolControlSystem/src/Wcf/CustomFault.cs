using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Represents the error encountered while attempt to execute a method
    /// </summary>
    [DataContract]
    public class CustomFault
    {
        public CustomFault(ConditionInfo condition, ValidationError[] validationErrors = null)
        {
            Condition = condition;
            ValidationErrors = validationErrors;
        }

        public CustomFault()
        {
        }

        /// <summary>
        /// Gets or sets the message describing the cause of the fault
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the associated ConditionInfo that is full of useful info
        /// </summary>
        [DataMember]
        public ConditionInfo Condition { get; set; }

        [DataMember]
        public ValidationError[] ValidationErrors { get; set; }

        /// <summary>
        /// Condition must not be null here, because DevInfo is called on it without a check.
        /// </summary>
        public string GetConditionForLog()
        {
            var conditions = new List<string>();
            conditions.Add(Condition.DevInfo());
            conditions.Add(Message);

            if (ValidationErrors != null)
            {
                conditions.AddRange(ValidationErrors.Select(e => e.LogInfo()));
            }

            // Blank entries such as a missing Message are dropped, so the log has no empty lines.
            return string.Join("\n", conditions.Where(e => !string.IsNullOrWhiteSpace(e)));
        }
    }
}
