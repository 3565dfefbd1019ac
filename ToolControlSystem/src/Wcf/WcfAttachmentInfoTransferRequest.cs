/*
 * Describes a request for the attachment-information file of one object, identified by object kind
 * and ID, optionally from the recycle bin.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Request for file transfer attachment information transport for specific instance of <see cref="ObjectTypes"/>.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentInfoTransferRequest : WcfFileTransferRequest
    {
        /// <summary>
        /// Describes an object type in ToolControl for attaching files. Used to exchange file attachment information.
        /// </summary>
        public enum ObjectTypes
        {
            MasterTool,
            Employee,
            Tool,
            Location,
            Group
        }

        /// <summary>
        /// Uses the fixed file name "attachmentInfo.json" when no name is given.
        /// </summary>
        public WcfAttachmentInfoTransferRequest(ObjectTypes objectType, int objectId, bool recycleBin = false)
             : this(objectType, objectId, "attachmentInfo.json", recycleBin)
        {
        }

        /// <summary>
        /// Sets the inherited Type to Attachment and stores the object ID in the inherited
        /// TypeIndex.
        /// </summary>
        public WcfAttachmentInfoTransferRequest(ObjectTypes objectType, int objectId, string fileName, bool recycleBin = false)
        {
            Type = FileTypes.Attachment;
            ObjectType = objectType;
            TypeIndex = objectId;
            FileName = fileName;
            RecycleBin = recycleBin;
        }

        private WcfAttachmentInfoTransferRequest()
        {
        }

        [DataMember]
        public ObjectTypes ObjectType { get; set; }

        [DataMember]
        public bool RecycleBin { get; set; }

        /// <summary>
        /// Throws for an object type outside the enum, e.g. a value cast from an integer, before
        /// the base checks run; a valid type then defers to the base validation.
        /// </summary>
        public override void Validate()
        {
            if (!Enum.IsDefined(typeof(ObjectTypes), ObjectType))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.WcfAttachmentInfoTransferRequest_Validate, $"Object type not defined: {(int)ObjectType}"), null);
            }

            base.Validate();
        }

        /// <summary>
        /// Extends the base log text with the object type in the same "name = value; " form.
        /// </summary>
        public override string LogInfo()
        {
            var info = new StringBuilder(base.LogInfo());

            info.Append($"{nameof(ObjectType)} = {ObjectType}; ");

            return info.ToString();
        }
    }
}
