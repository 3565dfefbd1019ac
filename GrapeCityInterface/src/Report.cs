/*
 * Builds a tabular ActiveReports section report from a SectionReportData. The constructor lays out
 * one header label and one detail text box per header from left to right, and can append a hidden
 * grouping column. It then picks orientation and print width from the summed column widths. When
 * the report runs, DataInitialize registers one field per column and opens an enumerator over the
 * rows, and FetchData then copies one row per call into those fields. The order of mColumns links
 * the two phases: row cell i feeds column i, and the grouping column, when present, comes last and
 * is filled with a joined key instead of a cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Document.Section;
using GrapeCity.ActiveReports.SectionReportModel;
using DDCssLib;
using GrapeCity.ActiveReports.Drawing;
using GrapeCityInterface.LocalizedText;

namespace GrapeCityInterface
{
    public class StandardSectionReport : SectionReport
    {
        /// <summary>
        /// Row cursor over myData. It is null until OnDataInitialize creates it, so FetchData
        /// depends on that handler running first.
        /// </summary>
        private IEnumerator<string[]> mDatasource;
        private readonly List<string[]> myData;
        private readonly IReadOnlyList<IReportHeaderInfo> mHeaders;
        private readonly int mGroupByCount;
        /// <summary>
        /// Columns in header order, with the grouping column last when grouping is on. OnFetchData
        /// relies on this order to map row cells to fields.
        /// </summary>
        private readonly List<ReportColumn> mColumns = new List<ReportColumn>();

        public SectionReportData ReportData { get; }

        private const float HeaderMargin = .1F;

        private const float PortraitWidth = 8.5F;

        private const float MinPrintWidth = 8.5F;

        private float mWidth = -0.1F; // Start slighty negative to account for no extra HeaderMargin after the last header.

        private const float CellHeight = .2F;
        /// <summary>
        /// Left edge of the next visible column in the page header. Hidden columns do not advance
        /// it.
        /// </summary>
        private float mCurrentX;

        public StandardSectionReport(SectionReportData sectionReportData, bool runReport = false) : base()
        {
            this.InitializeComponent();
            ReportData = sectionReportData;
            this.reportTitle.Text = sectionReportData.ReportTitle + " " + LocalStrings.Report;
            this.filteredBy.Text = sectionReportData.FilteredByFormatted;
            this.mHeaders = sectionReportData.Headers;
            this.mGroupByCount = sectionReportData.GroupingCount;

            this.myData = sectionReportData.Data;

            
            // If there were no rows in the results, add a single row to say that there were no results.
            if (this.myData.Count == 0)
            {
                // Overwrites the first header's width with 4. The placeholder row goes into the
                // caller's own list, because Data is shared by reference.
                mHeaders[0].Width = 4;
                // Only the first cell is set, so the other fields receive null.
                var firstRow = new string[mHeaders.Count];
                firstRow[0] = LocalStrings.ReportHadNoData;
                this.myData.Add(firstRow);
            }

            // This is where we determine the maximum width of the table. Any columns that go over the margins after this will not be included.
            // This has to execute before we set up the columns, because it affects the widths of the table's columns, which can grow to 
            // be more than the the paper width and break things.
            foreach (var header in mHeaders)
            {
                this.AddReportColumn(header);
            }

            // If there is a grouping column add it last.. even though it is the first one.
            if (mGroupByCount > 0)
            {
                // The grouping column gets no cell of its own. OnFetchData fills it with a key
                // built from the first GroupingCount cells, and the group header, the group label
                // and the item count all bind to that field.
                this.AddGroupByColumn(GroupingColumnName);
                this.groupHeader1.DataField = GroupingColumnName;
                this.groupHeaderTextbox.DataField = GroupingColumnName;
                this.txtTotalItems.DataField = GroupingColumnName;
                this.lblTotalLabel.DataField = GroupingColumnName;
                this.lblTotalLabel2.Text = sectionReportData.GroupingTotalLabel;
            }
            else
            {
                //We don't need any of the grouping controls, but they need to be there for the column layout
                this.groupHeaderTextbox.Visible = false;
                this.lblTotalLabel.Visible = false;
                this.lblTotalLabel2.Visible = false;
                this.txtTotalItems.Visible = false;
                this.line1.Visible = false;
                this.line2.Visible = false;
            }

            // Example: visible widths 4 and 5 give mWidth 9.1, so the page is Landscape with
            // PrintWidth 9.1. Widths 3 and 4 give 7.1, so it is Portrait with PrintWidth raised to
            // 8.5.
            if (this.mWidth <= StandardSectionReport.PortraitWidth)
            {
                this.PageSettings.Orientation = PageOrientation.Portrait;
            }
            else
            {
                this.PageSettings.Orientation = PageOrientation.Landscape;
            }

            if (this.mWidth < StandardSectionReport.PortraitWidth)
            {
                this.PrintWidth = StandardSectionReport.PortraitWidth;
            }
            else
            {
                this.PrintWidth = this.mWidth;
            }

            this.dateRun.Text = this.ReportData.RunTimeFormatted;

            if (runReport)
            {
                // Running here raises DataInitialize and FetchData, so all the layout above must
                // already be in place.
                base.Run();
            }
        }

        /// <summary>
        /// Every header gets a label and a text box, even hidden ones, so mColumns keeps one entry
        /// per row cell. Only visible headers add their width plus HeaderMargin to mWidth.
        /// </summary>
        private void AddReportColumn(IReportHeaderInfo header)
        {
            var reportColumn = new ReportColumn
            {
                Name = header.StaticName
            };

            if (!header.ReportHideColumn)
            {
                reportColumn.ColumnLabel = CreateHeaderLabel(header.StaticName, header.GetLocalizedName(), header.Width, header.ReportHideColumn);
                reportColumn.ColumnTextBox = CreateTextBox(header.StaticName, reportColumn.ColumnLabel);
                mWidth += header.Width + HeaderMargin;
            }
            else
            {
                reportColumn.ColumnLabel = CreateHeaderLabel(header.StaticName, header.GetLocalizedName(), header.Width, header.ReportHideColumn);
                reportColumn.ColumnTextBox = CreateTextBox(header.StaticName, reportColumn.ColumnLabel,true);
            }

            this.mColumns.Add(reportColumn);
        }

        private const string GroupingColumnName = "GroupByObject";
        /// <summary>
        /// Hidden zero-width column. It is created after all headers, so it sits at the end of
        /// mColumns and takes no row cell.
        /// </summary>
        private void AddGroupByColumn(string staticName)
        {
            var reportColumn = new ReportColumn
            {
                Name = staticName,
                ColumnLabel = CreateHeaderLabel(staticName, staticName, 0F, true)
            };

            reportColumn.ColumnTextBox = CreateTextBox(staticName, reportColumn.ColumnLabel, true);

            this.mColumns.Add(reportColumn);
        }

        /// <summary>
        /// Places the label at mCurrentX. A visible label then moves mCurrentX right by its width
        /// plus HeaderMargin. A hidden label is zero-width and leaves mCurrentX unchanged, so later
        /// columns close the gap.
        /// </summary>
        private TextBox CreateHeaderLabel(string staticName, string localizedName, float width, bool hideColumn = false)
        {
            var header = new TextBox
            {
                Height = StandardSectionReport.CellHeight,
                HyperLink = null,
                Name = staticName + "Label",
                Text = localizedName,
                Left = this.mCurrentX
            };

            if (hideColumn)
            {
                header.Visible = false;
                header.Width = 0;
            }
            else
            {
                header.Visible = true;
                header.Width = width;
                this.mCurrentX += width + StandardSectionReport.HeaderMargin;
            }

            header.Top = .05F;

            header.MultiLine = true;
            header.WrapMode = WrapMode.WordWrap;

            this.pageHeader.Controls.Add(header);

            return header;
        }

        /// <summary>
        /// Sits under its label with the same Left and Width. Its DataField is the name without
        /// spaces, which matches the field names OnDataInitialize registers.
        /// </summary>
        private TextBox CreateTextBox(string name, TextBox label, bool hideColumn = false)
        {
            var textBox = new TextBox
            {
                Name = name,
                Text = name,
                Font = new Font("Arial", 10),
                Visible = !hideColumn,
                Width = label.Width,
                Height = StandardSectionReport.CellHeight,
                Top = 0,
                Left = label.Left,
                CanGrow = true,
                CanShrink = true,
                DataField = name.Replace(" ", "")
            };

                        
            this.detail.Controls.Add(textBox);

            return textBox;
        }

        #region Report Methods

        /// <summary>
        /// FetchData assigns to these fields, so they must exist first. Spaces are removed to match
        /// each text box's DataField.
        /// </summary>
        private void OnDataInitialize(object sender, EventArgs e)
        {
            // Create fields to hold data in data source
            foreach (var column in mColumns)
            {
                string name = column.Name.Replace(" ", ""); // field in datasource with no space
                this.Fields.Add(name); // field in detail section must be same name
            }

            this.mDatasource = this.myData.GetEnumerator();
        }

        private void OnFetchData(object sender, FetchEventArgs eArgs)
        {
            // Each call delivers one row. EOF stays false while rows remain and turns true once
            // the enumerator is exhausted.
            if (this.mDatasource.MoveNext())
            {
                int i = 0;

                if (mGroupByCount == 0)
                {
                    // If not using grouping, just add the entire current row to the current data rows.
                    foreach (var column in mColumns)
                    {
                        // Cells map to columns by position, so each row needs at least as many
                        // cells as there are headers.
                        this.Fields[column.ColumnTextBox.DataField].Value = this.mDatasource.Current[i++];
                    }
                }
                // If there is a grouping, add just the grouping elements.
                else
                {
                    // For grouping, add the joined rows to a hidden column that is used to determine the grouping,
                    // but put in it's own group header which has no data.
                    var groups = new List<string>();
                    // Stops before the last column, which is the grouping column and has no
                    // matching cell.
                    for (int ii = 0; ii < mColumns.Count - 1; ii++)
                    {
                        if (ii < mGroupByCount)
                        {
                            //If any of these are empty, give them a placeholder so the grouping will still work. (Excel doesn't seem to have 
                            //any problems, but something about ActiveReports does.)
                            groups.Add(string.IsNullOrEmpty(this.mDatasource.Current[ii]) ? "{empty}" : this.mDatasource.Current[ii]);
                        }

                        //Still add all the headers to their columns, though
                        this.Fields[this.mColumns[ii].ColumnTextBox.DataField].Value = this.mDatasource.Current[ii];
                    }
                    
                    // Remove any trailing {empty} values for sub-grouping
                    for (var j = mGroupByCount - 1; j > 0 && groups[j] == "{empty}"; j--)
                    {
                        // Trims trailing placeholders but never the first key part. With
                        // GroupingCount 3, cells A, empty, empty give the key A, while A, empty, C
                        // give A\{empty}\C. GroupingCount must not exceed the header count, or
                        // groups is too short for this index.
                        groups.RemoveAt(j);
                    }

                    // Indexed by the text box Name. For GroupByObject this equals its DataField,
                    // because the name has no spaces.
                    this.Fields[this.mColumns[this.mColumns.Count - 1].ColumnTextBox.Name].Value = string.Join(@"\", groups);
                }

                eArgs.EOF = false;
            }
            else
            {
                eArgs.EOF = true;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region ActiveReports Designer generated code
        private PageHeader pageHeader;
        private Detail detail;
        private PageFooter pageFooter;
        private ReportHeader reportHeader1;
        private ReportFooter reportFooter1;
        private TextBox reportTitle;
        private TextBox filteredBy;
        private TextBox dateRun;
        private GroupHeader groupHeader1;
        private GroupFooter groupFooter1;
        private TextBox groupHeaderTextbox;
        private Label lblTotalLabel;
        private TextBox txtTotalItems;
        private Line line1;
        private Label lblTotalLabel2;
        private Line line2;

        /// <summary>
        /// Builds the fixed report, page, group and footer sections. The group footer's item count
        /// is a Count summary that resets with each groupHeader1 group. The handlers are attached
        /// at the end, which routes DataInitialize and FetchData to the methods above.
        /// </summary>
        private void InitializeComponent()
        {
            this.pageHeader = new PageHeader();
            this.detail = new Detail();
            this.pageFooter = new PageFooter();
            this.reportHeader1 = new ReportHeader();
            this.reportTitle = new TextBox();
            this.filteredBy = new TextBox();
            this.dateRun = new TextBox();
            this.reportFooter1 = new ReportFooter();
            this.groupHeader1 = new GroupHeader();
            this.groupHeaderTextbox = new TextBox();
            this.groupFooter1 = new GroupFooter();
            this.lblTotalLabel = new Label();
            this.txtTotalItems = new TextBox();
            this.line1 = new Line();
            this.lblTotalLabel2 = new Label();
            this.line2 = new Line();
            ((System.ComponentModel.ISupportInitialize)(this.reportTitle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.filteredBy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateRun)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupHeaderTextbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTotalLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTotalItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTotalLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // pageHeader
            // 
            this.pageHeader.BackColor = System.Drawing.Color.LightSkyBlue;
            this.pageHeader.Name = "pageHeader";
            // 
            // detail
            // 
            this.detail.CanShrink = true;
            this.detail.Height = 1.891667F;
            this.detail.Name = "detail";
            // 
            // pageFooter
            // 
            this.pageFooter.Name = "pageFooter";
            // 
            // reportHeader1
            // 
            this.reportHeader1.Controls.AddRange(new ARControl[] {
            this.reportTitle,
            this.filteredBy,
            this.dateRun});
            this.reportHeader1.Height = 0.8854163F;
            this.reportHeader1.Name = "reportHeader1";
            // 
            // reportTitle
            // 
            this.reportTitle.Height = 0.198F;
            this.reportTitle.Left = 0F;
            this.reportTitle.Name = "reportTitle";
            this.reportTitle.Text = "report title";
            this.reportTitle.Top = 0.07300001F;
            this.reportTitle.Width = 8F;
            // 
            // filteredBy
            // 
            this.filteredBy.Height = 0.198F;
            this.filteredBy.Left = 0F;
            this.filteredBy.Name = "filteredBy";
            this.filteredBy.Text = "filtered by";
            this.filteredBy.Top = 0.344F;
            this.filteredBy.Width = 8F;
            // 
            // dateRun
            // 
            this.dateRun.Height = 0.198F;
            this.dateRun.Left = 0F;
            this.dateRun.Name = "dateRun";
            this.dateRun.Text = "date run";
            this.dateRun.Top = 0.5930001F;
            this.dateRun.Width = 7F;
            // 
            // reportFooter1
            // 
            this.reportFooter1.Height = 0.4166667F;
            this.reportFooter1.Name = "reportFooter1";
            // 
            // groupHeader1
            // 
            this.groupHeader1.Controls.AddRange(new ARControl[] {
            this.groupHeaderTextbox});
            this.groupHeader1.Height = 0.375F;
            this.groupHeader1.Name = "groupHeader1";
            // 
            // groupHeaderTextbox
            // 
            this.groupHeaderTextbox.DataField = "";
            this.groupHeaderTextbox.DistinctField = "";
            this.groupHeaderTextbox.Height = 0.2F;
            this.groupHeaderTextbox.Left = 0.2410001F;
            this.groupHeaderTextbox.Name = "groupHeaderTextbox";
            this.groupHeaderTextbox.Style = "background-color: LightGrey; color: Black";
            this.groupHeaderTextbox.SummaryGroup = "";
            this.groupHeaderTextbox.Text = "textBox1";
            this.groupHeaderTextbox.Top = 0.083F;
            this.groupHeaderTextbox.Width = 6.759F;
            // 
            // groupFooter1
            // 
            this.groupFooter1.CanShrink = true;
            this.groupFooter1.Controls.AddRange(new ARControl[] {
            this.lblTotalLabel,
            this.txtTotalItems,
            this.line1,
            this.lblTotalLabel2,
            this.line2});
            this.groupFooter1.Height = 0.8833333F;
            this.groupFooter1.Name = "groupFooter1";
            // 
            // lblTotalLabel
            // 
            this.lblTotalLabel.DataField = "TotalLabel";
            this.lblTotalLabel.Height = 0.2F;
            this.lblTotalLabel.HyperLink = null;
            this.lblTotalLabel.Left = 0.241F;
            this.lblTotalLabel.Name = "lblTotalLabel";
            this.lblTotalLabel.Style = "color: Black; text-align: left";
            this.lblTotalLabel.Text = "Grouping Total1";
            this.lblTotalLabel.Top = 0.09200001F;
            this.lblTotalLabel.Width = 6.759F;
            // 
            // txtTotalItems
            // 
            this.txtTotalItems.DataField = "";
            this.txtTotalItems.DistinctField = "";
            this.txtTotalItems.Height = 0.2F;
            this.txtTotalItems.Left = 4.784F;
            this.txtTotalItems.Name = "txtTotalItems";
            this.txtTotalItems.Style = "color: Black; text-align: right";
            this.txtTotalItems.SummaryFunc = GrapeCity.ActiveReports.SectionReportModel.SummaryFunc.Count;
            this.txtTotalItems.SummaryGroup = "groupHeader1";
            this.txtTotalItems.SummaryRunning = GrapeCity.ActiveReports.SectionReportModel.SummaryRunning.Group;
            this.txtTotalItems.SummaryType = GrapeCity.ActiveReports.SectionReportModel.SummaryType.GroupTotal;
            this.txtTotalItems.Text = "Total Items";
            this.txtTotalItems.Top = 0.351F;
            this.txtTotalItems.Width = 0.6999998F;
            // 
            // line1
            // 
            this.line1.Height = 0F;
            this.line1.Left = 0.241F;
            this.line1.LineWeight = 3F;
            this.line1.Name = "line1";
            this.line1.Top = 0F;
            this.line1.Width = 6.759F;
            this.line1.X1 = 0.241F;
            this.line1.X2 = 7F;
            this.line1.Y1 = 0F;
            this.line1.Y2 = 0F;
            // 
            // lblTotalLabel2
            // 
            this.lblTotalLabel2.DataField = "";
            this.lblTotalLabel2.Height = 0.2F;
            this.lblTotalLabel2.HyperLink = null;
            this.lblTotalLabel2.Left = 0.241F;
            this.lblTotalLabel2.Name = "lblTotalLabel2";
            this.lblTotalLabel2.Style = "color: Black; text-align: right";
            this.lblTotalLabel2.Text = "Grouping Total 2";
            this.lblTotalLabel2.Top = 0.351F;
            this.lblTotalLabel2.Width = 4.475F;
            // 
            // line2
            // 
            this.line2.Height = 0F;
            this.line2.Left = 0.241F;
            this.line2.LineWeight = 3F;
            this.line2.Name = "line2";
            this.line2.Top = 0.608F;
            this.line2.Width = 6.759F;
            this.line2.X1 = 0.241F;
            this.line2.X2 = 7F;
            this.line2.Y1 = 0.608F;
            this.line2.Y2 = 0.608F;
            // 
            // StandardSectionReport
            // 
            this.PageSettings.Margins.Bottom = 0.2F;
            this.PageSettings.Margins.Left = 0.2F;
            this.PageSettings.Margins.Right = 0.2F;
            this.PageSettings.Margins.Top = 0.2F;
            this.PageSettings.PaperHeight = 11F;
            this.PageSettings.PaperWidth = 8.5F;
            this.PrintWidth = 8.0625F;
            this.Sections.Add(this.reportHeader1);
            this.Sections.Add(this.pageHeader);
            this.Sections.Add(this.groupHeader1);
            this.Sections.Add(this.detail);
            this.Sections.Add(this.groupFooter1);
            this.Sections.Add(this.pageFooter);
            this.Sections.Add(this.reportFooter1);
            this.StyleSheet.Add(new StyleSheetRule("font-family: Arial; font-style: normal; text-decoration: none; font-weight: normal; font-size: 10pt; color: Black", "Normal"));
            this.StyleSheet.Add(new StyleSheetRule("font-size: 16pt; font-weight: bold", "Heading1", "Normal"));
            this.StyleSheet.Add(new StyleSheetRule("font-family: Times New Roman; font-size: 14pt; font-weight: bold; font-style: italic", "Heading2", "Normal"));
            this.StyleSheet.Add(new StyleSheetRule("font-size: 13pt; font-weight: bold", "Heading3", "Normal"));
            ((System.ComponentModel.ISupportInitialize)(this.reportTitle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.filteredBy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateRun)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupHeaderTextbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTotalLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtTotalItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblTotalLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.FetchData += new FetchEventHandler(this.OnFetchData);
            this.DataInitialize += new System.EventHandler(this.OnDataInitialize);

        }
        #endregion
    }

    /// <summary>
    /// Pairs a column's page-header label with its detail text box. Name keeps the static name with
    /// its spaces.
    /// </summary>
    class ReportColumn
    {
        public string Name;
        public TextBox ColumnLabel;
        public TextBox ColumnTextBox;
    }
}
