/*
 * Saves and clears the device's service connection and resume-join credentials as device
 * parameters through DeviceParametersDb. The restart path writes the connection plus two token
 * parameters, while the connect path writes only the connection. Clearing resets the matching
 * fields on the in-memory WcfDeviceParameters first, then writes those same cleared values, so the
 * object and the stored parameters agree afterwards.
 */
using System.Data.Common;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public static class DeviceServiceResumeJoin
    {
        public static void StoreCredentialsForRestart(JoinServiceInfo joinInfo, DbConnection dbConnection, int deviceLocationId)
        {
            var rej = new DeviceParametersDb(dbConnection);

            rej.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, joinInfo.ServiceURL, null, joinInfo.ServicePort, null, joinInfo.UseHttps);
            // The badge credential is stored when it is non-null; otherwise the user-name
            // credential is used, with the credential type kept alongside so the two can be told
            // apart.
            rej.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken, joinInfo.BadgeCredential ?? joinInfo.UserNameCredential, null, joinInfo.CredentialType);
            rej.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, joinInfo.HashedUserLogin, null);
        }

        public static void StoreCredentialsForConnect(JoinServiceInfo joinInfo, DbConnection dbConnection, int deviceLocationId)
        {
            var rej = new DeviceParametersDb(dbConnection);

            rej.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, joinInfo.ServiceURL, null, joinInfo.ServicePort, null, joinInfo.UseHttps);
        }

        public static void ClearRestartCredentials(DbConnection dbConnection, WcfDeviceParameters deviceParameters, int deviceLocationId)
        {
            var rej = new DeviceParametersDb(dbConnection);
            // The in-memory fields are reset before each write, and the write then reads its value
            // back from them rather than passing null directly.
            deviceParameters.ServiceUrl = null;
            deviceParameters.ServicePort = -1;
            deviceParameters.ServiceUseHttps = false;
            rej.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, deviceParameters.ServiceUrl, null);

            deviceParameters.ResumeJoinServiceToken = null;
            deviceParameters.ResumeJoinServiceCredentialType = null;
            rej.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken, deviceParameters.ResumeJoinServiceToken, null, null);

            deviceParameters.ResumeJoinServiceToken2 = null;
            rej.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, deviceParameters.ResumeJoinServiceToken2, null);
        }
    }
}
