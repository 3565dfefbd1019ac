/*
 * Context for the admin client, which adds WCF database connection details to the shared
 * display-manager context that the admin tabs and editors receive.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem.Enums;
using System.Runtime.Serialization.Json;
using System.Data.Common;
using ToolControlGUI.Shared;
using ToolControlGUI.Employees;
using System.ServiceModel;
using ToolControlSystem.Wcf;
using System.IO.Compression;
using Common;
using ToolControlSystem;
using ToolControlGUI.UserDefinedFields;
using ToolControlGUI.Tools;

namespace ToolControlGUI.AdminClient
{
    public interface IAdminInfo : IDisplayManagerInfo
    {
        WcfDbConnectionInfo DbConnectionInfo { get; }
    }
}
