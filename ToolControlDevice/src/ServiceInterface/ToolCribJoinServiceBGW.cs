/*
 * Join worker for tool cribs. It treats the join as a restore unless the device serial number
 * equals one fixed literal. It releases the proceed event as soon as the service response arrives.
 * On a service-reconfigured error it clears a resume-join token parameter before handing off to
 * the base error handling.
 */
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;

namespace ToolControlDevice.ServiceInterface
{
    public class ToolCribJoinServiceBGW : AbstractJoinServiceBGW
    {
        public ToolCribJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired) 
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {

        }

        /// <summary>
        /// Exact, case-sensitive comparison: any serial differing from this literal in any
        /// character, including case, is treated as a restore.
        /// </summary>
        protected override bool IsRestore => mDeviceSerialNumber != "Z99AA000";

        protected override void ProcessServiceResponse(System.Action cancelCallback, System.Threading.ManualResetEvent proceedEvent)
        {
            // cancelCallback is not used here.
            proceedEvent.Set(); //no login until finish "backup files" checklist step
        }

        protected override void DoWorkErrorHandler(ConditionCodes result)
        {
            if (result == ConditionCodes.ServiceReconfigured_0001)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // The token is cleared on its own connection before the base handler runs;
                    // every other result leaves it untouched.
                    new DeviceParametersDb(conn).UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, null);
                }
            }

            base.DoWorkErrorHandler(result);
        }
    }
}
