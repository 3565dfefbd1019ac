/*
 * Reads rows from a table the user picks and turns each row into a master tool update. The part
 * number column finds a durable default tool, and that tool's default master ID is the target. An
 * optional tolerance column sets that master tool's default tolerance, and an optional constants
 * column supplies its signature constants string. The constructor sets the mappable fields and
 * opens the file dialog. ExecuteImport receives the table, the first data row and the column
 * mapping. Unknown part numbers are collected and skipped, all updates go to the service in one
 * MasterToolGuiUpdater call, and a message reports how many rows were skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    internal class PocketSignatureConstantsImporter : AbstractImporter
    {
        /// <summary>
        /// The numeric values of these members are the IDs stored in Fields and passed to
        /// FindMappedColumn, so reordering the members changes which mapping each ID means.
        /// </summary>
        private enum PocketSignatureConstantsImportMappableFields
        {
            DefaultPartNumber,
            PocketSignatureConstants,
            Tolerance
        }
        
        
        public PocketSignatureConstantsImporter(IDisplayManagerInfo info) : base(info)
        {
            // Fields are sorted by display name for the mapping list, so list order does not
            // follow enum order; each entry is matched by its ID instead.
            Fields = new List<NameId>
            {
                new NameId((int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber, 
                    "Default Part Number"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, 
                    "Constants"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.Tolerance, 
                    "Default Tolerance")

            }.OrderBy(f => f.DisplayName).ToList();

            // The file dialog opens as soon as the importer is built, so constructing one starts
            // the import flow.
            LaunchFileDialog();
        }
        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.PocketSignatureConstantsImport_SelectHeaderRowCommand;
        
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.PocketSignatureConstantsImport_HeaderChoiceChangeCommand;
        
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.PocketSignatureConstantsImport_ExecuteImport;
        public override string DisplayName => GUIStrings.MasterTool + " (" + GUIStrings.Update + ")";

        public override List<NameId> Fields { get; protected set; }
        
        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            var tableRows = new List<DataRow>();
            // If startingRow is at or past the row count, no rows are processed, but the log line
            // and the service call still run with an empty list.
            for (var i = startingRow; i < table.Rows.Count; i++)
            {
                tableRows.Add(table.Rows[i]);
            }

            var mappedColumnPartNumber = FindMappedColumn(
                (int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber ,mappedColumns);

            var mappedColumnSignatureConstants = FindMappedColumn(
                (int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, mappedColumns);

            var mappedColumnDefaultTolerance = FindMappedColumn(
                (int)PocketSignatureConstantsImportMappableFields.Tolerance, mappedColumns);

            var invalidPartNumbers = new List<string>();
            var updates = new List<WcfMasterToolUpdate>();
            // One connection serves both getters for the whole loop and is disposed before the
            // service call.
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var defaultToolGetter =
                    new WcfDefaultToolGetter(dbConnection: connection, inheritedAlias: null, leftJoinToParent: null);
                var masterToolGetter =
                    new WcfMasterToolGetter(dbConnection: connection, mInfo.UserDefinedFieldCache, inheritedAlias: null, leftJoinToParent: null);
                foreach (var row in tableRows)
                {
                    try
                    {
                        // If this throws a ToolControlException, the catch below appends the row
                        // number and rethrows. That ends the import before any update is sent,
                        // because the service call comes after the loop.
                        var partNumber = 
                            GetRequiredStringField(
                                row, 
                                mappedColumnPartNumber, 
                                FieldTypes.PartNumber | FieldTypes.PartNumber, 
                                ConditionLocations.PocketSignatureConstantsImportMissingRequiredPartNumber
                                );
                        
                        var signatureConstants = GetOptionalStringField(row, mappedColumnSignatureConstants);
                        var defaultToleranceString = GetOptionalStringField(row, mappedColumnDefaultTolerance);

                        var defaultTool = defaultToolGetter.GetByPartNumberAndIssueBehavior(
                            partNumber: partNumber, issueBehavior: IssueBehavior.Durable);

                        if (defaultTool == null)
                        {
                            invalidPartNumbers.Add(partNumber);
                            continue;
                        }
                        
                        var masterToolId = defaultTool.MasterIdDefault;

                        WcfMasterTool masterToolUpdate = null;
                        // The master tool is loaded only when the cell parses as an integer. An
                        // empty, missing or non-numeric cell such as 2.5 leaves MasterTool null in
                        // the update.
                        if (int.TryParse(defaultToleranceString, out var defaultTolerance))
                        {
                            masterToolUpdate = masterToolGetter.GetByPrimaryKey(masterToolId);
                            masterToolUpdate.DefaultTolerance = defaultTolerance;
                        }

                        WcfMasterToolData masterToolDataUpdate = null;
                        // The constants entry is built whenever FindMappedColumn returned a value
                        // above zero, even for an empty cell, so SignatureConstants then carries
                        // whatever GetOptionalStringField returned for that cell.
                        if (mappedColumnSignatureConstants > 0)
                        {
                            masterToolDataUpdate = new WcfMasterToolData()
                            {
                                MasterToolId = masterToolId,
                                SignatureConstants = signatureConstants
                            };
                        }

                        // Each known part number yields one update, even when both MasterTool and
                        // MasterToolData are null.
                        updates.Add(new WcfMasterToolUpdate(masterToolId)
                        {
                            MasterTool = masterToolUpdate,
                            MasterToolData = masterToolDataUpdate
                        });
                        
                    }
                    catch (ToolControlException exc)
                    {
                        // Rows.IndexOf gives the zero-based position in the table, so adding 1
                        // reports a one-based row. For example, the third DataRow shows as row 3
                        // whatever startingRow was.
                        exc.Condition.Details += string.Format("({0}: {1})",
                            GUIStrings.Row,
                            table.Rows.IndexOf(row) + 1
                        );
                        throw;
                    }
                }           
                // This line is written even when no part number was skipped, leaving nothing after
                // the colon.
                Log.Write(Log.Type.General, "Part Numbers not in system and ignored: " + string.Join(", ", invalidPartNumbers));
            }
            var guiUpdater = new MasterToolGuiUpdater(updates, null, mInfo.UserDefinedFieldCache);
            guiUpdater.SendUpdateToService(mInfo);
            
            // The overlay shows skipped rows over processed rows; for example, 2 unknown part
            // numbers among 40 rows reads Count = 2/40.
            if(invalidPartNumbers.Count > 0)
            new MessageOverlayVM(
                string.Format("Ignoring part numbers not found in system. ({0} = {1}/{2})",
                    GUIStrings.Count,
                    invalidPartNumbers.Count,
                    tableRows.Count),
                mInfo)
                .Launch();
        }
    }
}
