/*
 * Carries an employee's password hash and salt, failed log-in count, last log-in and
 * password-change times, and the flags for forcing a password change or deleting the record, as a
 * WCF contract.
 */
using System;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [System.Serializable]
    public class WcfEmployeeAccess
    {
        [DataMember]
        public int EmployeeId { get; set; }
        [DataMember]
        public string PwHash { get; set; }
        [DataMember]
        public string PwSalt { get; set; }
        [DataMember]
        public int NumFailedLogins { get; set; }
        [DataMember]
        public DateTime? LastLogin { get; set; }
        [DataMember]
        public DateTime? LastPwChange { get; set; }
        [DataMember]
        public bool ForcePwChange { get; set; }
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// The hash and salt are never written. LastLogin appears only when it is set, while
        /// LastPwChange is always written and shows as empty text when null.
        /// </summary>
        public string LogInfo()
        {
            var logInfo = new System.Text.StringBuilder();
            logInfo.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            logInfo.Append($"{nameof(NumFailedLogins)} = {NumFailedLogins}; ");
            if (LastLogin.HasValue)
            {
                logInfo.Append($"{nameof(LastLogin)} = {LastLogin.Value}; ");
            }
            logInfo.Append($"{nameof(LastPwChange)} = {LastPwChange}; ");
            logInfo.Append($"{nameof(ForcePwChange)} = {ForcePwChange}; ");
            logInfo.Append($"{nameof(Delete)} = {Delete}; ");
            return logInfo.ToString();
        }
    }
}
