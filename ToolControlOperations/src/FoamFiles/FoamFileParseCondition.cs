/*
 * Immutable record of one foam-file parse problem: its kind, the line number, detail text and,
 * optionally, the raw line. DisplayString formats it as "Kind @ line N: Details" and leaves out
 * LineText.
 */
using ToolControlSystem;

namespace ToolControlOperations.FoamFiles
{
    public class FoamFileParseCondition
    {
        public FoamFileParseConditionTypes Type { get; }
        public int LineNumber { get; }
        public string Details { get; }
        public string LineText { get; }

        public FoamFileParseCondition(FoamFileParseConditionTypes type, int lineNumber, string details, string lineText = null)
        {
            Type = type;
            LineNumber = lineNumber;
            Details = details;
            LineText = lineText;
        }

        public string DisplayString()
        {
            return $"{Type.ToString()} @ line {LineNumber}: {Details}";
        }
    }
}
