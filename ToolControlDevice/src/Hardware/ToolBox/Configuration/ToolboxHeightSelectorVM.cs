/*
 * Overlay that lets the user step a total slot height up or down and returns it through a
 * callback, where null means cancel. The step commands keep the value between 1 and the maximum
 * given to the constructor.
 */
namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
	using System;
	using System.Windows.Input;
	using Common;
	using ToolControlGUI;
	using ToolControlGUI.Shared;
	using ToolControlSystem;

	public class ToolboxHeightSelectorVM : AbstractStandardDeviceOverlayVM
	{
		private readonly Action<int?> mCallback;

		public ToolboxHeightSelectorVM(int currentSlotTotalHeight, int standardSlotTotalHeight, int maxSlotTotalHeight, Action<int?> callback, IDisplayManagerInfo info)
			: base("*Toolbox Height Customizer", info)
		{
			mCallback = callback;
			StandardTotalSlotHeight = standardSlotTotalHeight;
			// The starting value is stored as given; only the step commands apply the range
			// limits.
			SelectedTotalSlotHeight = currentSlotTotalHeight;
			MaximumTotalSlotHeight = maxSlotTotalHeight;

			IncreaseCommand = new SimpleCommand
			{
				CanExecuteDelegate = x => this.IncreaseCommandCanExecute(),
				ExecuteDelegate = x => this.IncreaseCommandExecute()
			};
			DecreaseCommand = new SimpleCommand
			{
				CanExecuteDelegate = x => this.DecreaseCommandCanExecute(),
				ExecuteDelegate = x => this.DecreaseCommandExecute()
			};
		}

		public ICommand IncreaseCommand { get; }

		public ICommand DecreaseCommand { get; }

		private int mSelectedTotalSlotHeight;
		public int SelectedTotalSlotHeight
		{
			get
			{
				return mSelectedTotalSlotHeight;
			}

			set
			{
				mSelectedTotalSlotHeight = value;
				OnPropertyChanged("SelectedTotalSlotHeight");
			}
		}

		/// <summary>
		/// Exposed as a property; none of this class's commands read it.
		/// </summary>
		public int StandardTotalSlotHeight { get; }

		public int MaximumTotalSlotHeight { get; }

		protected override void CancelCommandExecute()
		{
			Log.Write("User input");
			OnFinished();

			if (mCallback != null)
			{
				mCallback(null);
			}
		}

		/// <summary>
		/// Finish is always available, so the current value is returned even when unchanged.
		/// </summary>
		protected override bool FinishCommandCanExecute()
		{
			return true;
		}

		protected override void FinishCommandExecute()
		{
			Log.Write("User input");
			OnFinished();

			if (mCallback != null)
			{
				mCallback(SelectedTotalSlotHeight);
			}
		}

		public bool IncreaseCommandCanExecute()
		{
			// With a maximum of 14, a value of 13 can rise to 14 and no further.
			return SelectedTotalSlotHeight < MaximumTotalSlotHeight;
		}

		public void IncreaseCommandExecute()
		{
			Log.Write("User input");
			SelectedTotalSlotHeight++;
		}

		public bool DecreaseCommandCanExecute()
		{
			// This command never takes the height below 1, so at least one slot remains.
			return SelectedTotalSlotHeight > 1;
		}

		public void DecreaseCommandExecute()
		{
			Log.Write("User input");
			SelectedTotalSlotHeight--;
		}
	}
}
