/*
 * Maps each ChildConditions value to four kid-facing forms: whether it is a template mismatch, a
 * comma-prefixed suffix, a standalone label and a ConditionViewTypes value. Every method switches
 * over the same four cases (Orphan, NeedsInstance, BelowMinQuantity, OK) and throws
 * NotImplementedException carrying the value's name for anything else, so a new enum member needs
 * a case in all four methods before it can be displayed. OK maps to empty text and NoCondition, so
 * an unflagged child adds nothing visible.
 */
namespace ToolControlGUI.Tools.ParentChild
{
    using System;

    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;

    public static class ChildConditionsExtenstions
    {
        /// <summary>
        /// Only Orphan and NeedsInstance count as mismatches against the template; a child below
        /// its minimum quantity still matches the template and returns false.
        /// </summary>
        public static bool IsTemplateMismatch(this ChildConditions condition)
        {
            switch (condition)
            {
                case ChildConditions.Orphan:
                case ChildConditions.NeedsInstance:
                    return true;
                case ChildConditions.OK:
                case ChildConditions.BelowMinQuantity:
                    return false;
                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        /// <summary>
        /// Built to be appended to existing text, hence the leading ", " separator; for example
        /// "Wrench" + Orphan gives "Wrench, " followed by the KitOrphan text, while OK appends an
        /// empty string and leaves "Wrench" unchanged.
        /// </summary>
        public static string GetConditionString(this ChildConditions condition)
        {
            switch (condition)
            {
                case ChildConditions.NeedsInstance:
                    return ", " + GUIStrings.KitNeedsInstance;
                case ChildConditions.Orphan:
                    return ", " + GUIStrings.KitOrphan;
                case ChildConditions.BelowMinQuantity:
                    return ", " + GUIStrings.KitLowQuantity;
                case ChildConditions.OK:
                    return string.Empty;
                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        /// <summary>
        /// Unlike GetConditionString there is no separator, and the two mismatch cases use
        /// different strings (MissingTemplateTool, NotInTemplate); only BelowMinQuantity shares its
        /// text, KitLowQuantity, with the suffix form.
        /// </summary>
        public static string GetConditionLabel(this ChildConditions condition)
        {
            switch (condition)
            {
                case ChildConditions.NeedsInstance:
                    return GUIStrings.MissingTemplateTool;
                case ChildConditions.Orphan:
                    return GUIStrings.NotInTemplate;
                case ChildConditions.BelowMinQuantity:
                    return GUIStrings.KitLowQuantity;
                case ChildConditions.OK:
                    return string.Empty;
                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }

        public static ConditionViewTypes GetConditionViewType(this ChildConditions condition)
        {
            switch (condition)
            {
                case ChildConditions.BelowMinQuantity:
                    return ConditionViewTypes.KitBelowMinQuantity;
                case ChildConditions.Orphan:
                    return ConditionViewTypes.KitOrphan;
                case ChildConditions.NeedsInstance:
                    return ConditionViewTypes.KitNeedsInstance;
                case ChildConditions.OK:
                    return ConditionViewTypes.NoCondition;
                default:
                    throw new NotImplementedException(condition.ToString());
            }
        }
    }
}
