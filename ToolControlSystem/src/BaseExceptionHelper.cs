/*
 * Runs an action and logs any exception it throws. The exception is swallowed, unless a debugger
 * is attached, in which case it is rethrown with its original stack.
 */
using System;
using System.Diagnostics;
using Common;

namespace ToolControlSystem
{
    public static class BaseExceptionHelper
    {
        public static void ExceptionCatchAndLog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                if (Debugger.IsAttached)
                    throw;
            }
        }
    }
}
