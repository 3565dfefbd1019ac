/*
 * Applies one personal-tool change as an add, update or delete, and hands the before and after
 * state to the change logger. ManageUpdate loads the stored row into mPrevious before changing
 * anything, so GetPreviousInfo and LogChanges only see the earlier state if they are called after
 * it. Validate checks deletes against the database and hands other updates to the tool validator.
 */
using System.Collections.Generic;
using System.Text;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
	public class PersonalToolUpdater : IDbUpdateManager
	{
		private readonly WcfPersonalTool mUpdate;
		private readonly bool mIsDeleting;
		private WcfPersonalTool mPrevious;

		public PersonalToolUpdater(WcfPersonalTool update, bool isDeleting)
		{
			mUpdate = update;
			mIsDeleting = isDeleting;
		}

		public ConditionLocations ConditionLocation => ConditionLocations.PERSONAL_TOOL;

		/// <summary>
		/// Each read builds a fresh empty list, so anything added through this property is not
		/// kept.
		/// </summary>
		public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();

		public string GetPreviousInfo()
		{
			return mPrevious?.LogInfo() ?? "(Empty)";
		}

		public string GetUpdateInfo()
		{
			if (mUpdate == null)
			{
				return "(Empty)";
			}

			var b = new StringBuilder();
			// The delete flag is written ahead of the tool data so the logged text shows which
			// operation was requested.
			b.AppendLine($"{nameof(mIsDeleting)} = {mIsDeleting}");
			b.Append(mUpdate.LogInfo());

			return b.ToString();
		}

		public string GetUpdateType()
		{
			return "PersonalToolUpdater";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			return PersonalToolChangeLogger.LogChanges(mUpdate, mIsDeleting, mPrevious, logInfo);
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			var personalToolsDatabase = new PersonalToolsDb(logInfo.DbConnection);
			// An Id of zero or less skips the lookup and leaves mPrevious null, so such a tool
			// always takes the Add branch below.
			mPrevious = mUpdate.Id > 0 ? personalToolsDatabase.GetById(mUpdate.Id) : null;

			// A delete returns right after removing the row, but mPrevious has already been loaded
			// so the change logger can record what was removed.
			if (mIsDeleting)
			{
				personalToolsDatabase.Delete(mUpdate);
				return;
			}

			if (mPrevious == null)
			{
				personalToolsDatabase.Add(mUpdate);
			}
			else
			{
				personalToolsDatabase.Update(mUpdate);
			}
		}

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			if (mIsDeleting)
			{
				if (new PersonalToolsDb(logInfo.DbConnection).GetById(mUpdate.Id) == null)
				{
					return new List<ValidationError> { new ValidationError(mUpdate.Id, ValidationErrorTypes.NotFound, FieldTypes.PersonalToolId, mUpdate.Id.ToString()) };
				}

				// A tool still referenced by a tool-in-process record cannot be deleted; the error
				// carries that process's Id as its value.
				WcfToolInProcess processForTool = new WcfToolInProcessGetter(logInfo.DbConnection).GetByPersonalToolId(mUpdate.Id);

				if (processForTool != null)
				{
					return new List<ValidationError> { new ValidationError(mUpdate.Id, ValidationErrorTypes.InUse, FieldTypes.ToolId, processForTool.Id.ToString(), ToolControlSystem.LocalizedText.GUIStrings.PersonalToolCantDeleteInProcess) };
				}

				return new List<ValidationError>();
			}

			return WcfPersonalToolValidator.Validate(mUpdate);
		}
	}
}
