using System.Collections.Generic;
using ToolControlDatabase.Getters;
using static ToolControlOperations.EventLog.DbChange.MasterToolLogBuilder;
using static ToolControlOperations.EventLog.DbChange.TagLogBuilder;
using static ToolControlSystem.LocalizedText.GUIStrings;

using ToolControlOperations.EventLog;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
	public static class MasterToolChangeLogger
	{
		/// <summary>
		/// Gets a list of event logs for an update to a wcf object. Should only be called after the edit is applied to the
		/// database
		/// </summary>
		/// <param name="update">The object with updated values.</param>
		/// <param name="old">The object before being updated. If null the object is considered new.</param>
		/// <param name="info">
		///		The additional information that is necessary to log the entry that isn't included in the object and isn't
		///		derived from "update/old". Is also is used to get other pieces of information from the database. 
		/// </param>
		public static List<WcfEventLog> LogChanges(
			this WcfMasterTool update,
			WcfMasterTool old,
			LogInfo info,
			List<WcfUserDefinedField> userDefinedFieldInfo)
		{
			var result = new List<WcfEventLog>();

			if (old == null)
			{
				result.Add(Added(info.LogTime, info.EmployeeId, update.Id));

				// this is used so none of the if statements in the rest of this function fail and so that new fields get
				// logged
				old = new WcfMasterTool() { Id = update.Id };

				// log default issue behavior
				result.Add(IssueBehaviorSet(info.LogTime, info.EmployeeId, update.Id, update.IssueBehavior.ToString()));
			}

			if (update.Deactivated && !old.Deactivated)
			{
				result.Add(Deactivated(info.LogTime, info.EmployeeId, update.Id));
			}

			if (!update.Deactivated && old.Deactivated)
			{
				result.Add(Reactivated(info.LogTime, info.EmployeeId, update.Id));
			}
			
			if (update.Description != old.Description)
			{
				result.Add(DescriptionChanged(
					info.LogTime, info.EmployeeId,
					update.Id, old.Description, update.Description));
			}

			if (update.PartNumber != old.PartNumber)
			{
				result.Add(PartNumberChanged(
					info.LogTime, info.EmployeeId,
					update.Id, old.PartNumber, update.PartNumber));
			}

			if (update.ImageUpdated != old.ImageUpdated)
			{
				result.Add(ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id));
			}

			// Unit and verification ids are resolved to display text so the log stays readable; a
			// null id shows EMPTY_SYMBOL instead of a lookup.
			if (update.IssueUnit != old.IssueUnit)
			{
				var getter = new WcfUnitGetter(info.DbConnection, null, null);
				WcfUnit oldValue = old.IssueUnit == null ? null : getter.GetByPrimaryKey(old.IssueUnit.Value);
				WcfUnit newValue = update.IssueUnit == null ? null : getter.GetByPrimaryKey(update.IssueUnit.Value);

				result.Add(IssueUnitChanged(
					info.LogTime,
					info.EmployeeId,
					update.Id,
					oldValue == null ? EventLog.EMPTY_SYMBOL : oldValue.CustomText.ToString(),
					newValue == null ? EventLog.EMPTY_SYMBOL : newValue.CustomText.ToString()));
			}

			if (update.IssueVerify != old.IssueVerify)
			{
				var getter = new WcfVerificationGetter(info.DbConnection, null, null);
				WcfVerification oldValue = old.IssueVerify == null ? null : getter.GetByPrimaryKey(old.IssueVerify.Value);
				WcfVerification newValue = update.IssueVerify == null ? null : getter.GetByPrimaryKey(update.IssueVerify.Value);

				result.Add(IssueVerifyChanged(
					info.LogTime,
					info.EmployeeId,
					update.Id,
					oldValue == null ? EventLog.EMPTY_SYMBOL : oldValue.Name,
					newValue == null ? EventLog.EMPTY_SYMBOL : newValue.Name));
			}

			if (update.ReturnVerify != old.ReturnVerify)
			{
				var getter = new WcfVerificationGetter(info.DbConnection, null, null);
				WcfVerification oldValue = old.ReturnVerify == null ? null : getter.GetByPrimaryKey(old.ReturnVerify.Value);
				WcfVerification newValue = update.ReturnVerify == null ? null : getter.GetByPrimaryKey(update.ReturnVerify.Value);

				result.Add(ReturnVerifyChanged(
					info.LogTime,
					info.EmployeeId,
					update.Id,
					oldValue == null ? EventLog.EMPTY_SYMBOL : oldValue.Name,
					newValue == null ? EventLog.EMPTY_SYMBOL : newValue.Name));
			}

			if (update.DefaultTolerance != old.DefaultTolerance)
			{
				result.Add(DefaultToleranceChanged(
					info.LogTime,
					info.EmployeeId,
					update.Id,
					old.DefaultTolerance == null ? EventLog.EMPTY_SYMBOL : old.DefaultTolerance.Value.ToString(),
					update.DefaultTolerance == null ? EventLog.EMPTY_SYMBOL : update.DefaultTolerance.Value.ToString()));
			}

			// A tag change is logged as removal of the old tag then addition of the new one; null
			// and empty both mean no tag, so a change between them logs nothing.
			if (update.Tag != old.Tag)
			{
				//log tag add/remove
				if(!string.IsNullOrEmpty(old.Tag))
				{
					result.Add(MasterToolDeleted(info.LogTime, info.EmployeeId, update.Id, old.Tag));
				}
				if(!string.IsNullOrEmpty(update.Tag))
				{
					result.Add(MasterToolAdded(info.LogTime, info.EmployeeId, update.Id, update.Tag));
				}
			}

			if (update.RecordChildEvents != old.RecordChildEvents)
			{
				result.Add(RecordChildEventsChanged(info.LogTime, info.EmployeeId, update.Id, update.RecordChildEvents));
			}

			if (update.StatusOnTemplateMismatch != old.StatusOnTemplateMismatch)
			{
				result.Add(StatusOnKitMismatchChanged(info.LogTime, info.EmployeeId, update.Id, update.StatusOnTemplateMismatch));
			}

			result.AddRange(
				UserDefinedFieldChangeLogger.LogChanges(
					update.UserDefinedFields,
					old?.UserDefinedFields,
					info,
					ToolControlSystem.Enums.UserDefinedFieldTargets.MasterTool,
					update.Id,
					userDefinedFieldInfo));

			return result;
		}
	}
}
