using Common;
using System;
using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    /// <summary>
    /// Wraps actions so exceptions are reported for the given location.
    /// </summary>
    public interface IErrorHandlerFactory
    {
        /// <summary>
        /// Returns a wrapped action without running it; Invoke runs the action at once.
        /// </summary>
        Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);

        void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);

        Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
        Action<T1,T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
    }

    /// <summary>
    /// Chooses the thread and manner in which an error overlay is shown.
    /// </summary>
    public enum HandlerType
    {
        DisplayOverlay,
        DisplayOverlay_Background,
        DisplayOverlay_UI,
        /// <summary>
        /// The failure is only written to the log, with no overlay: the toolbox's drawer state
        /// monitor runs these from hardware events and logout.
        /// </summary>
        LogError,
        SaveEventLog
    } 
}
