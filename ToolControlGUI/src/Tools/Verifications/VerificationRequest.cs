/*
 * Tracks tool verification through flags in each tool's VerificationInfo. Issue and return
 * transitions set the BeingIssued/IssueNeeded flags or their return counterparts. A response then
 * marks the matching verification as Verified or Declined. UpdateVerificationStatus keeps the
 * tool's NeedsVerification status in step with those flags. GetVerificationRequests chooses
 * candidate tools for each verification type and wraps each one in a VerificationRequest. That
 * request resolves its verification id from the master tool and records the answer, so later
 * requests for the same tool and verification can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Data.Common;
using Microsoft.Practices.Composite.Events;
using ToolControlSystem.Interfaces;
using ToolControlDatabase;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.StatusTypes;

namespace ToolControlGUI.Tools.Verifications
{
	public static class ToolVerificationExtensionMethods
	{
		/// <summary>
		/// Requests come out grouped by verification type in list order, so a tool that qualifies
		/// for two types yields two requests. An unlisted type throws inside ToList, but only if
		/// there is at least one tool to test.
		/// </summary>
		public static List<VerificationRequest> GetVerificationRequests(this IEnumerable<ToolDisplay> tools, List<VerificationType> verificationTypes, int? employeeId)
		{
			return verificationTypes.SelectMany(vt =>
				tools.Where(t =>
				{
					switch (vt)
					{
						case VerificationType.Preverify_Return:
							return t.IsVerificationPreverifyReturnCandidate(employeeId);
						case VerificationType.PreviouslyDeclined_Issue:
							return t.IsVerificationPreviouslyDeclinedIssueCandidate(employeeId);
						case VerificationType.PreviouslyDeclined_Return:
							return t.IsVerificationPreviouslyDeclinedReturnCandidate(employeeId);
						case VerificationType.BeingIssued:
							return t.IsVerificationBeingIssuedCandidate();
						case VerificationType.BeingReturned:
							return t.IsVerificationBeingReturnedCandidate();
						default:
							throw new NotImplementedException(vt.ToString());
					}
				}).Select(t => new VerificationRequest(t, vt))).ToList();
		}

		public static void PlayAudioPrompt(this WcfVerification verification, IDisplayManagerInfo info)
		{
			info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(default(SoundFiles), verification.CustomText.ToString(), SoundInfo.PlayOptions.Once));
		}

		/// <summary>
		/// Needs a known employee who holds the tool, a tool not managed out of box, and a master
		/// tool that defines a return verification.
		/// </summary>
		public static bool IsVerificationPreverifyReturnCandidate(this ToolDisplay tool, int? employeeId)
		{
			return employeeId.HasValue
				&& !tool.IsManagedOutOfBox
				&& tool.MasterTool.ReturnVerify.HasValue
				&& tool.IsIssuedForEmployee(employeeId);
		}

		/// <summary>
		/// With no employee id, both trailing clauses pass and the flags decide. With an id, a
		/// missing NeedsVerification status makes the comparison false, so the tool must be issued
		/// for that employee and also be either issued or have that status owned by the employee.
		/// </summary>
		public static bool IsVerificationPreviouslyDeclinedIssueCandidate(this ToolDisplay tool, int? employeeId)
		{
			return tool.VerificationInfo.IsIssueVerificationNeeded()
				&& !tool.IsManagedOutOfBox
				&& tool.VerificationInfo.HasFlag(VerificationStatusInfo.PreviouslyDeclinedIssue)
				&& (tool.IsIssued
					|| tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.EmployeeID == employeeId
					|| !employeeId.HasValue)
				&& (!employeeId.HasValue || tool.IsIssuedForEmployee(employeeId));
		}

		/// <summary>
		/// Same rule as the issue case, applied to the return flags.
		/// </summary>
		public static bool IsVerificationPreviouslyDeclinedReturnCandidate(this ToolDisplay tool, int? employeeId)
		{
			return tool.VerificationInfo.IsReturnVerificationNeeded()
				&& !tool.IsManagedOutOfBox
				&& tool.VerificationInfo.HasFlag(VerificationStatusInfo.PreviouslyDeclinedReturn)
				&& (tool.IsIssued
					|| tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.ToolStatus.EmployeeID == employeeId
					|| !employeeId.HasValue)
				&& (!employeeId.HasValue || tool.IsIssuedForEmployee(employeeId));
		}

		/// <summary>
		/// Employee and out-of-box state play no part here; only the flags count.
		/// </summary>
		public static bool IsVerificationBeingIssuedCandidate(this ToolDisplay tool)
		{
			return tool.VerificationInfo.IsIssueVerificationNeeded()
				&& tool.VerificationInfo.HasFlag(VerificationStatusInfo.BeingIssued);
		}

		public static bool IsVerificationBeingReturnedCandidate(this ToolDisplay tool)
		{
			return tool.VerificationInfo.IsReturnVerificationNeeded()
				&& tool.VerificationInfo.HasFlag(VerificationStatusInfo.BeingReturned);
		}

		/// <summary>
		/// A true result with a null id still completes any direction whose master verify id is
		/// also null, since null == null. False records a decline only when an id exists, and null
		/// records nothing. The status is resynced in every case.
		/// </summary>
		public static void UpdateVerificationAfterResponse(this ToolDisplay tool, bool? result, WcfEmployee responsibleEmployee, int? verificationPerformedId)
		{
			if(result == true)
			{
				tool.VerificationCompleted(verificationPerformedId);
			}
			else if(result == false && verificationPerformedId.HasValue)
			{
				tool.VerificationDeclined(verificationPerformedId);
			}

			tool.UpdateVerificationStatus(responsibleEmployee);
		}

		/// <summary>
		/// Creates the NeedsVerification status when none exists, or reactivates the existing one.
		/// Either way the whole flag set, cast to int, becomes its info. When no verification is
		/// needed, any existing status is cleared.
		/// </summary>
		public static void UpdateVerificationStatus(this ToolDisplay tool, WcfEmployee responsibleEmployee)
		{
			var verificationStatus = tool.GetToolStatusDisplay(ToolStatuses.NeedsVerification);
			if(tool.VerificationInfo.IsVerificationNeeded())
			{
				if(verificationStatus == null)
				{
					tool.ActivateStatus(ToolStatuses.NeedsVerification, responsibleEmployee, (int)tool.VerificationInfo, StatusLogReasons.Normal);
				}
				else
				{
					verificationStatus.Reactivate();
					// On reactivation the full flag set is stored as the status info, as on
					// first activation.
					verificationStatus.ToolStatus.Info = (int)tool.VerificationInfo;
				}
			}
			else
			{
				verificationStatus?.Clear();
			}
		}

		/// <summary>
		/// Walks up the ParentToolID links and returns true at the first ancestor with an issued
		/// quantity above zero. The tool that toolGetter returns for a parent id is dereferenced.
		/// </summary>
		private static bool WasAncestorIssuedWhenCreated(this ToolDisplay tool, Func<int, ToolDisplay> toolGetter)
		{
			if(tool.ToolInfo.ParentToolID != null)
			{
				var parentTool = toolGetter(tool.ToolInfo.ParentToolID.Value);
				return parentTool.IssuedTool?.IssuedTool.Quantity > 0 || parentTool.WasAncestorIssuedWhenCreated(toolGetter);
			}
			return false;
		}

		/// <summary>
		/// A beingIssued of true means issue and false means return; null matches neither branch. A
		/// kit member being issued is skipped only when toolGetter is given and an ancestor was
		/// issued.
		/// </summary>
		public static void IssuedStateChange(ToolDisplay tool, bool? beingIssued, IDisplayManagerInfo info, bool silentMode, Func<int, ToolDisplay> toolGetter = null)
		{
			if(tool.IsInKit && toolGetter != null)
			{
				if(beingIssued == true
					&& tool.WasAncestorIssuedWhenCreated(toolGetter))
				{
					return;
				}
			}

			int? verificationId = null;
			bool alertSoundAction = false;

			if(tool.MasterTool.IssueVerify.HasValue && beingIssued == true)
			{
				tool.VerificationUpdate_ToolIssued();

				verificationId = tool.MasterTool.IssueVerify;
				// The prompt is wanted only if this issue has been neither declined nor verified.
				alertSoundAction = !tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueDeclined)
					&& !tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueVerified);
			}
			else if(tool.MasterTool.ReturnVerify.HasValue && beingIssued == false)
			{
				tool.VerificationUpdate_ToolReturned();

				verificationId = tool.MasterTool.ReturnVerify;
				alertSoundAction = !tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnDeclined)
					&& !tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnVerified);
			}
			else
			{
				// Reached when beingIssued is null or the master tool has no verification for that
				// direction; both in-progress flags are then cleared.
				tool.VerificationUpdate_ToolIssuedCancelled();
				tool.VerificationUpdate_ToolReturnCancelled();
			}

			if(verificationId.HasValue)
			{
				tool.UpdateVerificationStatus(info.CurrentEmployee);

				if(alertSoundAction && !silentMode)
				{
					using(var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
					{
						dbConnection.Open();
						var wcfVerification = new WcfVerificationGetter(dbConnection).GetByPrimaryKey(verificationId.Value);
						// A missing verification record ends the method with no prompt.
						if(wcfVerification == null)
						{
							return;
						}
						wcfVerification.PlayAudioPrompt(info);
					}
				}
			}
		}

		/// <summary>
		/// Once IssueVerified is set, issuing again does not reopen the issue verification.
		/// </summary>
		public static void VerificationUpdate_ToolIssued(this ToolDisplay tool)
		{
			if(tool.MasterTool.IssueVerify.HasValue && !tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueVerified))
			{
				tool.InfoFlagSet(VerificationStatusInfo.IssueNeeded | VerificationStatusInfo.BeingIssued);
			}
		}

		/// <summary>
		/// IssueNeeded is kept only while an earlier issue decline remains unverified.
		/// </summary>
		public static void VerificationUpdate_ToolIssuedCancelled(this ToolDisplay tool)
		{
			tool.InfoFlagClear(VerificationStatusInfo.BeingIssued);
			if(tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueVerified) || !tool.VerificationInfo.HasFlag(VerificationStatusInfo.PreviouslyDeclinedIssue))
			{
				tool.InfoFlagClear(VerificationStatusInfo.IssueNeeded);
			}
		}

		public static void VerificationUpdate_ToolReturned(this ToolDisplay tool)
		{
			if(tool.MasterTool.ReturnVerify.HasValue && !tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnVerified))
			{
				tool.InfoFlagSet(VerificationStatusInfo.ReturnNeeded | VerificationStatusInfo.BeingReturned);
			}
		}

		public static void VerificationUpdate_ToolReturnCancelled(this ToolDisplay tool)
		{
			tool.InfoFlagClear(VerificationStatusInfo.BeingReturned);
			if(tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnVerified) || !tool.VerificationInfo.HasFlag(VerificationStatusInfo.PreviouslyDeclinedReturn))
			{
				tool.InfoFlagClear(VerificationStatusInfo.ReturnNeeded);
			}
		}

		/// <summary>
		/// Both ids are compared, so when a master tool uses one id for issue and return, a single
		/// completion settles both directions.
		/// </summary>
		public static void VerificationCompleted(this ToolDisplay tool, int? verificationId)
		{
			if(tool.MasterTool.IssueVerify == verificationId)
			{
				tool.InfoFlagSet(VerificationStatusInfo.IssueVerified);
				tool.InfoFlagClear(VerificationStatusInfo.IssueDeclined | VerificationStatusInfo.IssueNeeded);
			}
			if(tool.MasterTool.ReturnVerify == verificationId)
			{
				tool.InfoFlagSet(VerificationStatusInfo.ReturnVerified);
				tool.InfoFlagClear(VerificationStatusInfo.ReturnDeclined | VerificationStatusInfo.ReturnNeeded);
			}
		}

		/// <summary>
		/// A decline is recorded only for a direction whose Needed flag is set and whose id
		/// matches.
		/// </summary>
		public static void VerificationDeclined(this ToolDisplay tool, int? verificationId)
		{
			if(verificationId.HasValue)
			{
				if(tool.VerificationInfo.HasFlag(VerificationStatusInfo.IssueNeeded) && tool.MasterTool.IssueVerify == verificationId)
				{
					tool.InfoFlagSet(VerificationStatusInfo.IssueDeclined);
				}
				if(tool.VerificationInfo.HasFlag(VerificationStatusInfo.ReturnNeeded) && tool.MasterTool.ReturnVerify == verificationId)
				{
					tool.InfoFlagSet(VerificationStatusInfo.ReturnDeclined);
				}
			}
		}

		private static void InfoFlagSet(this ToolDisplay tool, VerificationStatusInfo flag)
		{
			tool.VerificationInfo = tool.VerificationInfo | flag;
		}
		/// <summary>
		/// For example, passing IssueDeclined | IssueNeeded removes both bits in one assignment and
		/// leaves the others as they were.
		/// </summary>
		private static void InfoFlagClear(this ToolDisplay tool, VerificationStatusInfo flag)
		{
			tool.VerificationInfo = tool.VerificationInfo & ~flag;
		}
	}

	public static class VerificationTypeExtensionMethods
	{
		/// <summary>
		/// Any VerificationType not listed here throws.
		/// </summary>
		public static bool IsPreviouslyDeclined(this VerificationType verfificationType)
		{
			switch(verfificationType)
			{
				case VerificationType.PreviouslyDeclined_Issue:
				case VerificationType.PreviouslyDeclined_Return:
					return true;

				case VerificationType.Preverify_Return:
				case VerificationType.BeingIssued:
				case VerificationType.BeingReturned:
					return false;
			}
			throw new NotImplementedException(verfificationType.ToString());
		}
	}

	/// <summary>
	/// Built from just a tool id, a request has a null Tool until LoadTool runs; VerificationId and
	/// both Is…Verification methods throw until then.
	/// </summary>
	public class VerificationRequest
	{
		/// <summary>
		/// Set by UpdateToolWithResult; WasPreviouslyHandled matches only requests where this is
		/// true.
		/// </summary>
		internal bool mHandled;

		public int ToolId { get; }
		public ToolDisplay Tool { get; private set; }
		public VerificationType RequestType { get; }
		public bool? Verified { get; private set; }
		/// <summary>
		/// Issue-type requests use IssueVerify. Return-type requests, Preverify_Return included,
		/// use ReturnVerify. Either value may be null.
		/// </summary>
		public int? VerificationId
		{
			get
			{
				if(Tool == null)
				{
					throw new NullReferenceException("Tool is not yet initialized");
				}
				switch(RequestType)
				{
					case VerificationType.BeingIssued:
					case VerificationType.PreviouslyDeclined_Issue:
						return Tool.MasterTool.IssueVerify;
					case VerificationType.Preverify_Return:
					case VerificationType.BeingReturned:
					case VerificationType.PreviouslyDeclined_Return:
						return Tool.MasterTool.ReturnVerify;

					default:
						throw new NotImplementedException(RequestType.ToString());
				}
			}
		}

		/// <summary>
		/// A return request also passes when its ReturnVerify equals IssueVerify and an issue
		/// verification is pending.
		/// </summary>
		public bool IsIssueVerification()
		{
			if(Tool == null)
			{
				throw new NullReferenceException("Tool is not yet initialized");
			}
			return VerificationId != null
				&& Tool.VerificationInfo.IsIssueVerificationNeeded()
				&& Tool.MasterTool.IssueVerify == VerificationId;
		}

		/// <summary>
		/// Also accepts a tool that only qualifies for pre-verifying its return, where no return
		/// verification has been flagged as needed yet.
		/// </summary>
		public bool IsReturnVerification(int? employeeId)
		{
			if(Tool == null)
			{
				throw new NullReferenceException("Tool is not yet initialized");
			}
			return VerificationId != null
				&& (Tool.VerificationInfo.IsReturnVerificationNeeded() || Tool.IsVerificationPreverifyReturnCandidate(employeeId))
				&& Tool.MasterTool.ReturnVerify == VerificationId;
		}

		public VerificationRequest(int toolId, VerificationType requestType)
		{
			ToolId = toolId;
			RequestType = requestType;
		}

		public VerificationRequest(ToolDisplay tool, VerificationType requestType)
		{
			Tool = tool;
			ToolId = tool.Id;
			RequestType = requestType;
		}

		/// <summary>
		/// Loading a BeingIssued or BeingReturned request also applies that transition to the
		/// tool's flags.
		/// </summary>
		public void LoadTool(ToolDisplay tool)
		{
			if(tool.Id != ToolId)
			{
				throw new ArgumentException("ID of tool does not match preloaded toolID");
			}
			Tool = tool;

			if(RequestType == VerificationType.BeingIssued)
			{
				Tool.VerificationUpdate_ToolIssued();
			}
			else if(RequestType == VerificationType.BeingReturned)
			{
				Tool.VerificationUpdate_ToolReturned();
			}
		}

		/// <summary>
		/// Tool must already be loaded, because VerificationId reads it.
		/// </summary>
		public void UpdateToolWithResult(bool? verified, WcfEmployee respEmp)
		{
			Verified = verified;
			mHandled = true;
			Tool.UpdateVerificationAfterResponse(verified, respEmp, VerificationId);
		}

		/// <summary>
		/// Matches on tool id and verification id; this request counts too if it is in the list and
		/// handled. previousResult is null when nothing matches.
		/// </summary>
		public bool WasPreviouslyHandled(List<VerificationRequest> otherRequests, out bool? previousResult)
		{
			var request = otherRequests.FirstOrDefault(r => r.mHandled && r.ToolId == ToolId && r.VerificationId == VerificationId);
			previousResult = request?.Verified;
			return request != null;
		}
	}
}
