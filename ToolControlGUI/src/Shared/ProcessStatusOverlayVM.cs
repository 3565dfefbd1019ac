/*
 * Shows live status text from a provider while it runs. The constructor subscribes to
 * StatusUpdated and Finished, and Activate starts the provider on the thread pool. Each status
 * update sets CurrentStatus and raises a change notification; on Finished the handlers are
 * detached before the base finish.
 */
using System.Threading.Tasks;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class ProcessStatusOverlayVM : AbstractOverlayVM
	{
		private readonly IStatusOverlayProvider mProcess;
		private string mCurrentStatus = string.Empty;

		public ProcessStatusOverlayVM(IStatusOverlayProvider process, string titleString, IDisplayManagerInfo info) : base(info, HelpMenuKey.Undefined)
		{
			mProcess = process;
			mProcess.StatusUpdated += OnStatusUpdated;
			mProcess.Finished += OnProcessFinished;
			TitleString = titleString;
		}

		public string TitleString { get; }

		public override void Activate()
		{
			Task.Run(() => {
				mProcess.Start();
			});
		}

		public string CurrentStatus
		{
			get => mCurrentStatus;
			set { mCurrentStatus = value; OnPropertyChanged(nameof(CurrentStatus)); }
		}

		private void OnStatusUpdated(string status) => CurrentStatus = status;

		private void OnProcessFinished() => OnFinished();

		protected override void OnFinished()
		{
			// Unsubscribes first so that later provider events no longer reach a finished overlay.
			Dispose();
			base.OnFinished();
		}

		private void Dispose()
		{
			mProcess.StatusUpdated -= OnStatusUpdated;
			mProcess.Finished -= OnProcessFinished;
		}
	}
}
