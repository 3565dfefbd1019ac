/*
 * Shows placeholder help text that names the requested key, with an always-enabled cancel command
 * that only closes the overlay; the id is used for that text alone, and the base receives
 * Undefined.
 */
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class HelpOverlayVM : AbstractOverlayVM
	{
		public HelpOverlayVM(IDisplayManagerInfo info, HelpMenuKey id) : base(info, HelpMenuKey.Undefined)
		{
			CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HelpOverlay_Cancel, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelCommandExecute()
			};
			UserInstructions = "To do : implement help menu for " + id.ToString();
		}

		public string UserInstructions { get; }

		public ICommand CancelCommand { get; }

		private void CancelCommandExecute()
		{
			OnFinished();
		}
	}
}
