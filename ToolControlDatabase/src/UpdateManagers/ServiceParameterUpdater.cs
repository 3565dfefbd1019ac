/*
 * Replaces the stored service parameters in one write and can also take a new SMTP password. When
 * the authentication parameters name an employee, ManageUpdate first brings that employee's
 * username in line with the parameters. In service mode it also queues pending updates, saves the
 * employee's access password for SelfContained mode, and writes those employee event logs itself.
 * Those logs are also exposed through RecordedEvents. LogChanges compares against the parameters
 * read at the start of ManageUpdate.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    /// <summary>
    /// Replaces current parameter settings with updated values. 
    /// </summary>
    public class ServiceParameterUpdater : IDbUpdateManager
    {
        private readonly WcfServiceParameters mUpdate;
        /// <summary>
        /// Null means no password change. It is kept apart from mUpdate and passed to the
        /// validator, the logger and the write.
        /// </summary>
        private readonly string mSmtpPassword;

        private WcfServiceParameters mPreviousItem;
        /// <summary>
        /// Set from the constructor's useDbIdentity argument. It gates every service-only step in
        /// ManageUpdate.
        /// </summary>
        private readonly bool mIsService;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ParameterUpdate;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public ServiceParameterUpdater(WcfServiceParameters update, string smtpPassword = null, bool useDbIdentity = false)
        {
            mUpdate = update;
            mSmtpPassword = smtpPassword;
            mIsService = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ServiceParameterUpdater);
        }

        public string GetUpdateInfo()
        {
            // Adds only the fact of a password change, never the password text. For example, a
            // non-null password plus an update gives "Password updated; " followed by the update's
            // LogInfo.
            return (mSmtpPassword == null ? string.Empty : "Password updated; ") +
                   (mUpdate?.LogInfo() ?? "(Empty)");
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return ServiceParametersChangeLogger.LogChanges(mUpdate, mSmtpPassword, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfServiceParametersValidator.Validate(mUpdate, mSmtpPassword, logInfo.DbConnection, mIsService);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var serviceParametersDb = new ServiceParametersDb(logInfo.DbConnection);
            // Read before any write so that the logger sees the old values.
            mPreviousItem = serviceParametersDb.GetServiceParameters();

            if (mUpdate.AuthenticationParams != null && mUpdate.AuthenticationParams.EmployeeId.HasValue)
            {
                var empLogs = new List<WcfEventLog>();
                var empDb = new EmployeeDb(logInfo);
                var emp = empDb.GetById(mUpdate.AuthenticationParams.EmployeeId.Value);
                // The comparison is ordinal and case-sensitive, so a change only in case still
                // counts as a rename and is logged.
                if (emp.UserName != mUpdate.AuthenticationParams.EmployeeUserName)
                {
                    empLogs.Add(EmployeeLogBuilder.UsernameChanged(logInfo.LogTime, logInfo.EmployeeId, emp.Id,
                        emp.HomeLocationId, emp.UserName, mUpdate.AuthenticationParams.EmployeeUserName));
                    emp.UserName = mUpdate.AuthenticationParams.EmployeeUserName;
                    empDb.Update(emp);
                    // Connected devices are told about the renamed employee only in service mode.
                    if (mIsService)
                    {
                        var upDb = new PendingUpdateDb(logInfo.DbConnection);
                        upDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Employee,
                            emp.Id, logInfo.LogTime));
                    }
                }

                if (mIsService)
                {
                    // The Login value is stored as the employee's PwHash, with ForcePwChange off.
                    if (mUpdate.AuthenticationParams.Mode == AuthenticationMode.SelfContained)
                    {
                        // saving employee password
                        var empAccessDb = new EmployeeAccessDb(logInfo.DbConnection);
                        empLogs.AddRange(EmployeeUpdater.UpdateEmployeeAccess(emp.Id, emp.HomeLocationId, empAccessDb,
                            new WcfEmployeeAccess()
                            {
                                EmployeeId = emp.Id,
                                Delete = false,
                                ForcePwChange = false,
                                PwHash = mUpdate.AuthenticationParams.Login
                            }, logInfo));
                    }
                    // These employee logs are written straight to the event log here, separately
                    // from what LogChanges returns.
                    var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsService);
                    foreach (var log in empLogs) eventLogDb.AddEventLog(log);
                    mRecordedEvents.AddRange(empLogs);
                    // removing plain password from db
                    mUpdate.AuthenticationParams.Login = null;
                }
            }
            // In service mode Login has already been cleared by this point. Otherwise it is passed
            // on unchanged.
            serviceParametersDb.UpdateServiceParameters(mUpdate, mSmtpPassword);
        }
    }
}
