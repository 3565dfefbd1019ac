/*
 * Carries one file-server record across the service boundary as a data contract. Copy duplicates
 * it, Update takes over only its editable text, and LogInfo flattens it into a log line.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable(), DataContract]
    public class WcfLocalFileServer : ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ServerPath { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [ExcludeFromUpdateTest, DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// Builds a new, separate instance holding all four current values, so edits made to the
        /// copy leave this object untouched.
        /// </summary>
        public WcfLocalFileServer Copy() 
        {
            return new WcfLocalFileServer
            {
                Id = Id,
                ServerPath = ServerPath,
                Notes = Notes,
                Delete = Delete
            };
        }

        /// <summary>
        /// Takes over only ServerPath and Notes; Id and Delete, the properties marked
        /// ExcludeFromUpdateTest, keep their current values. A null lfs throws at the first
        /// assignment.
        /// </summary>
        public void Update(WcfLocalFileServer lfs)
        {
            ServerPath = lfs.ServerPath;
            Notes = lfs.Notes;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", "Id", Id));
            sb.Append(string.Format("{0} = {1}; ", "Delete", Delete));
            // A null ServerPath or Notes concatenates as empty text, giving "ServerPath = ; ".
            sb.Append("ServerPath = " + ServerPath + "; ");
            sb.Append("Notes = " + Notes + "; ");
            return sb.ToString();
        }
    }
}
