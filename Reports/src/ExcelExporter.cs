/*
 * Writes a report to a single-sheet .xlsx file with the Open XML SDK, storing every cell as a
 * string. The rows go in this order: a title row, one row per subtitle, an empty spacer row, a
 * header row of column names, then one row per data record. The static factory turns a DataTable
 * and a list of widths matched to its columns by position into column info and string rows,
 * dropping columns whose width is negative. Cells pick their look through StyleIndex, which points
 * into the CellFormats list built by GetStyleSheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Data;

namespace Reports {

    public class ExcelExporter : AbstractExporter {
        /// <summary>
        /// Subtitle lines, one per row under the title; when null, no subtitle rows are written.
        /// </summary>
        private readonly List<string> mSubTitles;
        /// <summary>
        /// Pairs of column name and width in the order they appear on the sheet; a width below zero
        /// keeps the column out of both the header row and the column widths.
        /// </summary>
        private readonly List<(string, double)> mColumnInfo;
        public ExcelExporter(string title, List<string> subTitles, List<(string name, double width)> columnInfo,
                             List<string[]> rowData) : base(title, rowData) {
            mSubTitles = subTitles;
            mColumnInfo = columnInfo;
        }

        /// <summary>
        /// NOTE: This filters out columns with negatives widths!!!!!
        /// </summary>
        /// <param name="title"></param>
        /// <param name="subTitles"></param>
        /// <param name="columnWidths"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public static ExcelExporter ExcelExporterFactory(string title, List<string> subTitles, List<double> columnWidths,
                                                         DataTable table) {

            // When using the Excel writer, negative widths mean 'do not display this column'.

            var visibleColumnInfo = columnWidths.Select((w, idx) => (table.Columns[idx].ColumnName, w))
                                                .Where(ci => ci.w >= 0).ToList();

            /* make a List of string arrays, one for each row in the export.
             * Each string is the value of that cell.*/
            var rawData = table.Rows.Cast<DataRow>()
                                  .Select(row => visibleColumnInfo.Select( ci => row[ci.ColumnName].ToString())
                                                                  .ToArray())
                                  .ToList();
            // Widths are matched to table.Columns by index, so there must be no more widths than
            // columns. For example, widths [50, -1, 80] on columns A, B, C keep (A,50) and (C,80),
            // and each row array then holds only the A and C values.
            return new ExcelExporter(title, subTitles, visibleColumnInfo, rawData);
        }

        /// <summary>
        /// The steps run in a fixed order because each one appends rows after those already in
        /// SheetData. Disposing the document at the end of the using block writes the package to
        /// the file.
        /// </summary>
        protected override void ExportData(string filenameClean) {
            using (SpreadsheetDocument workbook = SpreadsheetDocument.Create(filenameClean, SpreadsheetDocumentType.Workbook)) {
                SheetData sheetData = SetupSheet(workbook);
                AddTitleRows(sheetData);
                AddSubTitleRows(sheetData);
                AddSpacerRow(sheetData);
                AddHeaderRow(sheetData);

                // Counts the rows already added (title, subtitles, spacer, header) plus the data
                // rows against the per-sheet row limit before any data rows are appended. With two
                // subtitles that makes 5 leading rows, leaving room for 1,048,571 data rows.
                if (sheetData.ChildElements.Count + mRowData.Count > 1048576) {
                    throw new ArgumentException("Exceeds maximum spreadsheet export size (1,048,576 rows)");
                }
                AddRowData(sheetData);
            }
        }

        /// <summary>
        /// Creates the styles part first, then a workbook with an empty Sheets list, then a
        /// worksheet part holding an empty SheetData and its column widths. It then registers the
        /// worksheet as a sheet and returns the SheetData for the Add* methods to fill.
        /// </summary>
        private SheetData SetupSheet(SpreadsheetDocument workbook) {
            WorkbookStylesPart stylePart = workbook.AddWorkbookPart().AddNewPart<WorkbookStylesPart>();
            stylePart.Stylesheet = GetStyleSheet();
            stylePart.Stylesheet.Save();

            // Open a new workbook for data
            workbook.WorkbookPart.Workbook = new Workbook() { Sheets = new Sheets() };

            WorksheetPart worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
            SheetData sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            SetColumnWidths(worksheetPart);

            // Use Sheets collection to append a new sheet, which was created to have a certain name
            // - associate the sheet with WorkBookPart using r:id
            // - assign a sheetId (strictly need to be set from 1)
            // - use the title as name, or a default name when there is none
            var sheets = workbook.WorkbookPart.Workbook.GetFirstChild<Sheets>();
            // The relationship id ties the Sheet entry in the workbook to this worksheet part.
            var id = workbook.WorkbookPart.GetIdOfPart(worksheetPart);
            uint sheetNumber = 1;
            // Sheets was created empty just above, so here the count is zero and sheetNumber stays
            // 1.
            if (sheets.Elements<Sheet>().Count() > 0) {
                sheetNumber = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }
            Sheet sheet = new Sheet() {
                Id = id,
                SheetId = sheetNumber,
                Name = string.IsNullOrWhiteSpace(mTitle) ? "Sheet 1" : mTitle
            };
            sheets.Append(sheet);
            return sheetData;
        }

        /// <summary>
        /// Adds one Column element per visible column, numbered from 1. This keeps widths lined up
        /// with the header and data cells, which skip the same hidden columns.
        /// </summary>
        private void SetColumnWidths(WorksheetPart sheetPart) {
            Columns sheetColumns = sheetPart.Worksheet.GetFirstChild<Columns>();
            sheetColumns = new Columns();

            UInt32Value i = 1;
            foreach (var columnWidth in mColumnInfo.Where(c => c.Item2 >= 0)) {
                // Min and Max are equal, so each element sizes exactly one column. The stored
                // width is divided by 7, so a width of 140 becomes 20.
                sheetColumns.Append(new Column() {
                    Min = i, Max = i, BestFit = true, CustomWidth = true,
                    Width = (columnWidth.Item2 / 7d)
                });
                i++;
            }
            // Inserting at position 0 puts Columns ahead of SheetData, the order the worksheet
            // schema expects.
            sheetPart.Worksheet.InsertAt(sheetColumns, 0);
        }

        private void AddTitleRows(SheetData sheetData) {
            Row r = new Row();
            // StyleIndex 2 is the title format: bold size 14, no border.
            var titleCell =  new Cell() { DataType = CellValues.String,
                                          CellValue = new CellValue(mTitle), StyleIndex = 2 };
            r.AppendChild(titleCell);
            sheetData.AppendChild(r);
        }

        private void AddSubTitleRows(SheetData sheetData) {
            // StyleIndex 4 is the subtitle format: italic size 13, no border.
            mSubTitles?.ForEach(st => {
                Row r = new Row();
                Cell subTitle =  new Cell() { DataType = CellValues.String, CellValue = new CellValue(st), StyleIndex = 4 };
                r.AppendChild(subTitle);
                sheetData.AppendChild(r);
            });
        }

        private void AddSpacerRow(SheetData sheetData) {
            Row r = new Row();
            // A single empty cell in subtitle style leaves a blank line between the subtitles and
            // the header.
            Cell titleCell = new Cell() { DataType = CellValues.String, CellValue = new CellValue(string.Empty), StyleIndex = 4, };
            r.AppendChild(titleCell);
            sheetData.AppendChild(r);
        }

        /// <summary>
        /// Writes the names of columns with width zero or above, using StyleIndex 1, bold size 12
        /// with thin borders.
        /// </summary>
        private void AddHeaderRow(SheetData sheetData) {
            Row r = new Row();
            var columns = new List<string>();
            foreach (var ci in mColumnInfo) {
                var name = ci.Item1;
                if( ci.Item2 >= 0) { // Negative width defines a column not to be displayed ('supressed')
                    columns.Add(name);
                    Cell cell = new Cell() { DataType = CellValues.String, CellValue = new CellValue(name), StyleIndex = 1 };
                    r.AppendChild(cell);
                }
            }
            sheetData.AppendChild(r);
        }

        /// <summary>
        /// Every value goes in as a string-typed cell with StyleIndex 3, so numbers and dates
        /// appear as text. Each row gets as many cells as its array holds.
        /// </summary>
        private void AddRowData(SheetData sheetData) {
            foreach (var rowData in mRowData) {
                Row r = new Row();
                for (int i = 0; i < rowData.Length; i++) {
                    Cell cell = new Cell() { DataType = CellValues.String, CellValue = new CellValue(rowData[i]), StyleIndex = 3 };
                    r.AppendChild(cell);
                }
                sheetData.AppendChild(r);
            }
        }

        /// <summary>
        /// Fonts, fills and borders are referenced by their position in these lists, and the
        /// position in CellFormats is the StyleIndex used by cells: 0 normal, 1 header, 2 title, 3
        /// data, 4 subtitle. Reordering any of these lists changes how existing cells look. Border
        /// 1 draws a thin auto-colored line on all four sides, and border 0 draws none.
        /// </summary>
        private static Stylesheet GetStyleSheet() {
            return new Stylesheet(
                new Fonts(
                    new Font(new FontSize() { Val = 10 }), // Font with ID 0 = normal
                    new Font(new Bold(), new FontSize() { Val = 12 }), // Font ID 1 = Bold, size 12
                    new Font(new Bold(), new FontSize() { Val = 14 }), // Font 2 = Title
                    new Font(new FontSize() { Val = 10 }), // Font 3 = Cell Data
                    new Font(new Italic(), new FontSize() { Val = 13 }) // Font 4 = sub title 
                ),
                new Fills(
                    new Fill(new PatternFill() { PatternType = PatternValues.None }) // Default Background Fill
                    ),
                new Borders(
                    new Border(
                        new LeftBorder(),
                        new RightBorder(),
                        new TopBorder(),
                        new BottomBorder(),
                        new DiagonalBorder()),
                    new Border(
                        new LeftBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                        new RightBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                        new TopBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                        new BottomBorder(new Color() { Auto = true }) { Style = BorderStyleValues.Thin },
                        new DiagonalBorder())
                ),
                new CellFormats(
                    new CellFormat() { FontId = 0, FillId = 0, BorderId = 1, ApplyFont = true, ApplyBorder = true }, // Normal
                    new CellFormat() { FontId = 1, FillId = 0, BorderId = 1, ApplyFont = true, ApplyBorder = true }, // Bold
                    new CellFormat() { FontId = 2, FillId = 0, BorderId = 0, ApplyFont = true }, // Title
                    new CellFormat() { FontId = 3, FillId = 0, BorderId = 1, ApplyFont = true, ApplyBorder = true }, // Cell Data
                    new CellFormat() { FontId = 4, FillId = 0, BorderId = 0, ApplyFont = true } // sub title 
                )
            );
        }
    }
}
