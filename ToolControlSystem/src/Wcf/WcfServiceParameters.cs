/*
 * Bundles the service-wide settings sent to devices, nesting the SMTP, authentication and lockout
 * parameter objects beside optional scalar settings and a badge scanner format. LogInfo builds one
 * log line by calling each nested object's own LogInfo inline and appending the scalar members in
 * a fixed order.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Common;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
	/// <summary>
	/// Settings sent from the service to devices. Nullable members are optional, and LogInfo writes
	/// only the ones that are set; a string left null (IsDbNullable) stays null when an update is
	/// cleaned up, so it leaves its setting as it is.
	/// </summary>
	[Serializable]
	[DataContract]
	public class WcfServiceParameters
	{
		[ExcludeFromMatchTest]
		[DataMember]
		public bool AllValid { get; set; }
		[DataMember]
		public SmtpParameters SmtpParams { get; set; }
		[DataMember]
		public AuthenticationParameters AuthenticationParams { get; set; }
		[DataMember]
		public DateTime? SystemFileUpdateDate { get; set; }
		[DataMember]
		public Int32? IssuedToolsPastDueTimeLength { get; set; }
		[DataMember]
		public DeviceServiceLockoutParameters DeviceServiceParams { get; set; }
		[DataMember]
		[IsDbNullable]
		public string UserDefinedFieldTitleTool01 { get; set; }
		[DataMember]
		[IsDbNullable]
		public string UserDefinedFieldTitleTool02 { get; set; }
		[DataMember]
		public Boolean? MaintenanceDateLockout { get; set; }
		[DataMember]
		[IsDbNullable]
		public string DeviceBanner { get; set; }
		[DataMember]
		public Int32? DeviceBatteryControlShutdownDelaySeconds { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public CardScannerConfig? CardScannerConfig { get; set; }

		[DataMember]
		public Int32? WebServiceCalibrationMapId { get; set; }

		[DataMember]
		public Int32? WebServiceInspectionMapId { get; set; }

		[DataMember]
		public Int32? WebServiceVerificationMapId { get; set; }

		[DataMember]
		public Boolean? TrackingBagsAutoCreate { get; set; }

		[DataMember]
		[IsDbNullable]
		public string ToolDisplayFormattingPrimary { get; set; }

		[DataMember]
		[IsDbNullable]
		public string ToolDisplayFormattingDetails { get; set; }

		[DataMember]
		public WcfBadgeScannerFormat BadgeScannerFormat { get; set; }

		/// <summary>
		/// When true, devices set their clock to the service's time.
		/// </summary>
		[DataMember]
		public Boolean? DeviceTimeSync { get; set; }

		public string LogInfo()
		{
			StringBuilder sb = new StringBuilder();

			// AllValid is the only member written unconditionally. Every other entry depends on a
			// null check or a HasValue check.
			sb.Append(String.Format("{0} = {1}; ", nameof(AllValid), AllValid));
			if (SmtpParams != null)
			{
				// The nested objects append their own fields directly, with no name prefix, so
				// SMTP, lockout and authentication entries run together in the line.
				sb.Append(SmtpParams.LogInfo());
			}
			if (DeviceServiceParams != null)
			{
				sb.Append(DeviceServiceParams.LogInfo());
			}
			if (AuthenticationParams != null)
			{
				sb.Append(AuthenticationParams.LogInfo());
			}
			if (SystemFileUpdateDate.HasValue)
			{
				// The date goes through String.Format, so it is written in the current culture's
				// format.
				sb.Append(String.Format("{0} = {1}; ", nameof(SystemFileUpdateDate), SystemFileUpdateDate));
			}
			if (IssuedToolsPastDueTimeLength.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(IssuedToolsPastDueTimeLength), IssuedToolsPastDueTimeLength));
			}
			// The strings are tested only against null, so an empty title is still written, for
			// example as "UserDefinedFieldTitleTool01 = ; ".
			if (UserDefinedFieldTitleTool01 != null)
			{
				sb.Append("UserDefinedFieldTitleTool01 = " + UserDefinedFieldTitleTool01 + "; ");
			}
			if (UserDefinedFieldTitleTool02 != null)
			{
				sb.Append("UserDefinedFieldTitleTool02 = " + UserDefinedFieldTitleTool02 + "; ");
			}
			if (MaintenanceDateLockout.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(MaintenanceDateLockout), MaintenanceDateLockout));
			}
			if (DeviceBanner != null)
			{
				// Only the banner's length is logged, never its text. A 42-character banner shows
				// as "DeviceBanner length 42; ".
				sb.Append(String.Format("{0} length {1}; ", nameof(DeviceBanner), DeviceBanner.Length));
			}
			if (DeviceBatteryControlShutdownDelaySeconds.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(DeviceBatteryControlShutdownDelaySeconds), DeviceBatteryControlShutdownDelaySeconds));
			}
			if (CardScannerConfig.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(CardScannerConfig), CardScannerConfig));
			}
			if (WebServiceCalibrationMapId.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(WebServiceCalibrationMapId), WebServiceCalibrationMapId));
			}
			if (WebServiceInspectionMapId.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(WebServiceInspectionMapId), WebServiceInspectionMapId));
			}
			if (WebServiceVerificationMapId.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(WebServiceVerificationMapId), WebServiceVerificationMapId));
			}
			if (TrackingBagsAutoCreate.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(TrackingBagsAutoCreate), TrackingBagsAutoCreate));
			}
			if (ToolDisplayFormattingPrimary != null)
			{
				sb.Append("ToolDisplayFormattingPrimary = " + ToolDisplayFormattingPrimary + "; ");
			}
			if (ToolDisplayFormattingDetails != null)
			{
				sb.Append("ToolDisplayFormattingDetails = " + ToolDisplayFormattingDetails + "; ");
			}
			if (DeviceTimeSync.HasValue)
			{
				sb.Append(String.Format("{0} = {1}; ", nameof(DeviceTimeSync), DeviceTimeSync));
			}
			// BadgeScannerFormat comes last and, unlike the other nested objects, is wrapped with
			// a name prefix and a trailing separator.
			if (BadgeScannerFormat != null)
			{
				sb.Append("BadgeScannerFormat = " + BadgeScannerFormat.LogInfo() + "; ");
			}
			return sb.ToString();
		}
	}
}
