using Common;
using Microsoft.Practices.Composite.Events;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI.Printer;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Writes admin preferences to the local XML file and never contacts the service.
    /// </summary>
    public class AdminPreferencesGuiUpdater : IGuiUpdaterManager
    {
        private AdminPreferences mUpdate;

        private AdminPreferences mPrevious;

        public AdminPreferencesGuiUpdater(AdminPreferences update)
        {
            mUpdate = update; 
        }

        /// <summary>
        /// Loads the current preferences and changes only Printers, so the other settings are
        /// written back unchanged.
        /// </summary>
        public AdminPreferencesGuiUpdater(List<PrinterConfig> printers): this(GetPrinterOnlyUpdate(printers))
        {
            Log.Write("Printers only update requested"); //log here so that log shows up after GUI updater log rather than before it, to avoid confusion
        }

        private static AdminPreferences GetPrinterOnlyUpdate(List<PrinterConfig> printers)
        {
            var adminPreferences = AdminPreferencesFileHelper.GetFromFile();
            adminPreferences.Printers = printers;

            return adminPreferences;
        }

        /// <summary>
        /// This reuses the employee dashboard updater location rather than a dedicated one.
        /// </summary>
        public ConditionLocations ConditionLocation { get { return ConditionLocations.AdminDashboardCustom_EmployeeDashUpdater; } }

        public string GetPreviousInfo()
        {
            return mPrevious?.LogInfo();
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo();
        }

        public string GetUpdateType()
        {
            return nameof(AdminPreferencesGuiUpdater);
        }

        public void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = false)
        {
            // Reads the file only before the first save; on later calls mPrevious would otherwise
            // be the already-saved update.
            if(mPrevious == null)
            {
                try
                {
                    mPrevious = AdminPreferencesFileHelper.GetFromFile();
                }
                catch
                {
                    // A failure here leaves mPrevious null, which only affects the previous-state
                    // logging; the save still goes ahead.
                    Log.Write(Log.Type.Error, "Failed to load previous admin preferences");
                }
            }

            AdminPreferencesFileHelper.SaveToFile(mUpdate);

            if (eventAggregator != null) //null during unit tests
            {
                // Other screens receive the same instance that was written to the file.
                eventAggregator.GetEvent<AdminPreferencesUpdateEvent>().Publish(mUpdate);
            }
        }

        public void SendUpdateToService(IDisplayManagerInfo info)
        {
            //there is no service update so no options here
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            //we supply validity for address and port, so this would not be a practical scenario
            return new List<ValidationError>();
        }

        public void ValidateUpdate(IDisplayManagerInfo info)
        {
            //not changing anthing in the service so no notification or calls to the service that could be invalid
        }

        public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
        {
            //not changing anthing in the service so no notification or calls to the service that could be invalid
        }
    }
}
