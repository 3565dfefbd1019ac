/*
 * Keeps the device's named parameters in storage, checks them and reads them back. Each stored row
 * is keyed by a ParameterNamesDevice member name and carries optional text, date, long, double and
 * boolean values. ValidateDeviceParameters inserts defaults for enum members with no row,
 * overwrites rows that fail IsValidDeviceParameter with defaults, and then validates the service
 * parameters. GetDeviceParameters folds every recognised row into one WcfDeviceParameters,
 * substituting defaults for invalid rows without writing them back. UpdateSingleParameter writes
 * one value only if it passes the same check. A new enum member needs a case in all three
 * switches, otherwise NotImplementedException is thrown.
 */
using System;
using System.Linq;
using System.Text;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using Common;
using System.Data.Common;
using ToolControlSystem.Enums;
using System.Transactions;
using Newtonsoft.Json;
using ToolControlSystem.DisplayClasses;
using Newtonsoft.Json.Linq;

namespace ToolControlDatabase.Update
{
	/// <summary>
	/// Storage goes through the inherited GetByName, Add, Update and GetListOfAll; every method
	/// here works on rows whose Name is an enum member's exact spelling.
	/// </summary>
	public class DeviceParametersDb : AbstractParametersDb, ToolControlSystem.Interfaces.IDbUpdaterBulk<WcfParameter>
	{
		public DeviceParametersDb(DbConnection dbConnection) : base(dbConnection) { }

		/// <summary>
		/// The lookup uses the member's ToString(), so a row stored under any other spelling is not
		/// found.
		/// </summary>
		public WcfParameter Get(ParameterNamesDevice paramName) { return GetByName(paramName.ToString()); }

		public void Add(List<WcfParameter> parameters)
		{
			// Upsert per item: a row is inserted when none exists with that name and updated
			// otherwise. Unlike UpdateSingleParameter, no validation runs and the results of Add
			// and Update are ignored.
			parameters.ForEach(p => { if (GetByName(p.Name) == null) Add(p); else Update(p); });
		}

		/// <summary>
		/// Inclusive bounds for RfidReadTimeMilliSecs checked in IsValidDeviceParameter; the 8000
		/// default lies inside 6000..20000, so a defaulted row always passes.
		/// </summary>
		public const int RFID_READ_TIME_MILLISECS_MAX_VALUE = 20000;
		public const int RFID_READ_TIME_MILLISECS_MIN_VALUE = 6000;
		public const int RFID_READ_TIME_MILLISECS_DEFAULT_VALUE = 8000;
		/// <summary>
		/// Inclusive bounds shared by both LockDelayCount and UnlockDelayCount, whose defaults are
		/// both 5000.
		/// </summary>
		public const int LOCK_DELAY_COUNT_MAX_VALUE = 32767;
		public const int LOCK_DELAY_COUNT_MIN_VALUE = 100;
		public const int LOCK_DELAY_COUNT_DEFAULT_VALUE = 5000;

		public bool ValidateDeviceParameters()
		{
			bool success = true;
			// Working list of names not yet matched to a stored row; whatever is left after the
			// loop has no row at all.
			List<String> parameterNames = Enum.GetNames(typeof(ParameterNamesDevice)).ToList();

			var invalidParams = new List<WcfParameter>();
			foreach (WcfParameter dbParam in GetListOfAll())
			{
				// Exact, case-sensitive match; rows whose name is no enum member are neither
				// checked nor corrected.
				String name = parameterNames.FirstOrDefault(p => p == dbParam.Name);

				if (name != null)
				{					
					// Removing the name means that when two rows share a name, only the first one
					// met is checked; the second finds no match and is skipped.
					parameterNames.Remove(name);
					ParameterNamesDevice paramName = (ParameterNamesDevice) Enum.Parse(typeof(ParameterNamesDevice), name);

					if (!IsValidDeviceParameter(paramName, dbParam))
					{
						invalidParams.Add(dbParam);
					}
				}
			}

			// Example: if the enum has 20 members and 18 of them have rows, the 2 remaining names
			// get default rows inserted here.
			if (parameterNames.Count > 0)
			{
				var stringBuilder = new StringBuilder();

				// The finally block writes the log even if an Add throws, so the parameters
				// already inserted are still recorded.
				try
				{
					foreach (string name in parameterNames)
					{
						var parameter = GetDefaultDeviceParameter((ParameterNamesDevice) Enum.Parse(typeof(ParameterNamesDevice), name));
						if (Add(parameter))
						{
							stringBuilder.AppendLine("Added parameter to db: " + parameter.LogInfo());
						}
						else
						{
							stringBuilder.AppendLine("ERROR: Failed to add parameter to db: " + parameter.LogInfo());
							success = false;
						}
					}
				}
				finally
				{
					Log.Write(stringBuilder.ToString());
				}
			}

			// Invalid rows are overwritten with defaults only after missing ones are inserted; the
			// log shows the old and new values.
			foreach (WcfParameter invalidParam in invalidParams)
			{
				var default_dev_param = GetDefaultDeviceParameter((ParameterNamesDevice) Enum.Parse(typeof(ParameterNamesDevice), invalidParam.Name));
				if (Update(default_dev_param))
				{
					Log.Write(Log.Type.WARN, "Updated invalid parameter {0} to default: {1}",
						invalidParam.LogInfo(), default_dev_param.LogInfo());
				}
				else
				{
					Log.Write(Log.Type.ERROR, "Failed to update invalid parameter {0} to default: {1}",
						invalidParam.LogInfo(), default_dev_param.LogInfo());
					success = false;
				}
			}

			// Make sure the service parameters are validated too.
			success &= new ServiceParametersDb(mDbConnection).ValidateServiceParameters();

			// True only when every insert, every overwrite and the service-parameter validation
			// succeeded.
			return success;
		}

		public WcfDeviceParameters GetDeviceParameters()
		{
		    WcfDeviceParameters deviceParams = new WcfDeviceParameters {
                ServiceParameters = new ServiceParametersDb(mDbConnection).GetServiceParameters()
            };

            // Rows whose names do not parse to an enum member are skipped, so their fields keep
            // the values set by the initializer.
            foreach (WcfParameter parameter in GetListOfAll())
			{
				ParameterNamesDevice paramName;
				if (Enum.TryParse(parameter.Name, out paramName))
				{
					WcfParameter dbParam;
					// An invalid row is replaced by its default only in the returned object; the
					// stored row is left unchanged.
					if (!IsValidDeviceParameter(paramName, parameter))
					{
						dbParam = GetDefaultDeviceParameter(paramName);
					}
					else
					{
						dbParam = parameter;
					}

					switch (paramName)
					{
                        case ParameterNamesDevice.CameraRgbLock: deviceParams.CameraRgbLock = dbParam.ValueBoolean ?? false; break;
						// The .Value calls here and below only read fields that
						// IsValidDeviceParameter requires, or that the default supplies, so they
						// do not throw on validated data.
						case ParameterNamesDevice.DeviceIsLocked: deviceParams.Locked = dbParam.ValueBoolean.Value; break;
						// One row packs three fields: the shutdown flag, the logged-in employee id
						// (which may be null) and the heartbeat time.
						case ParameterNamesDevice.ProperShutdown:
							deviceParams.ProperShutdown = dbParam.ValueBoolean.Value;
							deviceParams.LoggedInEmployeeId = dbParam.ValueLong;
							deviceParams.HeartbeatTime = dbParam.ValueDateTime.Value;
							break;
						// This row always passes validation, so a missing port or HTTPS flag falls
						// back to 0 and false.
						case ParameterNamesDevice.ServiceConnection:
							deviceParams.ServiceUrl = dbParam.ValueText;
							deviceParams.ServicePort = dbParam.ValueLong ?? 0;
							deviceParams.ServiceUseHttps = dbParam.ValueBoolean ?? false;
							break;
						case ParameterNamesDevice.FileSyncTimeStamp: deviceParams.FileSyncTimeStamp = dbParam.ValueDateTime; break;
						case ParameterNamesDevice.HardwareConfig: deviceParams.HardwareConfig = (DeviceHardwareTypes)dbParam.ValueLong.Value; break;
						case ParameterNamesDevice.LastEmployeeAccessName: deviceParams.LastEmployeeAccessName = dbParam.ValueText; break;
						case ParameterNamesDevice.LockDelayCount: deviceParams.LockDelayCount = dbParam.ValueLong.Value; break;
						case ParameterNamesDevice.RechargeableHardwareConfig: deviceParams.RechargeableHardwareConfig = (BatteryControlConfig)dbParam.ValueLong.Value; break;
						// The long holds the credential type, which validation limits to 0 or 1
						// whenever the token text is present.
						case ParameterNamesDevice.ResumeJoinServiceToken:
							deviceParams.ResumeJoinServiceCredentialType = dbParam.ValueLong;
							deviceParams.ResumeJoinServiceToken = dbParam.ValueText;
							break;
						case ParameterNamesDevice.ResumeJoinServiceToken2: deviceParams.ResumeJoinServiceToken2 = dbParam.ValueText; break;
						case ParameterNamesDevice.RfidDiagnosticTag: deviceParams.RfidDiagnosticTag = dbParam.ValueText; break;
						case ParameterNamesDevice.SerialNumber: deviceParams.SerialNumber = dbParam.ValueText; break;
						case ParameterNamesDevice.ServiceLockOutFailedAttempts: deviceParams.ServiceLockoutFailedAttempts = dbParam.ValueLong.Value; break;
						case ParameterNamesDevice.UnlockDelayCount: deviceParams.UnlockDelayCount = dbParam.ValueLong.Value; break;
						// A printer is set only when an id is stored; validation then guarantees a
						// non-empty name. Otherwise the property keeps its initial value.
						case ParameterNamesDevice.PrinterLabel:
							if (dbParam.ValueLong.HasValue) 
								deviceParams.PrinterLabel = new NameId(dbParam.ValueLong.Value, dbParam.ValueText); 
							break;
						case ParameterNamesDevice.PrinterReceipt:
							if (dbParam.ValueLong.HasValue) 
								deviceParams.PrinterReceipt = new NameId(dbParam.ValueLong.Value, dbParam.ValueText); 
							break;
						case ParameterNamesDevice.RfidReadTimeMilliSecs: deviceParams.RfidReadTimeMilliSecs = dbParam.ValueLong.Value; break;
						case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
							deviceParams.SecondaryBadgeReaderDeviceID = dbParam.ValueLong;
							break;
						case ParameterNamesDevice.RfidReaderConfig: deviceParams.RfidReaderConfig = dbParam.ValueText; break;
                        case ParameterNamesDevice.InitialServiceConnectionCompleted: deviceParams.InitialServiceConnectionCompleted = dbParam.ValueBoolean.Value; break;

                        // Reached only for a member that has a validation case but no case here.
                        default:
							throw new NotImplementedException(string.Format("Device parameter {0} not implemented", paramName));
					}
				}
			}

			return deviceParams;
		}

		/// <summary>
		/// With useDefault true, the value arguments are ignored and the default row is written.
		/// Example: RfidReadTimeMilliSecs with valueLong 5000 is below 6000, so it is logged and
		/// ArgumentException is thrown with nothing written.
		/// </summary>
		public void UpdateSingleParameter(ParameterNamesDevice paramName, String valueText = null, DateTime? valueDateTime = null,
		int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null, bool useDefault = false)
		{
			WcfParameter p = useDefault ?
				GetDefaultDeviceParameter(paramName) :
				new WcfParameter(paramName, valueText, valueDateTime, valueLong, valueDouble, valueBoolean);

			if (IsValidDeviceParameter(paramName, p))
			{
				Update(p);
				// The pending update is recorded only after the row has been written.
				AddPendingUpdate(paramName);
			}
			else
			{
				Log.Write(Log.Type.ERROR, string.Format("{0}: {1}", paramName, p.LogInfo()));
				throw new ArgumentException("Invalid device parameter");
			}			
		}

		private void AddPendingUpdate(ParameterNamesDevice paramName)
		{			
			// Only parameters whose IsBackedUp() returns true produce a pending update.
			if (paramName.IsBackedUp()) AddPendingUpdate();
		}

		/// <summary>
		/// Records an UPDATE_DEVICE_PARAMETERS pending update, stamped with the current UTC time,
		/// for the current device's inventory location. This overload does so unconditionally, for
		/// any parameter.
		/// </summary>
		public void AddPendingUpdate()
		{			
			int locationId = new Getters.WcfDeviceGetter(mDbConnection, null, null).GetForCurrentDevice().InventoryLocationId;
			var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
			pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
			{
				UpdateType = PendingUpdateTypes.UPDATE_DEVICE_PARAMETERS,
				TimeUpdated = DateTime.UtcNow,
				LocationId = locationId,
			});
		}

		private bool IsValidDeviceParameter(ParameterNamesDevice paramName, WcfParameter parameter)
		{
			// A row is never judged by another member's rules: a name mismatch fails the check
			// before any value is inspected.
			if (paramName.ToString() != parameter.Name) return false;

			switch (paramName)
			{
                case ParameterNamesDevice.CameraRgbLock: return parameter.ValueBoolean.HasValue;
				case ParameterNamesDevice.DeviceIsLocked: return parameter.ValueBoolean.HasValue;
				case ParameterNamesDevice.ProperShutdown: return parameter.ValueBoolean.HasValue && parameter.ValueDateTime.HasValue;
				case ParameterNamesDevice.ServiceConnection: return true;
				case ParameterNamesDevice.FileSyncTimeStamp: return true;
				case ParameterNamesDevice.HardwareConfig:
					return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(DeviceHardwareTypes), parameter.ValueLong.Value);
				case ParameterNamesDevice.LastEmployeeAccessName: return true;
				case ParameterNamesDevice.LockDelayCount:
					return parameter.ValueLong.HasValue &&
						   parameter.ValueLong.Value >= LOCK_DELAY_COUNT_MIN_VALUE &&
						   parameter.ValueLong.Value <= LOCK_DELAY_COUNT_MAX_VALUE;
				case ParameterNamesDevice.RechargeableHardwareConfig:
					return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(BatteryControlConfig), parameter.ValueLong.Value);
				// Either both fields are absent (no long and null text) or the credential type is
				// 0 or 1 with non-blank text. Example: long 1 with text "  " fails, and no long
				// with text "x" fails.
				case ParameterNamesDevice.ResumeJoinServiceToken:
					if (parameter.ValueLong.HasValue)
					{
						if (parameter.ValueLong.Value != 0 && parameter.ValueLong.Value != 1) return false;
						if (string.IsNullOrWhiteSpace(parameter.ValueText)) return false;
						return true;
					}
					else
					{
						return parameter.ValueText == null;
					}
				case ParameterNamesDevice.ResumeJoinServiceToken2: return true;
				case ParameterNamesDevice.RfidDiagnosticTag: return true;
				case ParameterNamesDevice.SerialNumber: return true;
				case ParameterNamesDevice.ServiceLockOutFailedAttempts: return parameter.ValueLong.HasValue;
				case ParameterNamesDevice.SecondaryBadgeReaderDeviceID: return true;
				case ParameterNamesDevice.UnlockDelayCount:
					return parameter.ValueLong.HasValue &&
						   parameter.ValueLong.Value >= LOCK_DELAY_COUNT_MIN_VALUE &&
						   parameter.ValueLong.Value <= LOCK_DELAY_COUNT_MAX_VALUE;
				case ParameterNamesDevice.PrinterLabel:
				case ParameterNamesDevice.PrinterReceipt:
					// Valid when no printer id is stored, or when an id comes with a non-empty
					// name.
					return
						parameter.ValueLong.HasValue == false
						|| String.IsNullOrEmpty(parameter.ValueText) == false;
				case ParameterNamesDevice.RfidReadTimeMilliSecs:
					return
						parameter.ValueLong.HasValue &&
						 parameter.ValueLong.Value >= RFID_READ_TIME_MILLISECS_MIN_VALUE &&
						 parameter.ValueLong.Value <= RFID_READ_TIME_MILLISECS_MAX_VALUE;
				case ParameterNamesDevice.RfidReaderConfig: return true;
                case ParameterNamesDevice.InitialServiceConnectionCompleted: return parameter.ValueBoolean.HasValue;
				default:
					throw new NotImplementedException(string.Format("Device parameter {0} not implemented", paramName));
			}
		}

		/// <summary>
		/// Builds a parameter with all values null, then sets the fields each member needs so that
		/// the result passes IsValidDeviceParameter. ProperShutdown stamps the current UTC time, so
		/// each call gives a different value. SerialNumber and RfidDiagnosticTag stay all-null.
		/// </summary>
		private WcfParameter GetDefaultDeviceParameter(ParameterNamesDevice deviceParameter)
		{
			WcfParameter parameter = new WcfParameter(deviceParameter, valueText: null, valueDateTime: null, valueLong: null, valueDouble: null, valueBoolean: null);
			switch (deviceParameter)
			{
                case ParameterNamesDevice.CameraRgbLock:
                    parameter.ValueBoolean = false;
                    break;
				case ParameterNamesDevice.DeviceIsLocked:
					parameter.ValueBoolean = true;
					break;
				case ParameterNamesDevice.ProperShutdown:
					parameter.ValueBoolean = true;
					parameter.ValueDateTime = DateTime.UtcNow;
					parameter.ValueLong = null;
					break;
				case ParameterNamesDevice.ServiceConnection:
					parameter.ValueBoolean = false;
					parameter.ValueText = null;
					parameter.ValueLong = null;
					break;
				case ParameterNamesDevice.FileSyncTimeStamp:
					parameter.ValueDateTime = null;
					break;
				case ParameterNamesDevice.HardwareConfig:
					parameter.ValueLong = 0;
					break;
				case ParameterNamesDevice.LockDelayCount:
					parameter.ValueLong = LOCK_DELAY_COUNT_DEFAULT_VALUE;
					break;
				case ParameterNamesDevice.RechargeableHardwareConfig:
					parameter.ValueLong = 0;
					break;
				case ParameterNamesDevice.ResumeJoinServiceToken:
					parameter.ValueText = null;
					parameter.ValueLong = null;
					break;
				case ParameterNamesDevice.ResumeJoinServiceToken2:
					parameter.ValueText = null;
					break;
				case ParameterNamesDevice.LastEmployeeAccessName:
					parameter.ValueText = string.Empty;
					break;
				case ParameterNamesDevice.ServiceLockOutFailedAttempts:
					parameter.ValueLong = 0;
					break;
				case ParameterNamesDevice.UnlockDelayCount:
					parameter.ValueLong = LOCK_DELAY_COUNT_DEFAULT_VALUE;
					break;
				case ParameterNamesDevice.PrinterLabel:
				case ParameterNamesDevice.PrinterReceipt:
					parameter.ValueLong = null;
					break;
				case ParameterNamesDevice.RfidReadTimeMilliSecs:
					parameter.ValueLong = RFID_READ_TIME_MILLISECS_DEFAULT_VALUE;
					break;
				case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
					parameter.ValueLong = null;
					break;
				case ParameterNamesDevice.RfidReaderConfig:
					parameter.ValueText = null;
					break;
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                    parameter.ValueBoolean = true;
                    break;

				case ParameterNamesDevice.SerialNumber:
				case ParameterNamesDevice.RfidDiagnosticTag:
					// Do Nothing
					break;
				default:
					throw new NotImplementedException(string.Format("Device parameter {0} not implemented", parameter));
			}

			return parameter;
		}
	}
}
