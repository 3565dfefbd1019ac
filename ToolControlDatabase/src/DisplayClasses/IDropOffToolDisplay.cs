/*
 * Extends a tool display with pending drop-off status changes, which can be summarized as text or
 * undone.
 */
using ToolControlSystem.DisplayClasses;

namespace ToolControlDatabase.DisplayClasses
{
    public interface IDropOffToolDisplay : IToolDisplay
    {
        string StatusChangesString { get; }
        int? InProcessId { get; set; }
        int ItemId { get; }
        void UndoStatusChanges();
    }
}
