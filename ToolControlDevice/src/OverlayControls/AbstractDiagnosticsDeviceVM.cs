/*
 * Base view model for diagnostic overlays. The constructor publishes the instance as an overlay
 * request. ProcessActive blocks menu selection, cancel and finish while a test runs, and finish
 * also waits for Successful. Status messages are logged and shown newest first, with collection
 * changes marshalled to the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Common;
using ToolControlGUI.Shared;

namespace ToolControlDevice.OverlayControls
{
	public abstract class AbstractDiagnosticsDeviceVM : AbstractMenuVM
	{

		protected IDeviceInfo mInfo;
		public ObservableCollection<string> StatusMessages { get; } = new ObservableCollection<string>();
		bool mProcessActive = false;
		protected bool Successful = false;

		protected AbstractDiagnosticsDeviceVM(string title, IDeviceInfo info) : base(info, title)
		{
			mInfo = info;

			// Published from the base constructor, so subscribers receive the overlay before any
			// derived constructor body has run.
			mInfo.EventManager.GetEvent<ToolControlGUI.OverlayRequestEvent>().Publish(this);

		}
		public string TestInfo { get; private set; }
		protected void UpdateTestInfo()
		{
			TestInfo = "sn:" + mInfo.Device.SerialNumber
				+ "  sw:9.2.4.0  "
				+ DateTime.UtcNow.ToString("M/d/yyyy H:mm:ss") + " (UTC)";
			OnPropertyChanged("TestInfo");
		}	

		protected override bool MenuOptionSelectCommandCanExecute(IMenuButtonProvider option)
		{
			return !ProcessActive;
		}

		protected override bool CancelCommandCanExecute()
		{
			return !ProcessActive;
		}

		protected override bool FinishCommandCanExecute()
		{
			return !ProcessActive && Successful;
		}

		public bool ProcessActive
		{
			get { return mProcessActive; }
			set
			{
				mProcessActive = value;
				OnPropertyChanged("ProcessActive");
				// Makes WPF re-query CanExecute so the three gates above refresh; this runs on the
				// dispatcher because the setter may be called from a worker thread.
				Application.Current.Dispatcher.Invoke(() =>
				{
					CommandManager.InvalidateRequerySuggested();
				});
			}
		}

		protected void AddStatusMessage(string message)
		{
			Log.Write(message);
			// Queued asynchronously; inserting at index 0 keeps the latest message at the top.
			Application.Current.Dispatcher.BeginInvoke(new Action(() => { StatusMessages.Insert(0, message); }));
		}

		protected void ClearStatusMessages()
		{
			Application.Current.Dispatcher.Invoke(() => { StatusMessages.Clear(); });
		}
	}
}
