/*
 * Shows a fixed palette of fifteen WPF brushes for choosing a background color, and reports the
 * choice through a callback. The view binds to ColorList and SelectedBrush. SelectCommand is
 * enabled only once a brush is selected, while CancelCommand is always enabled. Both commands
 * close the overlay through OnFinished before invoking the callback, passing the chosen brush on
 * select and null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class ColorPickerOverlayVM : AbstractOverlayVM
	{
		private Brush mSelectedBrush;
		private readonly Action<Brush> mCallback;

		public ColorPickerOverlayVM(IDisplayManagerInfo info, Action<Brush> callback) : base(info, HelpMenuKey.Undefined)
		{
			mCallback = callback;
			ColorList = new List<Brush>
			{
				Brushes.Red,
				Brushes.Orange,
				Brushes.Black,
				Brushes.Cyan,
				Brushes.ForestGreen,
				Brushes.Bisque,
				Brushes.DarkGray,
				Brushes.Goldenrod,
				Brushes.MediumSlateBlue,
				Brushes.Purple,
				Brushes.Yellow,
				Brushes.Brown,
				Brushes.HotPink,
				Brushes.Chartreuse,
				Brushes.RoyalBlue
			};
			// Select is enabled only while SelectedBrush is non-null, so in normal use a null
			// reaching the callback means the user canceled.
			SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ColorPickerOverlay_Select, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => SelectedBrush != null,
				ExecuteDelegate = x => SelectExecute()
			};
			CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ColorPickerOverlay_Cancel, HandlerType.DisplayOverlay_Background)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelExecute()
			};
		}

		public string UserPrompt => ToolControlSystem.LocalizedText.GUIStrings.SelectNewValue + ": " + ToolControlSystem.LocalizedText.GUIStrings.Background;

		public Brush SelectedBrush
		{
			get => mSelectedBrush;
			set
			{
				mSelectedBrush = value;
				OnPropertyChanged(nameof(SelectedBrush));
			}
		}

		public List<Brush> ColorList { get; }

		public ICommand SelectCommand { get; }

		public ICommand CancelCommand { get; }

		private void SelectExecute()
		{
			// The overlay is finished before the callback runs, so the callback sees it already
			// closed.
			OnFinished();
			mCallback?.Invoke(mSelectedBrush);
		}

		private void CancelExecute()
		{
			OnFinished();
			mCallback?.Invoke(null);
		}
	}
}
