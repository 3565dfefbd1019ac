using System.Windows.Controls;
using ToolControlSystem.DisplayClasses;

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

        private void AutoGenerateColumnHandler(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Putting the column name in brackets binds through the row's indexer, so header text
            // a plain property path would parse, such as a dot, still resolves to its column.
            e.Column = new DataGridTextColumn()
            {
                Binding = new System.Windows.Data.Binding("[" + e.Column.Header?.ToString() + "]"),
                Header = e.Column.Header
            };
        }

        /// <summary>
        /// Hands the column's index and the field chosen for it to HeaderChoiceChangeCommand.
        /// </summary>
        private void OnHeaderChoiceChanged(object sender, SelectionChangedEventArgs e)
        {
            var choice = (ComboBox)sender;
            // Selections with no NameId item, or with a Tag that is not an int, are ignored. The
            // Tag holds the column index.
            if (choice.SelectedItem is NameId field && choice.Tag is int column)
            {
                ((ImportSpreadsheetOverlayVM)DataContext).HeaderChoiceChangeCommand.Execute(new object[] { column, field });
            }
        }
    }
}
