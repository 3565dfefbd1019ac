using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Describes either an uploaded file or a web link; the public constructors set exactly one of
    /// FileName and FileLink.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentFileInfo : ILoggable
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Displayed name for the attachment in GUI.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Displayed description for the attachment in GUI.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int UpdatedByEmployeeId { get; set; }

        [DataMember]
        public DateTime DateUploaded { get; set; }

        /// <summary>
        /// FileName of attachment if this object is associated with an actual file and not a link.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// URI associated with attachment if this object is associated with a website and not a file.
        /// </summary>
        [DataMember]
        public Uri FileLink { get; set; }

        public WcfAttachmentFileInfo(int id, string displayName, string description, int updatedByEmployeeId, FileInfo fileInfo,
            DateTime? dateUploaded = null)
           : this(id, displayName, description, updatedByEmployeeId, fileInfo, null, dateUploaded)
        {
        }

        public WcfAttachmentFileInfo(int id, string displayName, string description, int updatedByEmployeeId, Uri linkInfo,
            DateTime? dateUploaded = null)
           : this(id, displayName, description, updatedByEmployeeId, null, linkInfo, dateUploaded)
        {
        }

        /// <summary>
        /// When no upload time is given, the current UTC time is used.
        /// </summary>
        private WcfAttachmentFileInfo(int id, string displayName, string description, int updatedByEmployeeId, FileInfo fileInfo, Uri linkInfo,
         DateTime? dateUploaded)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            DateUploaded = dateUploaded ?? DateTime.UtcNow;
            UpdatedByEmployeeId = updatedByEmployeeId;
            // Only the file name is kept, not its directory, so no local path crosses the service
            // boundary.
            FileName = fileInfo?.Name;
            FileLink = linkInfo;
        }

        /// <summary>
        /// Kept private so that only serializers can create an instance without using a
        /// constructor.
        /// </summary>
        private WcfAttachmentFileInfo()
        {
        }

        public string LogInfo()
        {
            var info = new StringBuilder();

            // WARNING: Do not add info to this log-method with line-breaks. Current usage is string concatenation.
            info.Append("DisplayName = " + DisplayName + "; ");
            info.Append("Description = " + Description + "; ");
            info.Append($"{nameof(DateUploaded)} = {DateUploaded}; ");
            info.Append($"{nameof(UpdatedByEmployeeId)} = {UpdatedByEmployeeId}; ");

            // Only the field that is set is logged, so a record shows either a link or a file
            // name.
            if (FileLink != null)
            {
                info.Append($"{nameof(FileLink)} = {FileLink}; ");
            }

            if (FileName != null)
            {
                info.Append("FileName = " + FileName + "; ");
            }

            return info.ToString();
        }
    }
}
