using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Reports;
using Xunit;

namespace Tests
{
    public class ReportsTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "ReportsTests_" + Guid.NewGuid().ToString("N"));

        public ReportsTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        internal static List<string[]> ReadRows(string file)
        {
            using (var document = SpreadsheetDocument.Open(file, false))
            {
                var sheet = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                var worksheet = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                return worksheet.Worksheet.GetFirstChild<SheetData>().Elements<Row>()
                                .Select(r => r.Elements<Cell>().Select(c => c.CellValue.Text).ToArray())
                                .ToList();
            }
        }

        [Fact]
        public void ExcelExporterWritesTitleSubtitlesHeaderAndVisibleColumnsOfEachRow()
        {
            var table = new DataTable();
            table.Columns.Add("Tool");
            table.Columns.Add("Secret");
            table.Columns.Add("Drawer");
            table.Rows.Add("Hammer", "x", "1");
            table.Rows.Add("Wrench", "y", "2");
            string file = Path.Combine(mFolder, "export.xlsx");

            ExcelExporter.ExcelExporterFactory("History", new List<string> { "Filtered by: all", "Run at noon" },
                                               new List<double> { 70, -1, 35 }, table).Execute(file);

            var rows = ReadRows(file);
            Assert.Equal(new[] { "History" }, rows[0]);
            Assert.Equal(new[] { "Filtered by: all" }, rows[1]);
            Assert.Equal(new[] { "Run at noon" }, rows[2]);
            Assert.Equal(new[] { "" }, rows[3]);
            Assert.Equal(new[] { "Tool", "Drawer" }, rows[4]);
            Assert.Equal(new[] { "Hammer", "1" }, rows[5]);
            Assert.Equal(new[] { "Wrench", "2" }, rows[6]);
            Assert.Equal(7, rows.Count);
        }

        [Fact]
        public void ExcelExporterRefusesMoreRowsThanASheetHolds()
        {
            // Title, spacer and header take 3 of the sheet's 1,048,576 rows.
            var row = new[] { "Hammer" };
            var rowData = Enumerable.Repeat(row, 1048574).ToList();
            var exporter = new ExcelExporter("History", null, new List<(string, double)> { ("Tool", 70) }, rowData);

            Assert.Throws<ArgumentException>(() => exporter.Execute(Path.Combine(mFolder, "big.xlsx")));
        }
    }
}
