/*
 * Turns raw report rows (string arrays) into a typed DataView for a filtered data grid, and keeps
 * the grid's sort and filter across refreshes. HandleReportData drives the path: it picks the
 * non-grouping headers with their raw column indices, optionally computes a condition cell for
 * each row, builds a typed DataTable, carries over the previous sort, sets the current row filter
 * on the UI thread and publishes the view. mActiveHeaders and mActiveHeaderRawIndices are set on
 * each refresh and read by the header lookups and the condition code. One lock serializes
 * refreshes with the table copies taken for export and column reads. InsertConditionColumns must
 * run on the report tree before data arrives, or the condition column is not filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;

using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.LocalizedText;
using Common;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.DataGridControl
{
    public class ReportDataGridVM : AbstractFilteredDataGridColumns
    {
        /// <summary>
        /// Guards CurrentReport, the active header lists and the view while a refresh replaces them
        /// or an export or column read copies the table.
        /// </summary>
        readonly object mReportDataLock = new object();

        public ReportDataGridVM(IDisplayManagerInfo info)
            : base(info)
        {
        }

        #region properties

        DataView mReportDataView;

        /// <summary>
        /// Bound by the grid; setting it raises change notification, and null empties the grid.
        /// </summary>
        public DataView ReportDataView
        {
            get { return mReportDataView; }
            private set
            {
                mReportDataView = value;
                OnPropertyChanged("ReportDataView");
            }
        }

        public void ClearData()
        {
            ReportDataView = null;
        }

        /// <summary>
        /// Set on each HandleReportData call; ExportToExcel uses its name and root node.
        /// </summary>
        public AbstractReport CurrentReport { get; private set; }

        #endregion

        #region methods

        /// <param name="numSortColumns">Number of columns included in the sort order.
        /// Ordering after this many columns will be arbitrary.</param>
        public void HandleReportData(List<string[]> reportData, AbstractReport currentReport, int numSortColumns = 3)
        {
            DataView reportView;
            lock (mReportDataLock)
            {
                CurrentReport = currentReport;
                var (nonGroupingHeadersWithIndices, activeHeaders, activeHeadersLocalName) = GetActiveHeadersWithIndex(currentReport);

                // These must be set before HandleConditionData, which looks up header positions in
                // mActiveHeaders and maps them through mActiveHeaderRawIndices.
                mActiveHeaders = activeHeaders;
                mActiveHeaderRawIndices = nonGroupingHeadersWithIndices.Select(hwi => hwi.reportColumnIndex).ToList();

                //this has to be before CreateDataView because it fills in the condition column of each row
                if (mIncludeConditionColumn)
                {
                    HandleConditionData(reportData);
                }
                reportView = CreateDataView(reportData, nonGroupingHeadersWithIndices).DefaultView;
                // ReportDataView still holds the previous view at this point, so that view's sort
                // is the source for the new one.
                CopyDataViewSorts(ReportDataView, reportView, activeHeadersLocalName, numSortColumns);
                ClearInactiveFilterColumns(activeHeadersLocalName);

                // The filter is set on the UI thread before the view is assigned to
                // ReportDataView.
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => reportView.RowFilter = RowFilter);
                ReportDataView = reportView;
            }
        }

        /// <summary>
        /// Parallel lists indexed by display column: mActiveHeaders[i] is the header of grid column
        /// i, and mActiveHeaderRawIndices[i] is that column's position in each raw data row.
        /// </summary>
        List<ReportHeader> mActiveHeaders;
        List<int> mActiveHeaderRawIndices;

        /// <summary>
        /// Returns three parallel lists over the same headers, in report order: each header with
        /// its raw index, the headers alone, and their localized names.
        /// </summary>
        private (List<(ReportHeader reportHeader, int reportColumnIndex)> nonGroupingHeadersWithIndices,
            List<ReportHeader> activeHeaders,
            List<string> activeHeadersLocalName) GetActiveHeadersWithIndex(AbstractReport report)
        {
            // Indices are taken before grouping headers are dropped, so each index points into the
            // raw row; for headers [GroupBy, Tool, Status] the result is (Tool,1), (Status,2).
            var nonGroupingHeadersWithIndices = report.GetReportHeaders(true, true, out _)
                .Select((ReportHeader hdr, int idx) => (hdr, idx))
                .Where(x => !x.hdr.Name.IsGroupByHeader())
                .ToList();

            if (mHiddenConditionHeaders != null)
            {
                // Marks the condition helper headers NotForDisplay on the shared header objects;
                // they stay in the lists and in the table so the condition code can still read
                // them.
                nonGroupingHeadersWithIndices.Where(hwi => mHiddenConditionHeaders.Contains(hwi.hdr.Name))
                    .ToList()
                    .ForEach(hwi => hwi.hdr.NotForDisplay = true);
            }

            return (nonGroupingHeadersWithIndices, 
                nonGroupingHeadersWithIndices.Select(hwi => hwi.hdr).ToList(), 
                nonGroupingHeadersWithIndices.Select(hwi => hwi.hdr.GetLocalizedName()).ToList());
        }

        /// <summary>
        /// Builds one table column per active header, named by its localized name and typed by the
        /// header's column data type, then fills one table row per raw row.
        /// </summary>
        private DataTable CreateDataView(List<string[]> reportData, 
            List<(ReportHeader reportHeader, int reportColumnIndex)> nonGroupingHeadersWithIndices)
        {
            var reportDataTable = new DataTable();
            TypeConverter[] converters = new TypeConverter[nonGroupingHeadersWithIndices.Count];
            foreach (var (header, _) in nonGroupingHeadersWithIndices)
            {
                reportDataTable.Columns.Add(header.GetLocalizedName());
                var type = header.Name.GetColumnDataType();
                // Columns.Count - 1 is the index of the column just added, so each converter lines
                // up with its loop position.
                converters[reportDataTable.Columns.Count - 1] = (type == null) ? null : TypeDescriptor.GetConverter(type);
                // A header with no data type gets a string column, and every cell in it is set to
                // the error text below.
                reportDataTable.Columns[reportDataTable.Columns.Count - 1].DataType = type ?? typeof(string);
            }

            foreach (var strArr in reportData)
            {
                var row = reportDataTable.NewRow();
                for (int i = 0; i < nonGroupingHeadersWithIndices.Count; ++i)
                {
                    // Reads the cell from the raw row by raw index, not by display position.
                    var data = strArr[nonGroupingHeadersWithIndices[i].reportColumnIndex];
                    try
                    {
                        if (converters[i] == null)
                        {
                            row[i] = GUIStrings.Error;
                        }
                        else if (!string.IsNullOrEmpty(data)) 
                        {
                            // Null or empty values are skipped and stay DBNull. A value that fails
                            // to convert is logged and its cell also stays empty, so one bad cell
                            // does not drop the row.
                            row[i] = converters[i].ConvertFromString(data);
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Write(exc);
                    }
                }

                reportDataTable.Rows.Add(row);
            }

            return reportDataTable;
        }

        /// <summary>
        /// Keeps the user's sort across refreshes only when the old and new tables have the same
        /// column names in the same order. Otherwise, or when the old sort is null, the default
        /// applies: for names [Tool, Location, Status, Time] and 3 sort columns it is "[Tool] ASC,
        /// [Location] ASC, [Status] ASC". Errors are logged.
        /// </summary>
        void CopyDataViewSorts(DataView source, DataView destination, List<string> activeHeadersLocalName, int numSortColumns)
        {
            //local function to get what the default sort is
            string GetDefaultSearchString() => string.Join(", ", 
                activeHeadersLocalName.Take(numSortColumns).Select(h => "[" + h + "] ASC"));
            try
            {
                // There is nothing to sort when the new view has no table.
                if(destination?.Table?.Columns == null)
                {
                    return;
                }

                //if the table is null or the columns don't match
                if (source?.Table?.Columns == null || source.Table.Columns.Count != destination.Table.Columns.Count)
                {
                    destination.Sort = GetDefaultSearchString();
                }
                else
                {
                    for (int i = 0; i < source.Table.Columns.Count; i++)
                    {
                        if (source.Table.Columns[i].ColumnName != destination.Table.Columns[i].ColumnName)
                        {
                            destination.Sort = GetDefaultSearchString();
                            return;
                        }
                    }
                    //the column names in the new table match the name of the old table.
                    //copy the sort
                    destination.Sort = source.Sort ?? GetDefaultSearchString();
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        public bool IsFiltered => ColumnFilterActive;

        public void ClearFilters()
        {
            ClearDataGridColumnFilters();
        }

        /// <param name="index">Index of header in data</param>
        public ReportHeader GetReportHeader(int index)
        {
            // The index is a display column position; an index past the last header, or no data
            // loaded yet, gives null.
            if (mActiveHeaders != null && index < mActiveHeaders.Count)
            {
                return mActiveHeaders[index];
            }
            
            return null;
        }

        /// <param name="displayName">Header name in data</param>
        public ReportHeader GetReportHeader(string displayName)
        {
            if (mActiveHeaders != null)
            {
                // Matches on the localized name, which is also the table column name; the first
                // match wins.
                return mActiveHeaders.FirstOrDefault(h => h.GetLocalizedName() == displayName);
            }
            
            return null;
        }

        /// <summary>
        /// Supplied by the view; ExportToExcel calls it for the spreadsheet column widths.
        /// </summary>
        public Func<List<double>> ColumnWidthsGetter { get; set; }

        #endregion methods

        #region abstract methods implementation

        /// <summary>
        /// Called when the column filters change; it reapplies RowFilter to the current view
        /// asynchronously on the UI thread.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() => ReportDataView.RowFilter = RowFilter);
        }

        /// <summary>
        /// Replaces the grid content with a one-column, one-row table and leaves CurrentReport and
        /// the header lists unchanged.
        /// </summary>
        public void CreateSingleElementDataGrid(string header, string data)
        {
            var table = new DataTable();
            table.Columns.Add(header);

            DataRow row = table.NewRow();
            row[0] = data;
            table.Rows.Add(row);
            ReportDataView = table.DefaultView;
        } 

        public void ExportToExcel(string title)
        {
            // With no title given, the current report's name is used for the sheet and for the
            // default file name.
            title = title ?? CurrentReport.Name;
            new FilePickerOverlayVM(GUIStrings.FileSavePrompt, FilePickerTypes.Spreadsheet, false, (filepath) =>
            {
                mInfo.ErrorHandlerFactory.Invoke(() =>
                {
                    // A null path from the picker ends the export without writing anything.
                    if (filepath == null)
                    {
                        return;
                    }

                    lock (mReportDataLock)
                    {
                        // The table copy and the header lines (active filters and run time) are
                        // built under the lock, so a refresh cannot swap the data midway.
                        global::Reports.ExcelExporter.ExcelExporterFactory(title, new List<string>()
                    {
                        ToolControlReports.FormatHelper.FilteredByFormattedGetter(mInfo.CurrentLocation, CurrentReport.RootNode, FilterDisplaysGetter(), false),
                        ToolControlReports.FormatHelper.RunTimeFormattedGetter(null)
                    }, ColumnWidthsGetter(), TableGetter()).Execute(filepath, true);
                    }
                    new MessageOverlayVM(GUIStrings.ExportComplete, mInfo).Launch();
                }, ConditionLocations.T1449, null);
            }, mInfo, FormatHelper.ExportDefaultFilenameGetter(title)).Launch();
        }

        #endregion

        /// <summary>
        /// ToTable copies only the rows visible through the view, in its sort order, so exports and
        /// column reads follow the grid's filter and sort.
        /// </summary>
        System.Data.DataTable TableGetter()
        {
            lock (mReportDataLock)
            {
                return ReportDataView.ToTable();
            }
        }

        /// <summary>
        /// Returns one string for each visible row under the given header, or null when that header
        /// is not active.
        /// </summary>
        public List<string> GetColumnData(ReportHeadersEnum headerType)
        {
            var headerName = mActiveHeaders.FirstOrDefault(header => header.Name == headerType)?.GetLocalizedName();
            if(headerName == null)
            {
                return null;
            }

            // Rows are read by column name, which is the header's localized name.
            return TableGetter().Rows.Cast<DataRow>().Select(row => row[headerName].ToString()).ToList();
        }

        #region condition status view

        private const int TOOL_CONDITION_INDEX = 0;
        private bool mIncludeConditionColumn = false;
        private List<ReportHeadersEnum> mHiddenConditionHeaders;

        /// <summary>
        /// Turns on the condition column for later HandleReportData calls. ConditionView is
        /// inserted first in the tree; ToolStatus and IssuedTime are appended as inputs and then
        /// hidden through mHiddenConditionHeaders.
        /// </summary>
        public void InsertConditionColumns(ReportTreeNode rootNode)
        {
            mIncludeConditionColumn = true;

            //adding it as the first Child for rootNode makes it much easier to highlight
            rootNode.Children.Insert(0, new ReportTreeNode(rootNode, ReportHeadersEnum.ConditionView, display: true));
            rootNode.Children.Add(new ReportTreeNode(rootNode, ReportHeadersEnum.ToolStatus, display: true));
            rootNode.Children.Add(new ReportTreeNode(rootNode, ReportHeadersEnum.IssuedTime, display: true));

            mHiddenConditionHeaders = new List<ReportHeadersEnum> { ReportHeadersEnum.ToolStatus, ReportHeadersEnum.IssuedTime};
        }

        /// <summary>
        /// Returns the header's display position and also writes it to headerIndex. A missing
        /// header is logged as critical, gives null and leaves headerIndex at -1.
        /// </summary>
        int? TryGetHeaderIndex(ReportHeadersEnum headerType, out int headerIndex)
        {
            headerIndex = -1;
            ReportHeader header = mActiveHeaders.FirstOrDefault(h => h.Name == headerType);
            if (header == null)
            {
                Log.Write(Log.Type.CRITICAL, string.Format("{0} unexpectedly missing", headerType));
                return null;
            }
            headerIndex = mActiveHeaders.IndexOf(header);
            return headerIndex;
        }

        private int toolConditionIndex, toolStatusIndex, issuedTimeIndex;
        List<int> alertStatusTypes, mobStatusTypes;
        /// <summary>
        /// Overwrites the ConditionView cell in each raw row. Display positions are mapped to
        /// their raw array indices before the rows are read.
        /// </summary>
        private void HandleConditionData(List<string[]> reportData)
        {
            // If any of the three headers is missing, condition handling is skipped and the rows
            // are left untouched.
            if(TryGetHeaderIndex(ReportHeadersEnum.ConditionView, out toolConditionIndex) == null
                || TryGetHeaderIndex(ReportHeadersEnum.ToolStatus, out toolStatusIndex) == null
                || TryGetHeaderIndex(ReportHeadersEnum.IssuedTime, out issuedTimeIndex) == null)
            {
                return;
            }
            // Converts display positions to raw indices; for example, display position 0 with raw
            // index 1 means the code reads row[1].
            toolConditionIndex = mActiveHeaderRawIndices[toolConditionIndex];
            toolStatusIndex = mActiveHeaderRawIndices[toolStatusIndex];
            issuedTimeIndex = mActiveHeaderRawIndices[issuedTimeIndex];
            List<WcfStatusType> statusTypes;
            // Status types are reloaded from the database on every refresh.
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                statusTypes = new WcfStatusTypeGetter(connection).GetAll();
            }
            // Ids of the status types whose behavior generates an alert, and of those whose
            // behavior hides tool status.
            alertStatusTypes = statusTypes.Where(st => st.Behavior.GetGenerateAlert()).Select(st => st.Id).ToList();
            mobStatusTypes = statusTypes.Where(st => st.Behavior.GetHideToolStatus()).Select(st => st.Id).ToList();

            reportData.ForEach(row =>
            {
                var statusTypeIds = new List<int>();
                if (row[toolStatusIndex] != null)
                {
                    // The ToolStatus cell holds a comma-separated list of ids, so "3,7" gives [3,
                    // 7]; a null cell means the row has no statuses.
                    statusTypeIds.AddRange(row[toolStatusIndex].Split(',').Select(id => int.Parse(id)));
                }

                // Each set-based flag is true when the row has any id from that set, and any
                // IssuedTime value counts as issued. The result is written into the ConditionView
                // cell as sort code, delimiter and enum value.
                var viewType = ToolControlSystem.ConditionViewHelper.UpdateConditionView(
                    alertStatusTypes.Intersect(statusTypeIds).Count() > 0,
                    mobStatusTypes.Intersect(statusTypeIds).Count() > 0,
                    row[issuedTimeIndex] != null,
                    false, //bool hasPreAlert,
                    false, //bool hasStatusClocks,
                    false, //bool hasSchedStatusClocks,
                    statusTypeIds.Contains(32),
                    statusTypeIds.Contains(35),
                    statusTypeIds.Contains(34)
                );

                //Add the text
                //separate string split with a character that isn't a number so parsing it back causes an error
                row[toolConditionIndex] = $"{viewType.SortCode()}{SORTED_CONDITION_TYPE_DELIMITER}{(int)viewType}"; 
            });
        }

        /// <summary>
        /// Separates the sort code from the enum value written to each ConditionView cell.
        /// </summary>
        private const char SORTED_CONDITION_TYPE_DELIMITER = ',';
        /// <summary>
        /// Reads the enum value back from a condition cell: "3,7" splits into ["3", "7"] and
        /// returns (ConditionViewTypes)7. A null string, a string with no delimiter or a
        /// non-numeric second part gives NoCondition.
        /// </summary>
        public static ConditionViewTypes ExtractConditionTypeFromSortString(string sortString)
        {
            if(sortString != null)
            {
                var parts = sortString.Split(SORTED_CONDITION_TYPE_DELIMITER);
                if (parts.Length >= 2 && int.TryParse(parts[1], out var index))
                {
                    return (ConditionViewTypes) index;
                }
            }

            return ConditionViewTypes.NoCondition;
        }

        #endregion
    }
}
