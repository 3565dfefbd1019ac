/*
 * Identifies a device session by location, session number and serial number. It carries the end
 * time as text plus the file types available, and writes them all as one log line.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class WcfSession : ILoggable
	{
		[DataMember]
		public int LocationID { get; set; }

		[DataMember]
		public int SessionID { get; set; }

		[DataMember]
		public string SerialNumber { get; set; }

		[DataMember]
		public string EndTimeString { get; set; }

		[DataMember]
		public FileTypes[] FilesAvailable { get; set; }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("{0} = {1}; ", nameof(LocationID), LocationID));
			sb.Append(String.Format("{0} = {1}; ", nameof(SessionID), SessionID));
			sb.Append("SerialNumber = " + SerialNumber + "; ");
			sb.Append("EndTimeString = " + EndTimeString + "; ");
			// FilesAvailable is the only optional entry. Its enum values are joined with commas
			// using each value's ToString.
			if (FilesAvailable != null)
			{
				sb.Append("FilesAvailable = " + String.Join(",", FilesAvailable) + "; ");
			}
			return sb.ToString();
		}

		/// <summary>
		/// The parameterless constructor leaves every member at its default. FilesAvailable is not
		/// set by either constructor.
		/// </summary>
		public WcfSession()
		{
		}

		public WcfSession(int locationID, int sessionID, string serialNumber, string endTimeString)
		{
			this.LocationID = locationID;
			this.SessionID = sessionID;
			this.SerialNumber = serialNumber;
			this.EndTimeString = endTimeString;
		}
	}
}
