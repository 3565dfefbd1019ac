/*
 * Sends a WcfServiceParameters update to the service and announces the result.
 * InternalUpdateToService passes Update and the optional SMTP password to ParametersUpdate and
 * replaces Update with what the service returns. FireEvents publishes Update and, when its
 * authentication part carries an employee id, an EmployeeUpdateEvent for that employee.
 */
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Updater used when modifying the Issued Tool Past Due Time Length, Battery Control shutdown delay, and for updating the device banner
    /// </summary>
    public class ServiceParameterGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Passed to the service separately from Update; null when no new SMTP password is being
        /// set.
        /// </summary>
        private string mUpdatedSmtpPassword;
        public WcfServiceParameters Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GUI_ServiceParametersExceptionThrownOnServerDuringUpdate;

        public ServiceParameterGuiUpdater(WcfServiceParameters parms, string updatedSmtpPassword = null)
        {
            Update = parms;
            mUpdatedSmtpPassword = updatedSmtpPassword;
        }
        protected override void FireEvents(Microsoft.Practices.Composite.Events.IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ServiceParametersUpdateEvent>().Publish(Update);
            if (Update.AuthenticationParams != null)
            {
                // AuthenticationEditorVM sets EmployeeId only when credentials were attached, so
                // only those updates publish an EmployeeUpdateEvent.
                if (Update.AuthenticationParams.EmployeeId != null)
                {
                    eventAggregator.GetEvent<EmployeeUpdateEvent>().Publish(Update.AuthenticationParams.EmployeeId.Value);
                }
            }
        }
        protected override ToolControlSystem.Interfaces.IDbUpdateManager GetUpdater()
        {
            return new ServiceParameterUpdater(Update, null, false);
        }
        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            // The returned parameters overwrite Update, so anything that reads Update afterwards
            // sees the service's version.
            Update = info.ServiceInterface.ParametersUpdate(Update, mUpdatedSmtpPassword, GetDeviceLoggedInEmployeeIdOverride(info));
        }
    }

}
