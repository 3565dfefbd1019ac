/*
 * Carries the metadata for uploading a new attachment to an object: the name shown for it, a
 * description and the uploading employee's id. These sit on top of the base transfer request's
 * object type, object id and file name. LogInfo starts from the base class's log text and appends
 * these three fields.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfAttachmentPushRequest : WcfAttachmentInfoTransferRequest
    {
        public WcfAttachmentPushRequest(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, string displayName, string description, int uploadedByEmployeeId, string fileName)
            : base(objectType, objectId, fileName, false)
        {
            DisplayName = displayName;
            Description = description;
            UploadedByEmployeeId = uploadedByEmployeeId;
        }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int UploadedByEmployeeId { get; set; }

        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder(base.LogInfo());
            // Plain string concatenation turns a null DisplayName or Description into an empty
            // value rather than throwing.
            sb.Append(@"DisplayName = " + DisplayName + "; ");
            sb.Append(@"Description = " + Description + "; ");
            sb.Append($"{nameof(UploadedByEmployeeId)} = {UploadedByEmployeeId}; ");
            return sb.ToString();
        }
    }
}
