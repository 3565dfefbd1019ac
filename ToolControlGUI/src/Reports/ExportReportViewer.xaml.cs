/*
 * Extends the ActiveReports WPF viewer with a bindable ReportExportCommand dependency property, so
 * an export ICommand can be assigned from XAML or a binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.ActiveReports.Viewer.Wpf;

namespace ToolControlGUI.Reports
{
	public partial class ExportReportViewer: Viewer
	{
		public ExportReportViewer(): 
		  base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The default is null, so no command is set until one is assigned or bound.
		/// </summary>
		public static readonly DependencyProperty ReportExportCommandProperty = DependencyProperty.Register( "ReportExportCommand", typeof( ICommand ), typeof( ExportReportViewer ), new PropertyMetadata( null ) );

		public ICommand ReportExportCommand
		{
			get { return ( ICommand )GetValue( ReportExportCommandProperty ); }
			set { SetValue( ReportExportCommandProperty, value ); }
		}
	}
}
