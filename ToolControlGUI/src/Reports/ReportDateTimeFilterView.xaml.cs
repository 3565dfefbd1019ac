/*
 * Pushes the days, hours and minutes text boxes to their bound source when the user presses
 * Return. The constructor caches each box's Text binding expression, and the key-up handler picks
 * the cached one by the sender's name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.Reports
{
    /// <summary>
    /// Interaction logic for ReportDateTimeFilterView.xaml
    /// </summary>
    public partial class ReportDateTimeFilterView: UserControl
    {
		#region data members
		private BindingExpression mDaysBinding;
		private BindingExpression mHoursBinding;
		private BindingExpression mMinutesBinding;
		#endregion

		#region constructor
		public ReportDateTimeFilterView()
		{
			InitializeComponent();

			// These are read after InitializeComponent because the text boxes and their bindings
			// exist only once the XAML has loaded.
			mDaysBinding = DaysValue.GetBindingExpression( TextBox.TextProperty );
			mHoursBinding = HoursValue.GetBindingExpression( TextBox.TextProperty );
			mMinutesBinding = MinutesValue.GetBindingExpression( TextBox.TextProperty );
		}
		#endregion

		#region event handlers
		// this allows for manual update of the binding without update of RelativeToNow
		private void OnKeyUp( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Return )
			{
				// A sender whose name matches none of the three boxes is ignored.
				switch ( ( sender as TextBox ).Name )
				{
					case nameof( DaysValue ):
						mDaysBinding.UpdateSource();
						break;
					case nameof( HoursValue ):
						mHoursBinding.UpdateSource();
						break;
					case nameof( MinutesValue ):
						mMinutesBinding.UpdateSource();
						break;
				}
			}
		}
		#endregion
	}
}
