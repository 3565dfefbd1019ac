using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools {
	/// <summary>
	/// Interaction logic for ColorTagEditOverlayView.xaml
	/// </summary>
	public partial class ColorTagEditOverlayView : UserControl {

		private ColorTagEditOverlayVM mVm;

		private ColorTagEditOverlayVM Vm
		{
			get {
				if (mVm == null) {
					// The DataContext is cached on first use and released on unload, so a
					// DataContext change is only seen after the control reloads.
					mVm = DataContext as ColorTagEditOverlayVM;
				}
				return mVm;
			}
		} //Vm

		public ColorTagEditOverlayView()
		{
			InitializeComponent();
		} //ColorTagEditOverlayView ()

		/// <summary>
		/// handle key inputs
		/// </summary>
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Every key is marked handled, including ones that are ignored, so the items control
			// never acts on them.
			e.Handled = true;//disables default key functionality of listbox navigation

			// D0-D9: the digit keys select a color
			if (e.Key >= Key.D0 && e.Key <= Key.D9) {
				// Digit keys map to the enum values 0 to 9. SendColorToVM drops any digit that is
				// not a defined TagColors value.
				SendColorToVM(e.Key - Key.D0);
				return;
			} //if

			//the numbers on the number pad have their own key range
			if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) {
				SendColorToVM(e.Key - Key.NumPad0);
				return;
			} //if

			//Decide what to do for the rest of the available keys
			if (e.Key == Key.Delete || e.Key == Key.Back) {
				SendDeleteToVM();
			} else if (e.Key == Key.Return) {
				SendFinishToVM();
			} else if (e.Key == Key.Escape) {
				SendCancelToVM();
			} //if
		} //OnPreviewKeyDown ()

		/// <summary>
		/// send delete to vm
		/// </summary>
		private void SendDeleteToVM()
		{
			//common checks
			if (Vm == null
				|| Vm.EraseLastColorCommand == null
					|| !Vm.EraseLastColorCommand.CanExecute(null) ){
				return ;
			} //if

			//common execution
			Vm.EraseLastColorCommand.Execute(null);
		} //SendDeleteToVM ()

		/// <summary>
		/// send color to vm
		/// </summary>
		/// <param name="color">The color we want to use</param>
		private void SendColorToVM(int color)
		{
			//common checks
			if (Vm == null
				|| Vm.SelectNextColorCommand == null
					|| !Vm.SelectNextColorCommand.CanExecute(null)
					|| !Enum.IsDefined(typeof(TagColors), color)) {
				return ;
			} //if

			//common execution
			Vm.SelectNextColorCommand.Execute(color);
		} //SendColorToVM ()

		/// <summary>
		/// Send finish to viewmodel
		/// </summary>
		private void SendFinishToVM()
		{
			//common checks
			if (Vm == null
				|| Vm.FinishCommand == null
				|| !Vm.FinishCommand.CanExecute(null)) {
				return;
			}

			//common execution
			Vm.FinishCommand.Execute(null);
		} //SendFinishToVM ()

		/// <summary>
		/// Send cancel key to viewmodel
		/// </summary>
		private void SendCancelToVM()
		{
			//common checks
			if (Vm == null
				|| Vm.CancelCommand == null
				|| !Vm.CancelCommand.CanExecute(null)) {
				return;
			}

			//common execution
			Vm.CancelCommand.Execute(null);
		} //SendCancelToVM ()

		/// <summary>
		/// Put focus on listbox when the view is displayied
		/// </summary>
		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			ColorListControl.Focus();
		} //OnControlLoaded ()

		/// <summary>
		/// Release the Vm when it is no longer needed
		/// </summary>
		private void OnControlUnloaded(object sender, RoutedEventArgs e)
		{
			mVm = null;
		} //OnControlUnloaded ()
	} //ColorTagEditOverlayView
} //ToolControlGUI.Tools
