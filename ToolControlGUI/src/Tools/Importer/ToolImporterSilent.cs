using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Same import as ToolImporter, but it starts the import automatically from a given file.
    /// It's called "Silent" because it's done without any manual intervention or pop ups.
    /// </summary>
    public class ToolImporterSilent : ToolImporter
    {
        /// <summary>
        /// Path of the spreadsheet read by LaunchFileDialog; the constructor accepts null, but
        /// nothing reads the file until the import starts.
        /// </summary>
        private readonly string mAutoImportFilePath;

        public ToolImporterSilent(
            int deviceLocationId,
            IDisplayManagerInfo info,
            int? topLevelParentId = null,
            WcfToolsParentChild[] topLevelParentExistingChildren = null,
            int? topLevelParentHomeLocationId = null,
            string autoImportFilePath = null)
            : base(deviceLocationId, info, topLevelParentId, topLevelParentExistingChildren, topLevelParentHomeLocationId)
        {
            mAutoImportFilePath = autoImportFilePath;
        }

        /// <summary>
        /// Builds the field list from the enum names instead of localized titles, so headers must
        /// match those names. The getters are created with createWithoutPrompts so missing
        /// locations and units are added without asking.
        /// </summary>
        public override void StartImportProcess()
        {
            Fields = Enum.GetValues(typeof(ToolImportMappableFields))
                .Cast<ToolImportMappableFields>()
                .Select(f => new NameId((int)f, f.ToString())).ToList();

            // The getters only use the connection while they are constructed, so the connection
            // can be disposed before the import starts.
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                mLocationGetter = new LocationGetter(mInfo, connection, mDeviceLocationId, createWithoutPrompts: true);
                mUnitsGetter = new UnitsGetter(mInfo, connection, createWithoutPrompts: true);
            }
            LaunchFileDialog();
        }

        /// <summary>
        /// Replaces the file dialog. The first table's row 0 is read as headers, and the import
        /// starts at row 1.
        /// </summary>
        protected override void LaunchFileDialog()
        {
            var dataSet = LoadDataSetFromFile(mAutoImportFilePath);
            var fieldMap = ExtractMappedColumnsFromDataSet(dataSet);
            ExecuteImport(dataSet.Tables[0], startingRow: 1, mappedColumns: fieldMap);
        }

        /// <summary>
        /// <see cref="ToolImporter.MatchColumnToField"/> assumes there is a user-interface component to handle when a column name doesn't match a known field name, but also expects the field names to be localized, and for the first table row to be column headers.
        /// For the silent importer, we don't expect any UI and can assume columns are uniquly named, and need to match the enum name, ignoring case.
        /// </summary>
        private NameId[] ExtractMappedColumnsFromDataSet(DataSet dataSet)
        {
            // Only the first sheet is used. Row 0 must exist, otherwise Rows[0] throws.
            var table = dataSet.Tables[0];
            var columns = table.Rows[0].ItemArray;
            var mappedColumns = new NameId[table.Columns.Count];

            for (int i = 0; i < mappedColumns.Length; i++)
            {
                // A null entry means the column is ignored. This covers blank headers and headers
                // that match no field.
                mappedColumns[i] = null;
                string colHeader = columns[i].ToString();
                if (!string.IsNullOrWhiteSpace(colHeader))
                {
                    // Matching ignores case, so a "partnumber" header maps to PartNumber. When
                    // several columns share a name, each of them gets the same field.
                    NameId field = Fields.FirstOrDefault(f => string.Equals(f.DisplayName, colHeader, StringComparison.OrdinalIgnoreCase));
                    if (field != null)
                    {
                        mappedColumns[i] = field;
                    }
                }
            }
            return mappedColumns;
        }

        /// <summary>
        /// The same handler as the base class, with dialogs suppressed because no one is present to
        /// answer them.
        /// </summary>
        protected override void HandleKitTemplateUpdates(List<WcfToolChangeUpdate> toolUpdates)
        {
            new KitTemplateUpdateHandler(
                mInfo,
                toolUpdates,
                mParentGetter.TopLevelParentUpdate?.Id,
                suppressDialogs: true).Start();
        }

        /// <summary>
        /// The message is written to the log instead of an overlay, so a silent run never blocks on
        /// a popup.
        /// </summary>
        protected override void ShowGenericUserMessage(string messageText)
        {
            Common.Log.Write("Suppressing user message (silent mode):\n" + messageText);
        }
    }
}
