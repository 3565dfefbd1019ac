/*
 * Drives an overlay where the user picks the spreadsheet row that holds the column headers and
 * maps each column to one of the importer's fields. The constructor guesses a header row, and
 * every change to HeaderRow renames the table's columns from that row and republishes the view.
 * Picking a header row clears all column mappings held in MappedColumns. Finishing hands the
 * table, the first data row and the mappings to the importer. After OnFinished, further mapping
 * changes are ignored.
 */
namespace ToolControlGUI.Shared.Importers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlSystem.DisplayClasses;
using LocalizedText = ToolControlSystem.LocalizedText;

public class ImportSpreadsheetOverlayVM : AbstractStandardDeviceOverlayVM
{
    private bool mFinishing;
    private readonly DataSet mDataSet;
    private DataView mImportDataView;
    private int mHeaderRow;
    /// <summary>
    /// Never assigned, so it stays 0 and the first table of the DataSet is the one shown and
    /// imported.
    /// </summary>
    private readonly int mSheet;
    private readonly ISpreadsheetImporter mImporter;

    public override bool IsChanged => true;

    public List<NameId> HeaderChoices => mImporter.Fields;

    public DataView ImportDataView
    {
        get => mImportDataView;
        protected set
        {
            mImportDataView = value;
            OnPropertyChanged(nameof(ImportDataView));
        }
    }

    public int HeaderRow
    {
        get => mHeaderRow;
        set
        {
            mHeaderRow = value;
            OnPropertyChanged(nameof(HeaderRow));
            RefreshSpreadsheet();
        }
    }

    public NameId[] MappedColumns { get; }

    public ImportSpreadsheetOverlayVM(IDisplayManagerInfo info, DataSet dataSet, ISpreadsheetImporter importer)
        : base(LocalizedText.GUIStrings.HeaderRowSelect + " (" + LocalizedText.GUIStrings.DoubleClick + ")\n" +
               LocalizedText.GUIStrings.ColumnIdentify + " (" + LocalizedText.GUIStrings.DropDownMenu + ")", info)
    {
        mDataSet = dataSet;
        mImporter = importer;
        // The entry with Id -1 gives the drop-down a no-mapping choice;
        // HeaderChoiceChangeCommandExecute turns any negative Id into a null mapping.
        mImporter.Fields.Insert(0, new NameId(-1, string.Empty));

        MappedColumns = new NameId[this.mDataSet.Tables[mSheet].Columns.Count];

        // Setting HeaderRow inside the guess already renames the columns through
        // RefreshSpreadsheet before the view is assigned.
        GetHeaderRowGuess(this.mDataSet.Tables[mSheet]);
        ImportDataView = this.mDataSet.Tables[mSheet].DefaultView;
        SelectHeaderRowCommand = new AdvancedCommand(info.ErrorHandlerFactory, importer.SelectHeaderRowCommandLocation, HandlerType.DisplayOverlay_Background)
        {
            ExecuteDelegate = x => SelectHeaderRowCommandExecute((DataRowView)x),
            CanExecuteDelegate = x => true
        };
        HeaderChoiceChangeCommand = new AdvancedCommand(info.ErrorHandlerFactory, importer.HeaderChoiceChangeCommandLocation, HandlerType.DisplayOverlay_Background)
        {
            ExecuteDelegate = x => HeaderChoiceChangeCommandExecute((object[])x),
            CanExecuteDelegate = x => true
        };
    }

    public ICommand SelectHeaderRowCommand { get; }
    private void SelectHeaderRowCommandExecute(DataRowView selectedRowView)
    {
        if (selectedRowView == null)
        {
            Log.Write("User selected NULL row");
            return;
        }

        // IndexOf gives -1 for a row not in this table, which leaves the header row and mappings
        // unchanged.
        int rowIndex = mDataSet.Tables[mSheet].Rows.IndexOf(selectedRowView.Row);
        Log.Write($"User selected row {rowIndex}");
        if (rowIndex >= 0)
        {
            // Mappings are cleared because the column names change with the header row.
            for (int i = 0; i < MappedColumns.Length; i++)
            {
                MappedColumns[i] = null;
            }
            HeaderRow = rowIndex;
        }
    }



    public ICommand HeaderChoiceChangeCommand { get; }
    private void HeaderChoiceChangeCommandExecute(object[] parameters)
    {
        if (mFinishing)
        {
            return;
        }
        // The parameter is expected as an array of the column index followed by the chosen NameId;
        // a negative column index is ignored.
        int column = (int)parameters[0];
        if (column < 0)
        {
            return;
        }
        NameId field = (NameId)parameters[1];

        if (field.Id < 0)
        {
            Log.Write($"User Selected no mapping for column {column}");
            MappedColumns[column] = null;
        }
        else
        {
            Log.Write($"User Selected field {field.DisplayName} / {field.Id} for column {column}");
            MappedColumns[column] = field;
        }
        OnPropertyChanged(nameof(MappedColumns));
    }

    private void RefreshSpreadsheet()
    {
        foreach (object obj in mDataSet.Tables[mSheet].Columns)
        {
            DataColumn column = obj as DataColumn;
            int columnIndex = column.Ordinal;

            // Cells of the header row become the column names; DBNull cells give an empty string
            // and fall back to the localized column label plus the index.
            string name = mDataSet.Tables[mSheet].Rows[HeaderRow].ItemArray[columnIndex].ToString();
            if (string.IsNullOrWhiteSpace(name))
            {
                name = $"{LocalizedText.GUIStrings.Column}{columnIndex}";
            }
            try
            {
                column.ColumnName = name;
            }
            catch (DuplicateNameException)
            {
                // A name already in use gets its index appended, for example a second "Name" at
                // ordinal 3 becomes "Name (3)".
                column.ColumnName = $"{name} ({columnIndex})";
            }
        }

        // Going through null makes bound controls see a new value and rebuild, so the renamed
        // columns appear.
        ImportDataView = null;
        ImportDataView = mDataSet.Tables[mSheet].DefaultView;
    }

    /// <summary>
    ///     Guess the header row among the first ten rows:
    /// 
    ///     1) If we find a row with no empty cells, we are done.
    /// 
    ///     2) OTHERWISE: Pick the row with the most filled cells
    /// </summary>
    private void GetHeaderRowGuess(DataTable table)
    {
        int lastRowWithMatchingDistribution = -1;
        int rowWithMostCells = -1;
        int maxFilledRows = -1;

        // At most the first ten rows are scanned; an empty table leaves both indexes at -1 and
        // falls through to row 0.
        for (int row = 0; row < Math.Min(10, table.Rows.Count); row++)
        {
            object[] curRow = table.Rows[row].ItemArray;
            if (curRow.All(i => !string.IsNullOrWhiteSpace(i.ToString())))
            {
                lastRowWithMatchingDistribution = row;
                break;
            }

            int numFilled = curRow.Count(i => !string.IsNullOrWhiteSpace(i.ToString()));
            // Strictly greater keeps the earliest row on ties, so fill counts of 2, 5, 5 pick row
            // 1.
            if (numFilled > maxFilledRows)
            {
                maxFilledRows = numFilled;
                rowWithMostCells = row;
            }
        }

        if (lastRowWithMatchingDistribution >= 0)
        {
            HeaderRow = lastRowWithMatchingDistribution;
            return;
        }

        if (rowWithMostCells >= 0)
        {
            HeaderRow = rowWithMostCells;
            return;
        }

        HeaderRow = 0;
    }

    protected override bool FinishCommandCanExecute()
    {
        return true;
    }

    protected override void FinishCommandExecute()
    {
        // Data starts right after the header row, for example header row 2 gives first data row 3;
        // OnFinished is passed as the completion callback.
        mImporter.Import(mDataSet.Tables[mSheet], HeaderRow + 1, MappedColumns, OnFinished);
    }

    protected override void OnFinished()
    {
        // Set before the base call so that mapping changes raised during or after it are ignored.
        mFinishing = true;
        base.OnFinished();
    }
}
