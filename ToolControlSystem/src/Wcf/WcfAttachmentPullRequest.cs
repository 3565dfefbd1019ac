/*
 * Describes a request to fetch one existing attachment, named by AttachmentId, from the object
 * given by type and id. It reuses the base transfer request's fields and adds the attachment id to
 * the base class's log text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfAttachmentPullRequest : WcfAttachmentInfoTransferRequest
    {
        public WcfAttachmentPullRequest(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, int attachmentId, string fileName)
            : base(objectType, objectId, fileName, false)
        {
            AttachmentId = attachmentId;
        }

        [DataMember]
        public int AttachmentId { get; set; }

        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder(base.LogInfo());
            sb.Append($"{nameof(AttachmentId)} = {AttachmentId}; ");
            return sb.ToString();
        }
    }
}
