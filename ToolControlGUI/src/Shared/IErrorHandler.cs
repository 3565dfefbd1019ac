/*
 * Single-method contract for receiving and handling an exception raised elsewhere.
 */
using System;

namespace ToolControlGUI.Shared
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
