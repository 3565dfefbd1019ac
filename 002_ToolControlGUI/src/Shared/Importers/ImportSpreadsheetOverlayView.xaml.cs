using System.Windows.Controls;

namespace ToolControlGUI.Shared.Importers
{
    /// <summary>
    /// Interaction logic for ImportSpreadsheetOverlayView.xaml
    /// </summary>
    public partial class ImportSpreadsheetOverlayView : UserControl
    {
        public ImportSpreadsheetOverlayView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebinds each generated column with an indexer path in brackets so headers holding dots
        /// or other path characters do not break the binding.
        /// </summary>
        private void AutoGenerateColumnHandler(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Column = new DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("[" + e.Column.Header?.ToString() + "]"),
                Header = e.Column.Header
            };
        }
    }
}
