/*
 * Imports tools from a table. Each mapped row is turned into tool change updates, and the whole
 * batch is sent to the updater once. The constructor reads the local device's inventory location
 * and creates most getters. StartImportProcess builds the list of mappable fields and creates the
 * location and units getters, which need an open connection, so it must run before ExecuteImport.
 * ExecuteImport restarts every getter with the column mapping and processes rows from a queue that
 * the parent getter may change. A row whose parent resolves is nested in that parent's KitTools
 * instead of being listed on its own. Any error is rethrown with the 1-based table row number
 * appended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Interop;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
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
    /// Both methods throw NotImplementedException for an enum value not listed, so a new
    /// ToolImportMappableFields member must be added to both switches.
    /// </summary>
    public static class ToolImportMappableFieldsExtensionMethods
    {
        public static bool IsPartNumberAlternate(this ToolImportMappableFields field)
        {
            switch (field)
            {
                case ToolImportMappableFields.CustomerID:
                case ToolImportMappableFields.Tag:
                case ToolImportMappableFields.Description:
                case ToolImportMappableFields.SerialNumber:
                case ToolImportMappableFields.UserDefinedField01:
                case ToolImportMappableFields.UserDefinedField02:
                    return true;
                case ToolImportMappableFields.PartNumber:
                case ToolImportMappableFields.ParentKey:
                case ToolImportMappableFields.Quantity:
                case ToolImportMappableFields.Location:
                case ToolImportMappableFields.IssueBehavior:
                case ToolImportMappableFields.ParentReference:
                case ToolImportMappableFields.Units:
                    return false;
                default:
                    throw new NotImplementedException(field.ToString());
            }
        }

        /// <summary>
        /// Unlike IsPartNumberAlternate, PartNumber and ParentKey count here and Description does
        /// not.
        /// </summary>
        public static bool IsValidParentKey(this ToolImportMappableFields field)
        {
            switch (field)
            {
                case ToolImportMappableFields.PartNumber:
                case ToolImportMappableFields.CustomerID:
                case ToolImportMappableFields.Tag:
                case ToolImportMappableFields.ParentKey:
                case ToolImportMappableFields.SerialNumber:
                case ToolImportMappableFields.UserDefinedField01:
                case ToolImportMappableFields.UserDefinedField02:
                    return true;
                case ToolImportMappableFields.Description:
                case ToolImportMappableFields.Quantity:
                case ToolImportMappableFields.Location:
                case ToolImportMappableFields.IssueBehavior:
                case ToolImportMappableFields.ParentReference:
                case ToolImportMappableFields.Units:
                    return false;
                default:
                    throw new NotImplementedException(field.ToString());
            }
        }
    }

    public class ToolImporter : AbstractImporter
    {
        #region Members and Getters (And Setters)

        /// <summary>
        /// Location of the device the import is for; compared with mLocalLocationId to tell a local
        /// import from a remote one.
        /// </summary>
        protected int mDeviceLocationId;

        /// <summary>
        /// Inventory location id of the current device, if any.
        /// </summary>
        protected int? mLocalLocationId;

        /// <summary>
        /// mLocationGetter and mUnitsGetter stay null until StartImportProcess assigns them.
        /// </summary>
        internal LocationGetter mLocationGetter;
        internal IssueBehaviorGetter mIssueBehaviorGetter;
        internal ParentGetter mParentGetter;
        internal QuantityGetter mQuantityGetter;
        internal UnitsGetter mUnitsGetter;
        internal PartNumberGetter mPartNumberGetter;
        #endregion

        //Mappable Fields
        public override List<NameId> Fields { get; protected set; }

        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.ToolImporterSelectHeaderRowCommand;

        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.ToolImporterHeaderChoiceChangeCommand;

        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.ToolImporterImportExecute;

        public override string DisplayName { get; } = GUIStrings.Tools;

        #region Constructors
        public ToolImporter(int deviceLocationId, IDisplayManagerInfo info,
            int? topLevelParentId = null, WcfToolsParentChild[] topLevelParentExistingChildren = null, int? topLevelParentHomeLocationId = null)
            : base(info)
        {
            mDeviceLocationId = deviceLocationId;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                // Null when no device record exists for the current device or it has no inventory
                // location.
                mLocalLocationId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
            }
            mIssueBehaviorGetter = new IssueBehaviorGetter(info);
            mParentGetter = new ParentGetter(info, topLevelParentId, topLevelParentHomeLocationId, topLevelParentExistingChildren);
            mQuantityGetter = new QuantityGetter(info);
            mPartNumberGetter = new PartNumberGetter(info);
        }
        #endregion

        #region Public & Overriden Methods
        //Initialize list of Mappable Fields
        public override void StartImportProcess()
        {
            string[] titles;
            List<NameId> userDefinedFields;

            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                titles = new ServiceParametersDb(connection).GetUserDefinedFieldTitles();
                mLocationGetter = new LocationGetter(mInfo, connection, mDeviceLocationId);
                mUnitsGetter = new UnitsGetter(mInfo, connection);
            }

            userDefinedFields = new List<NameId>();
            // Assumes at least two titles are returned; a user-defined field is offered for
            // mapping only when its title is non-empty.
            if (!string.IsNullOrEmpty(titles[0]))
            {
                userDefinedFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField01, titles[0]));
            }
            if (!string.IsNullOrEmpty(titles[1]))
            {
                userDefinedFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField02, titles[1]));
            }

            // The merged list is sorted by display name, so the mapping choices appear
            // alphabetically in the current language.
            Fields = new List<NameId>()
            {
                new NameId((int)ToolImportMappableFields.PartNumber, EnumStrings.FieldTypes_PartNumber),
                new NameId((int)ToolImportMappableFields.Description, EnumStrings.FieldTypes_Description),
                new NameId((int)ToolImportMappableFields.Quantity, EnumStrings.FieldTypes_Quantity),
                new NameId((int)ToolImportMappableFields.SerialNumber, EnumStrings.FieldTypes_SerialNumber),
                new NameId((int)ToolImportMappableFields.Tag, EnumStrings.FieldTypes_Tag),
                new NameId((int)ToolImportMappableFields.CustomerID, EnumStrings.FieldTypes_CustomerId),
                new NameId((int)ToolImportMappableFields.Location, GUIStrings.Location),
                new NameId((int)ToolImportMappableFields.IssueBehavior, EnumStrings.FieldTypes_IssueBehavior),
                new NameId((int)ToolImportMappableFields.ParentReference, GUIStrings.Parent),
                new NameId((int)ToolImportMappableFields.ParentKey, GUIStrings.Parent + " (" + GUIStrings.Key + ")"),
                new NameId((int)ToolImportMappableFields.Units, GUIStrings.Units),
            }.Union(userDefinedFields).OrderBy(f => f.DisplayName).ToList();

            // Base start runs only after Fields is filled.
            base.StartImportProcess();
        }

        protected override void LargeImportWarning(int nRows, Action startImport)
        {
            // A null local location id never equals the device id, so that case counts as remote.
            bool isServer = mLocalLocationId == mDeviceLocationId;

            // For example, 150 rows on a remote device shows the too-large overlay, and
            // startImport is never called; 100 rows or fewer goes on to the base check.
            if (!isServer && nRows > 100)
            {
                new MessageOverlayVM(GUIStrings.ImportFileTooLargeForRemote, mInfo, callback: null).Launch();
                return;
            }
            base.LargeImportWarning(nRows, startImport);
        }

        //Do actual work of importing
        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // Each getter re-reads the column mapping here, so all of them must be restarted
            // before any row is read.
            mLocationGetter.Restart(mappedColumns);
            mIssueBehaviorGetter.Restart(mappedColumns);
            mParentGetter.Restart(mappedColumns);
            mQuantityGetter.Restart(mappedColumns);
            mUnitsGetter.Restart(mappedColumns);
            mPartNumberGetter.Restart(mappedColumns);

            // A queue is used instead of indexing the table because UpdateParentList receives it
            // and can change the rows still waiting.
            var rows = new Queue<DataRow>();
            for (int rowIndex = startingRow; rowIndex < table.Rows.Count; rowIndex++)
            {
                rows.Enqueue(table.Rows[rowIndex]);
            }

            List<WcfToolChangeUpdate> toolUpdates = new List<WcfToolChangeUpdate>();
            // The top-level parent's update, when present, is placed first in the batch.
            if (mParentGetter.TopLevelParentUpdate != null)
            {
                toolUpdates.Add(mParentGetter.TopLevelParentUpdate);
            }

            while (rows.Count > 0)
            {
                var row = rows.Dequeue();
                try
                {
                    var (parentRef, parentUpdate) = mParentGetter.GetParentUpdate(row);
                    // A row that names a parent which produced no update is skipped entirely.
                    if (parentRef != null && parentUpdate == null)
                        continue;

                    // A quantity of N yields N separate updates for the same row.
                    var updates = CreateToolChangeUpdates(row, mappedColumns, parentUpdate);
                    updates.ForEach(update =>
                    {
                        // The update is added to the batch or nested under its parent; the parent
                        // getter then sees the result.
                        AddToolUpdateToUpdateList(row, update, parentUpdate, toolUpdates);
                        // Let the ParentGetter update the rows in its database.
                        mParentGetter.UpdateParentList(rows, row, update);
                    });
                }
                catch (ToolControlException ex)
                {
                    // The row number is the row's index in the whole table plus one; for example,
                    // index 4 reads "Row: 5". The exception is rethrown with this detail added.
                    ex.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex);
                    // Any other failure is logged and replaced by an UndefinedError condition
                    // carrying the row number.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UndefinedError, ConditionLocations.ToolImporterExecuteImport, $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})"));
                }
            }
            // Runs once, after every row has been processed and all parent links are in place.
            mParentGetter.CheckForOrphans();

            HandleKitTemplateUpdates(toolUpdates);

            // The whole batch goes to the updater in one call, after kit template handling has
            // seen it.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, toolUpdates, mDeviceLocationId, mLocalLocationId);

            Common.Log.Write("ExecuteImport (Tool) complete");

            string success = GUIStrings.Success;
            // The success text gains the tag-printing hint only if some update has a tag and the
            // device location is not OemService or ProductionToolService; an unknown location
            // counts as Device.
            if (toolUpdates.Any(t => t.ToolChange?.Tag != null))
            {
                var locationType = LocationTypes.Device;    //default
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    locationType = new WcfLocationGetter(connection).GetByPrimaryKey(mDeviceLocationId)?.LocationType ?? LocationTypes.Device;
                }
                switch (locationType)
                {
                    case LocationTypes.OemService:
                    case LocationTypes.ProductionToolService:
                        break;
                    default:
                        success = GUIStrings.Success + ": " + GUIStrings.PostImportTagPrintMessage;
                        break;
                }
            }
            ShowGenericUserMessage(success);
        }

        /// <summary>
        /// Virtual so the silent subclass can log the message instead of showing it.
        /// </summary>
        protected virtual void ShowGenericUserMessage(string messageText)
        {
            new MessageOverlayVM(messageText, mInfo, callback: null).Launch();
        }

        /// <summary>
        /// Virtual so the silent subclass can run the same handler with dialogs suppressed.
        /// </summary>
        protected virtual void HandleKitTemplateUpdates(List<WcfToolChangeUpdate> toolUpdates)
        {
            new KitTemplateUpdateHandler(
                mInfo,
                toolUpdates,
                mParentGetter.TopLevelParentUpdate?.Id).Start();
        }

        #endregion

        #region Helper Methods
        private List<WcfToolChangeUpdate> CreateToolChangeUpdates(DataRow row, NameId[] mappedColumns, WcfToolChangeUpdate parentUpdate)
        {
            IssueBehavior issueBehavior = mIssueBehaviorGetter.GetIssueBehaviorField(row);
            string partNumber = mPartNumberGetter.GetPartNumber(row);
            // The part number is passed as the default value for the description.
            string description = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Description, partNumber);
            string customerID = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.CustomerID);
            string serialNumber = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.SerialNumber);
            string tag = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Tag);
            string udf01 = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.UserDefinedField01);
            string udf02 = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.UserDefinedField02);
            // quantity is the number of tool records to create; toolInstanceQty is the quantity
            // stored on each record.
            var (quantity, toolInstanceQty) = mQuantityGetter.GetQuantity(row, issueBehavior, tag);
            int? unitsId = mUnitsGetter.GetUnitsId(row);
            // A resolved parent's home location wins; only without one is the row's Location
            // column used.
            int homeLocationID = mParentGetter.GetParentHomeLocationId(parentUpdate) ?? mLocationGetter.GetHomeLocationId(row);

            // A quantity of zero gives an empty list, so the row adds nothing. Every record shares
            // one set of field values and gets no pocket or parent tool id; the parent link is
            // carried through KitTools.
            return Enumerable.Range(0, quantity).Select(_ => new WcfToolChangeUpdate(
                id: -1,
                tool: new WcfTool(
                    id: -1,
                    deactivated: false,
                    masterToolId: -1,
                    defaultToolId: -1,
                    homeLocationId: homeLocationID,
                    deviceLocationId: mDeviceLocationId,
                    pocketId: null,
                    parentToolId: null,
                    customerId: customerID,
                    serialNumber: serialNumber,
                    user01: udf01,
                    user02: udf02,
                    quantity: toolInstanceQty,
                    quantityThreshold: null,
                    colorTag: null,
                    tag: tag),
                issuedTool: null,
                newToolMasterInfo: new WcfNewToolMasterInfo(
                    id: -1,
                    partNumber: partNumber,
                    description: description,
                    masterIdDefault: -1,
                    issueBehavior: issueBehavior,
                    unitsId: unitsId
                )
            )).ToList();
        }

        private void AddToolUpdateToUpdateList(DataRow row, WcfToolChangeUpdate update, WcfToolChangeUpdate parentUpdate, List<WcfToolChangeUpdate> toolUpdates)
        {
            // Without a parent the update goes straight into the batch; with a parent it is only
            // nested in the parent and never added to the batch itself.
            if (parentUpdate == null)
            {
                toolUpdates.Add(update);
                return;
            }

            var updateToUpdate = parentUpdate;
            // updateToUpdate is the same object as parentUpdate, so the parent is changed in
            // place. The new child goes before existing children, and .Value requires the parent
            // to have a home location.
            updateToUpdate.KitTools = new WcfToolsParentChild[] { new WcfToolsParentChild(parentUpdate.Id, null, mLocationGetter.GetLocationGenericId(row, mParentGetter.GetParentHomeLocationId(parentUpdate).Value), update, null) }
                                                            .Concat(parentUpdate.KitTools ?? new WcfToolsParentChild[] { }).ToArray();

            // A parent that carries new master info is switched to the Kit issue behaviour once it
            // has children.
            if (parentUpdate.NewToolMasterInfo != null)
                parentUpdate.NewToolMasterInfo.IssueBehavior = IssueBehavior.Kit;
        }

        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, ToolImportMappableFields field, string defaultValue = null)
        {
            return GetOptionalStringField(row, mappedColumns, (int)field, defaultValue);
        }

        public static bool ImportHasPermissionsToExecute(bool[] permissions)
        {
            // Both the tool import flag and the execute flag must be true; a null array yields
            // false.
            return permissions?[(int)Permissions.Imp_Tools] == true && permissions?[(int)Permissions.Import_ExecuteImport] == true;
        }
        #endregion
    }
}
