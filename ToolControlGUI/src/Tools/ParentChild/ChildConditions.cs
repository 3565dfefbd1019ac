/*
 * Conditions a child item can be in relative to its parent.
 */
namespace ToolControlGUI.Tools.ParentChild
{
    public enum ChildConditions
    {
        OK, Orphan, BelowMinQuantity, NeedsInstance
    }
}
