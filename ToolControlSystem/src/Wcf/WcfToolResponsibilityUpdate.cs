using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Request to move responsibility for a set of tools, either releasing them to an employee
    /// through an admin location or returning them home. IsReleasing chooses which fields mean
    /// anything.
    /// </summary>
    [System.Serializable, DataContract]
    public class WcfToolResponsibilityUpdate
    {
        [DataMember]
        public List<int> ToolIds { get; set; }

        [DataMember]
        public bool IsReleasing { get; set; }

        /// <summary>
        /// Id of administrative TempIssued location, for employee TempIssued
        /// </summary>
        [DataMember]
        public int AdminLocationId { get; set; }

        [DataMember]
        public int TransferringEmployeeId { get; set; }

        [DataMember]
        public bool AllowIssue { get; set; }

        [DataMember]
        public bool AllowIssuedChild { get; set; }
        
        #region FOR HOME
        [DataMember]
        public int HomeLocationId { get; set; }
        #endregion

        /// <summary>
        /// Kept for serializers. Callers must use one of the two public constructors so the unused
        /// fields get their -1 values.
        /// </summary>
        private WcfToolResponsibilityUpdate() { }

        /// <summary>
        /// To release from currently TempIssued employee TempIssued
        /// </summary>
        /// <param name="toolIds"> Tool Ids to be released </param>
        /// <param name="adminLocationId"> TempIssued location Id to be transferred to </param>
        /// <param name="transferringEmployeeId"> Employee TempIssued to transfer tools to </param>
        /// <param name="allowIssuedChild"> Allow update if issued child (otherwise, tool is skipped). True is only valid when transferring to home </param>
        /// <param name="allowIssue"> True to allow issue the tool to destination employee, if location is of given kit </param>
        public WcfToolResponsibilityUpdate(List<int> toolIds, int adminLocationId, int transferringEmployeeId, bool allowIssuedChild, bool allowIssue = false)
        {
            ToolIds = toolIds;
            AdminLocationId = adminLocationId;
            TransferringEmployeeId = transferringEmployeeId;
            AllowIssue = allowIssue;
            AllowIssuedChild = allowIssuedChild;
            // -1 marks HomeLocationId as unused while releasing.
            HomeLocationId = -1;

            IsReleasing = true;
        }

        /// <summary>
        /// To return to home
        /// </summary>
        /// <param name="toolIds"> Tool Ids to be returned to home location (may only be 1 tool id) </param>
        /// <param name="homeLocationId"> Home location </param>
        /// <param name="allowIssuedChild"> Allow update if issued child (otherwise, tool is skipped) </param>
        public WcfToolResponsibilityUpdate(List<int> toolIds, int homeLocationId, bool allowIssuedChild = false)
        {
            ToolIds = toolIds;
            HomeLocationId = homeLocationId;
            // -1 marks the release-only ids as unused, and AllowIssue is always false on a return
            // home.
            AdminLocationId = -1;
            TransferringEmployeeId = -1;
            AllowIssue = false;
            AllowIssuedChild = allowIssuedChild;

            IsReleasing = false;
        }

        /// <summary>
        /// Logs only the fields that matter for the current mode. Throws if ToolIds is null, since
        /// string.Join gets a null sequence.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"ToolIds = {string.Join(", ", ToolIds)}; ");
            sb.Append($"{nameof(IsReleasing)} = {IsReleasing}; ");
            sb.Append($"{nameof(AllowIssuedChild)} = {AllowIssuedChild}; ");

            if (IsReleasing)
            {
                sb.Append($"{nameof(AdminLocationId)} = {AdminLocationId}; ");
                sb.Append($"{nameof(AllowIssue)} = {AllowIssue}; ");
                sb.Append($"{nameof(TransferringEmployeeId)} = {TransferringEmployeeId}; ");
            }
            else
            {
                sb.Append($"{nameof(HomeLocationId)} = {HomeLocationId}; ");
            }

            return sb.ToString();
        }
    }
}
