/*
 * Reads a spreadsheet or CSV file into a DataSet and passes its rows to subclass code that builds
 * the imported records. StartImportProcess opens a file picker inside a background task. The
 * chosen path is loaded by LoadDataSetFromFile, and the DataSet and this importer are handed to
 * ImportSpreadsheetOverlayVM. Import then asks for confirmation on large tables and runs the
 * subclass's ExecuteImport under a PleaseWaitVM. AutoSpreadsheetImporter skips the overlay: it
 * maps columns by matching header text to field names and calls Import directly. The getter base
 * class reads cell values by mapped column index and raises validation errors when a required
 * value is missing.
 */
using Common;
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Importers
{
    public class AbstractImporterGetter
    {

        /// <summary>
        /// Returns the index of the first column mapped to fieldId, or -1 if there is none; null
        /// slots are unmapped columns and are skipped. For example, [null, {Id 3}] with fieldId 3
        /// gives 1.
        /// </summary>
        protected int FindMappedColumn(int fieldId, NameId[] mappedColumns) => Array.FindIndex(mappedColumns, mc => mc != null && mc.Id == fieldId);

        /// <summary>
        /// An index of -1 (an unmapped field) raises NotFound. A blank cell falls back to
        /// emptyFieldHandler, and if there is no handler or it also returns blank text,
        /// FieldCannotBeBlank is raised.
        /// </summary>
        protected string GetRequiredStringField(DataRow row, int columnIndex, FieldTypes fieldType, ConditionLocations location, Func<DataRow, string> emptyFieldHandler = null)
        {
            if (columnIndex < 0)
            {
                throw new ToolControlValidationException(location, new List<ValidationError>()
                {
                    new ValidationError(-1, ValidationErrorTypes.NotFound, fieldType, String.Empty)
                });
            }

            // GetString returns null for DBNull and trimmed text otherwise.
            string rawValue = row.GetString(columnIndex);

            string value = String.IsNullOrWhiteSpace(rawValue) ? emptyFieldHandler?.Invoke(row) : rawValue;
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ToolControlValidationException(location, new List<ValidationError>()
                {
                    new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, fieldType, String.Empty)
                });
            }

            return value;
        }

        /// <summary>
        /// Resolves fieldId to a column first, so an unmapped field returns defaultValue.
        /// </summary>
        protected string GetOptionalStringField(DataRow row, NameId[] mappedColumns, int fieldId, string defaultValue = null)
        {
            return GetOptionalStringField(row, FindMappedColumn(fieldId, mappedColumns), defaultValue);
        }

        /// <summary>
        /// A negative index, a DBNull cell and a whitespace cell all return defaultValue, so the
        /// result is null only when defaultValue is null.
        /// </summary>
        protected string GetOptionalStringField(DataRow row, int columnIndex, string defaultValue = null)
        {
            string value = defaultValue;

            if (columnIndex >= 0)
            {
                string rawValue = row.GetString(columnIndex);
                if (!String.IsNullOrWhiteSpace(rawValue))
                {
                    value = rawValue;
                }
            }

            return value;
        }
    }

    public class AutoSpreadsheetImporter
    {
        public static void AutoImport(IDisplayManagerInfo info, DataSet dataSet, ISpreadsheetImporter importer)
        {
            // Only the first sheet is used, and row 0 is read as the header. The table must have
            // at least one row, or this indexing throws.
            DataTable table = dataSet.Tables[0];
            object[] header = table.Rows[0].ItemArray;
            NameId[] mappedColumns = new NameId[table.Columns.Count];
            for (int colIdx = 0; colIdx < mappedColumns.Length;  colIdx++)
            {
                mappedColumns[colIdx] = null;
                // DBNull.ToString returns an empty string, so a blank header cell leaves its
                // column unmapped.
                string colHeader = header[colIdx].ToString();
                if (!String.IsNullOrWhiteSpace(colHeader))
                {
                    // The match ignores case, and the first field with that DisplayName wins. Two
                    // columns with the same header text both map to the same field.
                    NameId match = importer.Fields.FirstOrDefault(f => String.Equals(f.DisplayName, colHeader, StringComparison.OrdinalIgnoreCase));
                    if (match != null)
                    {
                        mappedColumns[colIdx] = match;
                    }
                }
            }
            // Starting at row 1 skips the header row.
            importer.Import(table, 1, mappedColumns, null);
        }
    }

    public abstract class AbstractImporter : AbstractImporterGetter, ISpreadsheetImporter
    {
        public abstract ConditionLocations SelectHeaderRowCommandLocation { get; }
        public abstract ConditionLocations HeaderChoiceChangeCommandLocation { get; }
        public abstract ConditionLocations ImportExecuteLocation { get; }
        public abstract string DisplayName { get; }
        /// <summary>
        /// AutoImport matches header text against the DisplayName of these fields.
        /// </summary>
        public abstract List<NameId> Fields { get; protected set; }
        protected IDisplayManagerInfo mInfo;

        protected AbstractImporter(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public virtual void StartImportProcess()
        {
            LaunchFileDialog();
        }

        protected abstract void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns);

        protected virtual void LaunchFileDialog()
        {
            // OnSpreadsheetSelected is passed to the picker as its callback.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Loading_Spreadsheet, mInfo, () =>
            {
                new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.Spreadsheet, FilePickerTypes.Spreadsheet, true, OnSpreadsheetSelected, mInfo).Launch();
            });
        }

        protected virtual DataSet LoadDataSetFromFile(string filePath)
        {
            DataSet dataSet = null;
            // FileShare.ReadWrite lets the file open even while another program holds it open for
            // writing.
            using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The extension check ignores case, so ".CSV" also goes to the CSV reader.
                if (String.Equals(Path.GetExtension(filePath), ".csv", StringComparison.OrdinalIgnoreCase))
                {
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateCsvReader(stream))
                    {
                        dataSet = reader.AsDataSet();
                    }
                }
                else
                {
                    // For non-CSV files, the reader works out the workbook format from the stream
                    // content.
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        dataSet = reader.AsDataSet();
                    }
                }
            }
            // Each sheet becomes one DataTable, and header rows stay as data rows, which is why
            // AutoImport reads its headers from row 0.
            return dataSet;
        }

        protected void OnSpreadsheetSelected(string filePath)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Importing_MaintenanceFile, mInfo, () =>
            {
                // A null path means the picker was cancelled; this is logged and nothing else
                // happens.
                if (filePath == null)
                {
                    Log.Write("Cancelled by user");
                    return;
                }
                DataSet dataSet = LoadDataSetFromFile(filePath);
                new ImportSpreadsheetOverlayVM(mInfo, dataSet, this).Launch();
            });
        }

        /// <summary>
        /// AutoImport also calls this directly. The callback is passed on to PleaseWaitVM
        /// unchanged.
        /// </summary>
        public void Import(DataTable table, int startingRow, NameId[] mappedColumns, Action callback)
        {
            LargeImportWarning(table.Rows.Count, () =>
            {
                new PleaseWaitVM(() => ExecuteImport(table, startingRow, mappedColumns), GUIStrings.Importing + ": " + DisplayName, mInfo, ImportExecuteLocation, callback, null).Launch();
            });
        }

        /// <summary>
        /// Tables with more than 100 rows need confirmation, and declining drops the import.
        /// Rows.Count includes any header row, so a sheet with a header and 100 data rows (101
        /// rows) prompts.
        /// </summary>
        protected virtual void LargeImportWarning(int nRows, Action startImport)
        {
            if (nRows > 100)
            {
                new DialogOverlayVM(GUIStrings.LongTaskProceedConfirmation, mInfo, proceed =>
                {
                    if (proceed)
                    {
                        startImport();
                    }
                }).Launch();
            }
            else
            {
                startImport();
            }
        }
    }

    public static class ImporterHelpers
    {
        /// <summary>
        /// A cell containing only spaces becomes an empty string, not null.
        /// </summary>
        public static string GetString(this DataRow row, int idx) => !Convert.IsDBNull(row[idx]) ? row[idx].ToString().Trim() : null;
    }
}
