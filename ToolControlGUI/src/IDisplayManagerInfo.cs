/*
 * Shared context that display managers and editors receive, bundling event aggregation,
 * error-handler creation, service proxies, the DB connection string, the current employee,
 * location and language, printers and customization. The regions separate references and values
 * fixed for a session from changeable ones such as login state, which may differ between reads. In
 * the admin classes, DbConnectionString is used to open a short-lived connection for each query,
 * and CurrentEmployee's id drives permission checks.
 */
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.UserDefinedFields;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Data.Common;

namespace ToolControlGUI
{
    public interface IDisplayManagerInfo
    {
        #region Reference Properties
        IEventAggregator EventManager { get; }
        IErrorHandlerFactory ErrorHandlerFactory { get; }
        IAdminClientService ServiceInterface { get; }
        IFileStreamService StreamInterface { get; }
        #endregion

        #region Unchanging Properties
        DbConnectionStringBuilder DbConnectionString { get; }
        WcfEmployee CurrentEmployee { get; }
        WcfLocation CurrentLocation { get; }
        WcfServiceInfo ServiceInfo { get; }
        Languages SelectedLanguage { get; }
        EventLogInfo EventInfo { get; }
        GuiTypes GuiType { get; }
        #endregion

        #region Changeable Properties
        bool IsEmployeeLoggedIn { get; }
        EmployeeIdCardVM CurrentEmployeeIdCardVM { get; }
        bool CustomerApiEnabled { get; }
        List<PrinterConfig> Printers { get; }
        CustomizationManager CustomizationOptions { get; }
        #endregion

        bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null);
        string SystemIdentifier { get; }
        IAbstractToolInventoryListVM ToolListManager { get; }
        UserDefinedFieldCacheManager UserDefinedFieldCache { get; }
    }
}
