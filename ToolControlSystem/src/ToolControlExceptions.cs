/*
 * Exceptions whose text comes from a ConditionInfo rather than a message string: the base class
 * passes an empty message and overrides Message to return the condition's DevInfo. The validation
 * subclass builds a ValidationFailure condition for the given location and overrides Message again
 * to list each error's LogInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Interfaces; using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    /// <summary>
    /// Generic ToolControlSystem exception types
    /// </summary>
    public class ToolControlException : Exception
    {
        public ConditionInfo Condition { get; }

        public string LogInfo()
        {
            return Condition.DevInfo();
        }

        public ToolControlException(ConditionInfo condition, Exception innerException = null) : base(string.Empty, innerException)
        {
            this.Condition = condition;
        }

        public override string Message
        {
            get { return LogInfo(); }
        }
    }

    public class ToolControlValidationException : ToolControlException
    {
        public List<ValidationError> ValidationErrors { get; }

        public ToolControlValidationException(ConditionLocations location, List<ValidationError> errors) : base(new ConditionInfo(ConditionCodes.ValidationFailure, location, null))
        {
            this.ValidationErrors = errors;
        }

        public override string Message
        {
            // E.g. two errors produce the header with the location, followed by both entries
            // separated by Environment.NewLine.
            get { return $"Validation Exception @ {this.Condition.Location}: {string.Join(Environment.NewLine, ValidationErrors.Select(ve => ve.LogInfo()))}"; }
        }
    }
}
