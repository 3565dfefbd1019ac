/*
 * Describes a file to move between client and service by file type, type index, tool serial
 * number, file name and timestamp, with an optional time range. The serial number is normalized on
 * assignment through the validator. Validate checks ranges and rejects names that carry a path.
 * The pull and push request types are registered as known types so they can travel where this base
 * type is declared.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(WcfAttachmentPullRequest))]
    [KnownType(typeof(WcfAttachmentPushRequest))]
    public class WcfFileTransferRequest
    {
        private string mSerialNumber;

        /// <summary>
        /// Not a DataMember, so it is not carried across the service boundary.
        /// </summary>
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public int ID { get; set; }
        [DataMember]
        public FileTypes Type { get; set; }
        [DataMember]
        public int TypeIndex { get; set; }
        [DataMember]
        [SuppressMessage("Usage", "SUA103:Use the nameof keyword", Justification = "Data Contract and DataMember requires this format.")]
        public string SerialNumber 
        { get { return mSerialNumber; }
            set 
            {
                // Assigning the current value again skips validation. Because the field starts
                // null, a request keeps a null serial number until a different value arrives. A
                // rejected value becomes the fixed text "NoSerialNumber" instead of raising an
                // error.
                if (mSerialNumber != value)
                {
                    if (SerialNumberValidator.IsValidSerialNumber(value, out string serialNumber))
                    {
                        mSerialNumber = serialNumber;
                    }
                    else
                    {
                        mSerialNumber = "NoSerialNumber";
                    }
                }
            }
        } 
        // parameterless constructor for serialization
        public WcfFileTransferRequest() { }
        [DataMember]
        [SuppressMessage("Usage", "SUA103:Use the nameof keyword", Justification = "Data Contract and DataMember requires this format.")]
        public bool DownloadFromService { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public long TimeStampTicks { get; set; }
        [DataMember]
        public DateTime? StartTime { get; set; }
        [DataMember]
        public DateTime? EndTime { get; set; }

        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(Type)} = {Type}; ");
            sb.Append($"{nameof(TypeIndex)} = {TypeIndex}; ");
            sb.Append($"{nameof(DownloadFromService)} = {DownloadFromService}; ");
            sb.Append("SerialNumber = " + SerialNumber + "; ");
            sb.Append($"{nameof(TimeStampTicks)} = {TimeStampTicks}; ");
            sb.Append("FileName = " + FileName + "; ");
            // Start and end times appear in the log only when set.
            if (StartTime.HasValue)
            {
                sb.Append($"{nameof(StartTime)} = {StartTime}; ");
            }
            if (EndTime.HasValue)
            {
                sb.Append($"{nameof(EndTime)} = {EndTime}; ");
            }
            return sb.ToString();
        }

        public virtual void Validate()
        {
            if (TypeIndex < 0)
                throw new ArgumentException("Invalid index");
            if (TimeStampTicks < 0)
                throw new ArgumentException("Invalid timestamp");
            // Path.GetFileName strips any directory part, so "logs\a.txt" differs from its result
            // "a.txt" and is rejected, while a bare "a.txt" passes.
            if (FileName != null && Path.GetFileName(FileName) != FileName)
                throw new ArgumentException("Invalid FileName");
            // serial number can be null for profile templates
            if (SerialNumber != null && Path.GetFileName(SerialNumber) != SerialNumber)
                throw new ArgumentException("Invalid SerialNumber");
        }
    }
}
