/*
 * Declares interfaces for the screen object a control has selected and for providers that cache
 * user-defined field lists per target table.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System;
using System.Data.Common;

namespace ToolControlSystem.Interfaces
{
    public interface IScreenControl
    {
        IScreenObject SelectedScreenObject { get; set; }
    }
}

namespace ToolControlSystem.Interfaces
{
    public interface IScreenObject : I_IdObject
    {   //generally implemented by UserControl. DisplayName is a convenience for diagnostics and other debugging aids
        string DisplayName { get; }
    }
}

namespace ToolControlSystem.Interfaces
{
    public interface IUserDefinedFieldCacheProvider : IDisposable
    {
        List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets targetTable);

        void RefreshCache();

        /// <summary>
        /// This overload refreshes through a connection the caller supplies; the provider is
        /// IDisposable, so holders release it when done.
        /// </summary>
        void RefreshCache(DbConnection dbConnection);
    }
}
