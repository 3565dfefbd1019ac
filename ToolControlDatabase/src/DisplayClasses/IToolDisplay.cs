/*
 * Defines the text and flags that a tool shows in grids, plus a generic variant that also exposes
 * a read-only observable collection of status displays.
 */
using System.Collections.ObjectModel;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.DisplayClasses
{
    public interface IToolDisplay
    {
        string PrimaryGridData { get; }
        string LocationInfo { get; }
        string ToolDescriptionString { get; }
        string IssuedToolDescriptionString { get; }
        bool IsPersonalTool { get; }
        ConditionViewTypes ConditionViewCondition { get; }
        string ConditionSort { get; }
    }
    /// <summary>
    /// The type parameter fixes which status display type the collection holds.
    /// </summary>
    public interface IToolDisplay<T_STATUS_DISPLAY> : IToolDisplay where T_STATUS_DISPLAY : IToolStatusDisplay
    {
        ReadOnlyObservableCollection<T_STATUS_DISPLAY> ToolStatusesCollection { get; }
    }
}
