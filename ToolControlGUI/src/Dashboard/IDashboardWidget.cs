/*
 * Disposable dashboard panel that refreshes from a DB connection and issued-tool helper supplied
 * by its caller.
 */
using System;
using System.Data.Common;
using ToolControlDatabase.Update;

namespace ToolControlGUI.Dashboard
{
    public interface IDashboardWidget : IDisposable
    {
        void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedTempDb);
    }
}
