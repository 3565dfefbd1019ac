/*
 * Extends SimpleCommand so that each run is logged and executed through the error handler factory
 * at a fixed location, and cannot start again while one is running. Execute sets mExecuteActive
 * before handing the work to the factory. The finally block clears the flag and refreshes
 * CanExecute, so bound controls stay disabled for the duration of the run.
 */
using Common;

using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AdvancedCommand : SimpleCommand
    {
        private readonly IErrorHandlerFactory mErrorHandlerFactory;
        private readonly ConditionLocations mLocation;
        private readonly HandlerType? mHandlerTypeOverride;
        private readonly bool mWriteToLog;
        private bool mExecuteActive;

        public AdvancedCommand(IErrorHandlerFactory errorHandlerFactory, ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
        {
            mErrorHandlerFactory = errorHandlerFactory;
            mLocation = location;
            mHandlerTypeOverride = handlerTypeOverride;
            mWriteToLog = writeToLog;
        }

        public override void Execute() => this.Execute(null);
        public override void Execute(object parameter)
        {
            // A second invocation during a run is dropped, not queued.
            if (!mExecuteActive)
            {
                mExecuteActive = true;
                if (mWriteToLog)
                {
                    Log.Write($"User Input: {mLocation}");
                }
                mErrorHandlerFactory.Invoke(
                    delegate
                    {
                        try
                        {
                            base.Execute(parameter);
                        }
                        finally
                        {
                            // Clearing in finally means a throwing delegate still re-enables the
                            // command; without it the command would stay disabled for good.
                            mExecuteActive = false;
                            ThreadHelper.RefreshCommandCanExecute();
                        }
                    },
                    mLocation,
                    mHandlerTypeOverride);
            }
        }

        /// <summary>
        /// Both the re-entry flag and the base condition must allow execution.
        /// </summary>
        public override bool CanExecute(object parameter) => !mExecuteActive && base.CanExecute(parameter);
    }
}
