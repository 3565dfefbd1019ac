using System;

using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    /// <summary>
    /// The programs' IErrorHandlerFactory: runs an action the way its HandlerType says and shows an
    /// error overlay on the display manager when it fails. Without a HandlerType the action runs on
    /// the calling thread.
    /// </summary>
    public class ErrorHandlerFactory : IErrorHandlerFactory
    {
        private readonly IDisplayManagerInfo mInfo;

        public ErrorHandlerFactory(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            return () => this.Invoke(theAction, location, handlerTypeOverride);
        }

        public void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            switch (handlerTypeOverride ?? HandlerType.DisplayOverlay)
            {
                case HandlerType.DisplayOverlay_Background:
                    ThreadHelper.BackgroundTaskWithDisplayHandler(location, mInfo, theAction);
                    break;
                case HandlerType.DisplayOverlay_UI:
                    ThreadHelper.LaunchOnUIThreadWithDisplayHandler(location, mInfo, theAction);
                    break;
                case HandlerType.LogError:
                case HandlerType.SaveEventLog:
                    ExceptionHelper.ExceptionHandlerErrorCallback(location, null, theAction);
                    break;
                default:
                    ExceptionHelper.ExceptionDisplayHandler(location, mInfo, theAction);
                    break;
            }
        }

        public Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            return x => this.Invoke(() => theAction(x), location, handlerTypeOverride);
        }

        public Action<T1, T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            return (x1, x2) => this.Invoke(() => theAction(x1, x2), location, handlerTypeOverride);
        }
    }
}
