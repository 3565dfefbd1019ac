using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Reports
{
	/// <summary>
	/// The view for choosing filter options from a combo box web.
	/// This is different from a dropdown box in that we can have multiple selections.
	/// </summary>
	public partial class ReportComboBoxFilterView: UserControl
	{
		#region data members
		private System.Windows.Threading.DispatcherTimer mFilterDelayTimer;
		#endregion

		#region constructor
		public ReportComboBoxFilterView()
		{
			InitializeComponent();

			mFilterDelayTimer = new System.Windows.Threading.DispatcherTimer();
			mFilterDelayTimer.Interval = TimeSpan.FromSeconds( 0.5 );
		}
		#endregion

		// this allows us to show the popup once the filterbox has focus and keep it open until the component is completely switched away
		private void OnFilterBoxGotFocus( object sender, RoutedEventArgs e )
		{
			// Starts the close check only when the pointer is over neither the box nor the list,
			// so focus from a click keeps the popup open.
			if ( !PotentialFilters.IsMouseOver && !FilterBox.IsMouseOver )
			{
				// Each call adds another Tick handler; the expiry handler removes only one, so
				// repeated entries before expiry leave extra subscriptions.
				mFilterDelayTimer.Tick += OnFilterDelayTimerExpired;
				mFilterDelayTimer.Start();
			}
			if ( !FilterPopUp.IsOpen ) // make sure popup is open
			{
				FilterPopUp.IsOpen = true;
			}
		}

		private void OnMoveAway( object sender, RoutedEventArgs e )
		{
			// Closing waits half a second so moving the pointer from the box into the popup list
			// does not close it.
			mFilterDelayTimer.Tick += OnFilterDelayTimerExpired;
			mFilterDelayTimer.Start();
		}

		private void OnFilterDelayTimerExpired( object sender, EventArgs e )
		{
			mFilterDelayTimer.Stop();
			mFilterDelayTimer.Tick -= OnFilterDelayTimerExpired;
			// Closes only if the pointer is still off both controls when the delay ends.
			if ( !PotentialFilters.IsMouseOver && !FilterBox.IsMouseOver )
			{
				FilterPopUp.IsOpen = false;
			}
		}
	}
}
