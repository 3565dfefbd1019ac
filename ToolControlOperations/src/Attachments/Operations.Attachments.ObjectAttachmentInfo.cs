/*
 * Holds the id and object type of one object together with a list of attachment file infos that
 * starts empty and is filled by callers.
 */
using System;
using System.Collections.Generic;

namespace ToolControlOperations.Attachments
{
    [Serializable]
    public class ObjectAttachmentInfo
    {
        public int Id { get; }
        public ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest.ObjectTypes ObjectType { get; }

        public ObjectAttachmentInfo(int id, ToolControlSystem.Wcf.WcfAttachmentInfoTransferRequest.ObjectTypes objectType)
        {
            Id = id;
            ObjectType = objectType;
            // The list is created here so it is never null, and only its contents can change after
            // construction.
            Attachments = new List<ToolControlSystem.Wcf.WcfAttachmentFileInfo>();
        }

        public List<ToolControlSystem.Wcf.WcfAttachmentFileInfo> Attachments { get; }
    }
}
