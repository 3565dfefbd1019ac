/*
 * Shows a waiting overlay while work runs, in one of two modes. In the asynchronous mode, Activate
 * starts the work on a background task: the display handler is used when the location constructor
 * was called, and exception logging otherwise. When that work ends, the overlay is finished and
 * either the success callback runs or the exception callback runs with a condition code. The
 * static synchronous helpers launch an overlay that has no work, run the work on the calling
 * thread, and always close the overlay with Skip.
 */
using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class PleaseWaitVM : AbstractOverlayVM
	{
		private readonly Action mTheWork;
		private readonly Action mSuccessCallback;
		private readonly Action<ConditionCodes> mExceptionCallback;
		private readonly ConditionLocations mConditionLocation;
		/// <summary>
		/// Set only by the location constructor, and read in Activate to choose display-handler
		/// routing.
		/// </summary>
		private readonly bool mUseDisplayHandler;

		private readonly Action mAfterCancelCallback;

		public string WaitMessage { get; }
		public override bool IsChanged { get; set; }

		/// <summary>
		/// This overload routes the work through the display handler for the given location instead
		/// of plain exception logging. With canCancel the user may close the overlay before the work
		/// is done; afterCancelCallback then runs.
		/// </summary>
		public PleaseWaitVM(Action theWork, string waitMessage, IDisplayManagerInfo info, ConditionLocations location, Action successAction = null,
			Action<ConditionCodes> exceptionAction = null, bool promptOnExit = true, bool canCancel = false, Action afterCancelCallback = null) : this(theWork, waitMessage, info, successAction, exceptionAction, promptOnExit)
		{
			mConditionLocation = location;
			mUseDisplayHandler = true;
			mAfterCancelCallback = afterCancelCallback;
			// Enabled only when canCancel is true; the other constructors leave CancelCommand
			// null.
			CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, location, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => canCancel,
				ExecuteDelegate = x => CancelCommandExecute()
			};
		}

		public ICommand CancelCommand { get; }

		private void CancelCommandExecute()
		{
			// The background work is not signalled here; when it ends, DoTheWork still calls
			// OnFinished and one of the callbacks.
			HardCancel(OverlayFinishTypes.Canceled);
			mAfterCancelCallback?.Invoke();
		}

		public PleaseWaitVM(Action theWork, string waitMessage, IDisplayManagerInfo info, Action successAction,
			Action<ConditionCodes> exceptionAction, bool promptOnExit = true) : base(info, HelpMenuKey.Undefined)
		{
			mTheWork = theWork;
			WaitMessage = waitMessage;
			mSuccessCallback = successAction;
			mExceptionCallback = exceptionAction;
			// The promptOnExit flag is stored in IsChanged.
			IsChanged = promptOnExit;
		}

		public static T PleaseWaitSynchronous<T>(string waitMessage, IDisplayManagerInfo info, Func<T> theWork)
		{
			// The lambda captures rc, so the work's result is available once the synchronous call
			// has returned.
			T rc = default(T);
			PleaseWaitSynchronous(waitMessage, info, () => {
				rc = theWork();
				return;
			});
			return rc;
		}

		public static void PleaseWaitSynchronous(string waitMessage, IDisplayManagerInfo info, Action theWork)
		{
			var pleaseWaitVM = new PleaseWaitVM(waitMessage, info);
			pleaseWaitVM.Launch();
			try
			{
				theWork();
			}
			finally
			{
				// Runs even if theWork throws; the exception then propagates to the caller after
				// the overlay closes.
				pleaseWaitVM.HardCancel(OverlayFinishTypes.Skip);
			}
		}

		private PleaseWaitVM(string waitMessage, IDisplayManagerInfo info) : base(info, HelpMenuKey.Undefined)
		{
			WaitMessage = waitMessage;
		}

		public override void Activate()
		{
			base.Activate();
			// The private constructor leaves mTheWork null, so overlays from the synchronous
			// helpers do nothing extra on activation.
			if (mTheWork == null)
				return;
			if (mUseDisplayHandler)
				ThreadHelper.BackgroundTaskWithDisplayHandler(mConditionLocation, Info, DoTheWork, null);
			else
				ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(DoTheWork);
			return;
			void DoTheWork()
			{
				ConditionCodes condition = ConditionCodes.Success;
				try
				{
					mTheWork();
				}
				catch (ToolControlException ex)
				{
					condition = ex.Condition.Condition;
					// The condition is recorded before rethrowing so the finally block can pick
					// the callback, while the background helper still receives the exception.
					throw;
				}
				catch (Exception)
				{
					condition = ConditionCodes.UndefinedError;
					throw;
				}
				finally
				{
					// Runs on both success and failure: a ToolControlException passes its own
					// condition to mExceptionCallback, and any other exception passes
					// UndefinedError.
					OnFinished();
					if (condition == ConditionCodes.Success)
						mSuccessCallback?.Invoke();
					else
						mExceptionCallback?.Invoke(condition);
				}
			}
		}
	}
}
