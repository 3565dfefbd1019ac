/*
 * Holds outgoing mail settings as a data contract whose setters raise change notifications through
 * the base class, and only when the value actually changes. Setting HostName also drives Enable,
 * so a host name turns the settings on and a blank one turns them off. LogInfo writes the full
 * details only while Enable is true.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Common;

namespace ToolControlSystem.Wcf
{
	[Serializable]
	[DataContract]
	public class SmtpParameters : NotifyPropertyChangedBase
	{
		private bool mEnable;
		/// <summary>
		/// Enable has no DataMember, so it is not part of the data contract. Its value normally
		/// follows from the HostName setter.
		/// </summary>
		[ExcludeFromUpdateTest]
		public bool Enable
		{
			get { return mEnable; }
			set
			{
				if (value != mEnable)
				{
					mEnable = value;
					OnPropertyChanged(nameof(Enable));
				}
			}
		}
		private string mHostName;
		[DataMember]
		public string HostName
		{
			get { return mHostName; }
			set
			{
				if (value != mHostName)
				{
					mHostName = value;
					// A null or whitespace-only host disables the settings: "  " sets Enable to
					// false and "mail" sets it to true. Enable raises its own notification before
					// HostName's notification fires.
					Enable = !String.IsNullOrWhiteSpace(value);
					OnPropertyChanged(nameof(HostName));
				}
			}
		}
		private int mHostPort;
		[DataMember]
		public int HostPort
		{
			get { return mHostPort; }
			set
			{
				if (value != mHostPort)
				{
					mHostPort = value;
					OnPropertyChanged(nameof(HostPort));
				}
			}
		}
		private string mFromAddress;
		[DataMember]
		public string FromAddress
		{
			get { return mFromAddress; }
			set
			{
				if (value != mFromAddress)
				{
					mFromAddress = value;
					OnPropertyChanged(nameof(FromAddress));
				}
			}
		}
		private string mFromName;
		[DataMember]
		public string FromName
		{
			get { return mFromName; }
			set
			{
				if (value != mFromName)
				{
					mFromName = value;
					OnPropertyChanged(nameof(FromName));
				}
			}
		}
		private bool mUseSsl;
		[DataMember]
		public bool UseSsl
		{
			get { return mUseSsl; }
			set
			{
				if (value != mUseSsl)
				{
					mUseSsl = value;
					OnPropertyChanged(nameof(UseSsl));
				}
			}
		}
		private string mUserName;
		[DataMember]
		public string UserName
		{
			get { return mUserName; }
			set
			{
				if (value != mUserName)
				{
					mUserName = value;
					OnPropertyChanged(nameof(UserName));
				}
			}
		}

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();
			if (Enable)
			{
				sb.Append("HostName = " + HostName + "; ");
				sb.Append(String.Format("{0} = {1}; ", nameof(HostPort), HostPort));
				sb.Append("FromAddress = " + FromAddress + "; ");
				sb.Append("FromName = " + FromName + "; ");
				sb.Append(String.Format("{0} = {1}; ", nameof(UseSsl), UseSsl));
				// UserName is logged only when UseSsl is true.
				if (UseSsl)
				{
					sb.Append("UserName = " + UserName + "; ");
				}
			}
			else
			{
				// When the settings are disabled, the line is just "Enable = False; " and none of
				// the host settings appear.
				sb.Append(String.Format("{0} = {1}; ", nameof(Enable), Enable));
			}
			return sb.ToString();
		}
	}
}
