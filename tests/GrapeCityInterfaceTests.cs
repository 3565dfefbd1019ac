using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.ActiveReports.Document.Section;
using GrapeCityInterface;
using Xunit;

namespace Tests
{
    public class GrapeCityInterfaceTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "GrapeCityInterfaceTests_" + Guid.NewGuid().ToString("N"));

        public GrapeCityInterfaceTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private class Header : IReportHeaderInfo
        {
            public float Width { get; set; }
            public string StaticName { get; set; }
            public bool ReportHideColumn { get; set; }
            public string GetLocalizedName() => StaticName + " shown";
        }

        private static SectionReportData Data(float[] widths, List<string[]> rows, int groupingCount = 0, int hidden = -1)
        {
            return new SectionReportData
            {
                Headers = widths.Select((w, i) => new Header { StaticName = "Col" + i, Width = w, ReportHideColumn = i == hidden }).ToList(),
                Data = rows,
                ReportTitle = "Tools",
                FilteredByFormatted = "Filtered by: all",
                RunTimeFormatted = "Run at noon",
                GroupingCount = groupingCount,
            };
        }

        [Fact]
        public void ReportExporterWritesTheRunReportToTheNamedFile()
        {
            var rows = new List<string[]> { new[] { "Hammer", "Drawer 1" }, new[] { "Wrench", "Drawer 2" } };
            var report = new StandardSectionReport(Data(new[] { 2F, 3F }, rows), runReport: true);
            string file = Path.Combine(mFolder, "r.rtf");
            report.ExportToRtf(file);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Tools Report\tFiltered by: all\tRun at noon", lines[0]);
            Assert.Equal("Col0 shown\tCol1 shown", lines[1]);
            Assert.Equal(new[] { "Hammer\tDrawer 1", "Wrench\tDrawer 2" }, lines.Skip(2));
        }

        [Fact]
        public void ReportWithoutRowsShowsTheNoDataRowInAWidenedFirstColumn()
        {
            var data = Data(new[] { 1F, 1F }, new List<string[]>());
            var report = new StandardSectionReport(data, runReport: true);
            string file = Path.Combine(mFolder, "empty.txt");
            report.ExportToTxt(file);

            Assert.Equal(4F, data.Headers[0].Width);
            Assert.Equal("Report had no data\t", File.ReadAllLines(file).Last());
        }

        [Theory]
        [InlineData(new[] { 2F, 3F }, -1, PageOrientation.Portrait, 8.5F)]
        [InlineData(new[] { 3F, 3F, 3F }, -1, PageOrientation.Landscape, 9.2F)]
        [InlineData(new[] { 3F, 3F, 3F }, 1, PageOrientation.Portrait, 8.5F)]
        public void PageTurnsLandscapeOnlyWhenVisibleColumnsAreWiderThanPortrait(float[] widths, int hidden, PageOrientation orientation, float printWidth)
        {
            var report = new StandardSectionReport(Data(widths, new List<string[]> { new string[widths.Length] }, hidden: hidden));

            Assert.Equal(orientation, report.PageSettings.Orientation);
            Assert.Equal(printWidth, report.PrintWidth, 3);
        }

        [Theory]
        [InlineData("A", "", "", @"A")]
        [InlineData("A", "", "C", @"A\{empty}\C")]
        public void GroupKeyJoinsGroupingColumnsAndDropsTrailingEmptyOnes(string first, string second, string third, string groupKey)
        {
            var rows = new List<string[]> { new[] { first, second, third, "value" } };
            var report = new StandardSectionReport(Data(new[] { 1F, 1F, 1F, 1F }, rows, groupingCount: 3), runReport: true);
            string file = Path.Combine(mFolder, "group.txt");
            report.ExportToTxt(file);

            Assert.Equal(new[] { groupKey, string.Join("\t", first, second, third, "value") }, File.ReadAllLines(file).Skip(2));
        }
    }
}
