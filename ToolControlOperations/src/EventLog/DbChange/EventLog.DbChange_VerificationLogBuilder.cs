/*
 * Builds event log records for changes to one verification, one method per kind of change. Every
 * method tags the record with the verifications data type and the verification id, and a null
 * event time becomes the current UTC time. Methods differ in the action and in the data text. Most
 * store the verification name as it stands. The description and name changes send the old and new
 * values through the change formatter. The custom text change combines the name, language and
 * message.
 */
namespace ToolControlOperations.EventLog.DbChange
{
	using ToolControlSystem.Wcf;

	public static class VerificationLogBuilder
	{
		public static WcfEventLog Added(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName
		)
		{
			// Added and Deleted keep the plain name as data, so the log stays readable after the
			// verification itself is gone.
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationAdded,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = verificationName,
			};
		}

		public static WcfEventLog Deleted(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationDeleted,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = verificationName,
			};
		}

		/// <summary>
		/// The verification name is the label and the old and new descriptions are the change, all
		/// three handed to FormatDataFieldForChangeWithLabel.
		/// </summary>
		public static WcfEventLog DescriptionChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName,
			string descriptionWas,
			string descriptionIs
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationDescriptionChanged,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = EventLog.FormatDataFieldForChangeWithLabel(verificationName, descriptionWas, descriptionIs),
			};
		}

		/// <summary>
		/// Records only that the image was updated; the image itself is not logged, only the name.
		/// </summary>
		public static WcfEventLog ImageUpdatedChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationImageUpdated,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = verificationName,
			};
		}

		public static WcfEventLog CustomTextChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName,
			string language,
			string messageIs
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationCustomTextUpdated,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = EventLog.FormatDataFieldForNameWithLabel(verificationName + "(" + language + ")", messageIs),
			};
		}

		/// <summary>
		/// verificationName is the label and is passed separately from nameWas and nameIs, so the
		/// label need not equal either value.
		/// </summary>
		public static WcfEventLog NameChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName,
			string nameWas,
			string nameIs
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationNameChanged,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = EventLog.FormatDataFieldForChangeWithLabel(verificationName, nameWas, nameIs),
			};
		}

		/// <summary>
		/// As with the image, only the name is logged, not the sound.
		/// </summary>
		public static WcfEventLog SoundUpdatedChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			string verificationName
		)
		{
			return new WcfEventLog()
			{
				Action = ToolControlSystem.Enums.LogActions.VerificationSoundUpdated,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = verificationName,
			};
		}

		public static WcfEventLog DualUserVerifyChanged(
			System.DateTime? eventTime,
			int employeeId,
			int verificationId,
			bool newValue,
			string verificationName
		)
		{
			// The flag picks the action: true gives VerificationDualUserTurnedOn and false gives
			// VerificationDualUserTurnedOff, while the data holds only the name.
			return new WcfEventLog()
			{
				Action = newValue 
					? ToolControlSystem.Enums.LogActions.VerificationDualUserTurnedOn
					: ToolControlSystem.Enums.LogActions.VerificationDualUserTurnedOff,
				EventTime = eventTime ?? System.DateTime.UtcNow,
				EmployeeId = employeeId,
				ParentSourceID = EventLog.ROOT_LOCATION_ID,
				DataType = ToolControlSystem.Enums.EventLogDataTypes.Verifications,
				DataIDIs = verificationId,
				Data = verificationName,
			};
		}
	}
}
