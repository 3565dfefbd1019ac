/*
 * Represents one object block read from a foam file: its type, part and position numbers, its
 * silhouette window with run codes, and at most one recorded parse problem in Condition. The
 * parser fills the fields and calls the Assign methods when a token fails. It then calls
 * IsValidInfo, which checks the required fields and records a condition on the first failure. The
 * Assign methods always overwrite Condition, but IsValidInfo never replaces one that is already
 * set. IsToolType and IsSentToCameras classify the type and throw for any enum value they do not
 * list.
 */
using System;
using System.Text;
using Common;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FoamFiles
{
    public class FoamFileItem
    {
        /// <summary>
        /// -1 marks "no POSITION read yet". The parser stores ushort values, which can never be -1,
        /// so the marker cannot clash with a real position.
        /// </summary>
        public int SNumber = -1;
        public string PartNumber;
        public string Description;
        public FoamObjectTypes Type;
        public int? ParentSNumber;
        public SilData Silhouette;

        public int? ArbgPaintOverride;

        public WcfPocketSignature ImportedSignature;
        public WcfTool ImportedToolData;
        public int? ImportedTolerance;

        /// <summary>
        /// The line number where the object block started
        /// </summary>
        public int LineNumber = -1;

        /// <summary>
        /// Null means no problem has been recorded; only this class's methods can set it.
        /// </summary>
        public FoamFileParseCondition Condition { get; private set; }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one condition is
        /// stored. For example, a Silhouette item with a blank part number and no ULC records
        /// MissingToken "PartNumber" only. An item that already has a condition returns false
        /// without being rechecked.
        /// </summary>
        public bool IsValidInfo()
        {
            if (Condition != null) return false;

            if (IsToolType())
            {
                if (string.IsNullOrWhiteSpace(PartNumber))
                {
                    Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.MissingToken, LineNumber, "PartNumber");
                    return false;
                }
                if (SNumber == -1)
                {
                    Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.MissingToken, LineNumber, "SNumber");
                    return false;
                }
            }

            // The null-conditional covers both a missing Silhouette and a missing ULC; either case
            // is reported as a missing "Ulc" token.
            if (Silhouette?.Ulc == null)
            {
                Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.MissingToken, LineNumber, "Ulc");
                return false;
            }
            // A negative size comes from LRC coordinates above or left of the ULC; for example,
            // ULC X 10 with LRC X 5 gives width 5-10+1 = -4.
            if (Silhouette.Width < 0 || Silhouette.Height < 0)
            {
                Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.InvalidWindow, LineNumber, string.Empty);
                return false;
            }

            return true;
        }

        public void AssignCondition(FoamFileParseConditionTypes type, int lineNumber, string description, string lineText = null)
        {
            Condition = new FoamFileParseCondition(type, lineNumber, description, lineText);
        }

        /// <summary>
        /// Always uses MissingToken, even when the token was present but its value did not parse;
        /// the detail is the token name followed by the localized CannotBeBlank text.
        /// </summary>
        public void AssignTokenParsingCondition(string tokenName, int lineNumber, string lineText = null)
        {
            Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.MissingToken, lineNumber, tokenName + " " + ToolControlSystem.LocalizedText.GUIStrings.CannotBeBlank, lineText);
        }

        public void AssignDuplicateTokenParsingCondition(string tokenName, int lineNumber, string lineText = null)
        {
            Condition = new FoamFileParseCondition(FoamFileParseConditionTypes.DuplicateToken, lineNumber, tokenName + " " + ToolControlSystem.LocalizedText.GUIStrings.NotUnique, lineText);
        }

        /// <summary>
        /// Only Silhouette and Pallet count as tools. These are the items that must carry a part
        /// number and a position, and that get POSITION and DESCRIPTION lines when written.
        /// </summary>
        public bool IsToolType()
        {
            switch (Type)
            {
                case FoamObjectTypes.Silhouette:
                case FoamObjectTypes.Pallet:
                    return true;
                case FoamObjectTypes.Hole:
                case FoamObjectTypes.Notch:
                case FoamObjectTypes.Channel:
                case FoamObjectTypes.Error:
                    return false;
            }
            throw new NotImplementedException($"Type {Type} not implemented");
        }

        /// <summary>
        /// Holes and Error items are excluded, while Notch and Channel, which are not tool types,
        /// are still sent.
        /// </summary>
        public bool IsSentToCameras()
        {
            switch (Type)
            {
                case FoamObjectTypes.Silhouette:
                case FoamObjectTypes.Notch:
                case FoamObjectTypes.Channel:
                case FoamObjectTypes.Pallet:
                    return true;
                case FoamObjectTypes.Hole:
                case FoamObjectTypes.Error:
                    return false;
            }
            throw new NotImplementedException($"Type {Type} not implemented");
        }

        /// <summary>
        /// Compares the identity fields and the silhouette only; Condition, LineNumber, the
        /// override and the imported data are ignored. This item's Silhouette must be non-null,
        /// because its IsMatch is called directly.
        /// </summary>
        public bool IsMatch(FoamFileItem item)
        {
            if (SNumber == item.SNumber
                && Type == item.Type
                && PartNumber == item.PartNumber
                && Description == item.Description
                && ParentSNumber == item.ParentSNumber
                && Silhouette.IsMatch(item.Silhouette))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves out fields that are unset (SNumber -1, a null parent, null strings), and ends
        /// each entry with "; " so entries can be joined on one log line.
        /// </summary>
        public string LogInfo()
        {
            var bldr = new StringBuilder();
            bldr.Append($"{nameof(LineNumber)}: {LineNumber}; ");
            bldr.Append($"{nameof(Type)}: {Type}; ");
            if (SNumber != -1)
            {
                bldr.Append($"{nameof(SNumber)}: {SNumber}; ");
            }
            if (ParentSNumber != null)
            {
                bldr.Append($"{nameof(ParentSNumber)}: {ParentSNumber.Value}; ");
            }
            if (PartNumber != null)
            {
                bldr.Append("PartNumber: " + PartNumber + "; ");
            }
            if (Description != null)
            {
                bldr.Append("Description: " + Description + "; ");
            }

            return bldr.ToString();
        }

    }
}
