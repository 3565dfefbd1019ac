/*
 * Turns a ReportComparatorOptions value into its comparison operator text; for example,
 * GreaterThanOrEqual gives ">=".
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class ReportComparatorOptionsExtensions
    {
        public static string CompareString(this ReportComparatorOptions option)
        {
            switch (option)
            {
                case ReportComparatorOptions.Equal:
                    return "=";
                case ReportComparatorOptions.GreaterThan:
                    return ">";
                case ReportComparatorOptions.GreaterThanOrEqual:
                    return ">=";
                case ReportComparatorOptions.LessThan:
                    return "<";
                case ReportComparatorOptions.LessThanOrEqual:
                    return "<=";
                // Any other value throws NotImplementedException carrying the value's name, so the
                // failing option shows in the message.
                default:
                    throw new NotImplementedException(option.ToString());
            }
        }
    }
}
