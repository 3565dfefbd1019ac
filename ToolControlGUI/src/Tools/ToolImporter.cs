/*
 * Turns the rows of an imported table into new tools at one device location and sends them to the
 * tool change updater as one batch. The constructor loads from the database what the import needs:
 * user-defined field titles, the current device's inventory location, the device location and its
 * location tree, and whether the employee may add locations. It then builds the list of mappable
 * fields and opens the file dialog. ExecuteImport reads each row through field helpers, which may
 * block on overlay dialogs through AutoResetEvents. Choices made in those dialogs ("Create All",
 * alternate part-number column) are kept in fields and reused for later rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlDatabase.Validators;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Importer for tool rows, where each mapped column of a DataTable becomes a field of a new
    /// part and tool placed at the device location given to the constructor.
    /// </summary>
    public class ToolImporter : AbstractImporter
    {
        /// <summary>
        /// Location that receives every imported tool, and the default home location when a row has
        /// no usable home location path.
        /// </summary>
        private int mDeviceLocationId;
        /// <summary>
        /// Inventory location of the current device, or null when no device record is found; passed
        /// through to the updater unchanged.
        /// </summary>
        private int? mLocalLocationId;
        /// <summary>
        /// Used only for its Name, so a home location path may begin with the device location's own
        /// name.
        /// </summary>
        private WcfLocation mDeviceLocation;
        /// <summary>
        /// Location tree under the device location, loaded once in the constructor; path lookups
        /// search this list rather than the database, and newly created locations are appended to
        /// it.
        /// </summary>
        private List<LocationTreeDisplay> mDeviceLocationChildren;
        /// <summary>
        /// Permission to add new locations from a list; without it a missing home location segment
        /// fails the row.
        /// </summary>
        private bool mCanAddLocations;

        /// <summary>
        /// Set by the "Create All" button; ExecuteImport resets it, so the choice covers only one
        /// import run.
        /// </summary>
        private bool mCreateAllLocations = false;
        /// <summary>
        /// Column index chosen with "Apply to all" for the alternate part number; nothing in this
        /// class clears it once it is set.
        /// </summary>
        private int? mPartNumberAlternateColumn = null;

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ToolsImporterSelectHeaderRowCommand;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ToolsImporterHeaderChoiceChangeCommand;

        public override List<NameId> Fields { get; }
        public override string DisplayName { get; } = GUIStrings.Tools;

        /// <summary>
        /// Reads titles[0] and titles[1], so the array returned for user-defined field titles needs
        /// at least two entries. LaunchFileDialog runs last, after Fields is ready.
        /// </summary>
        public ToolImporter(int deviceLocationId, IDisplayManagerInfo info)
            : base(info)
        {
            mDeviceLocationId = deviceLocationId;

            string[] titles;
            using (var conn = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                titles = new ToolControlDatabase.Update.ServiceParametersDb(conn).GetUserDefinedFieldTitles();
                var deviceDb = new ToolControlDatabase.Update.DeviceDb(conn);
                // The null-conditional leaves mLocalLocationId null when there is no record for
                // the current device.
                mLocalLocationId = deviceDb.GetForCurrentDevice()?.InventoryLocationId;

                var locationDb = new ToolControlDatabase.Update.LocationDb(conn, false);
                mDeviceLocation = locationDb.GetById(mDeviceLocationId);
                var locTreeDb = new LocationTreeDb(conn);
                mDeviceLocationChildren = locTreeDb.GetLocationTreeDisplay(mDeviceLocationId, false);
                mCanAddLocations = locTreeDb.PermissionCheck(info.CurrentEmployee.Id, mDeviceLocationId, ToolControlSystem.Enums.Permissions.AddNewLocationsFromList);
            }

            var customFields = new List<NameId>();
            // A user-defined field can only be mapped when it has a title; an empty or null title
            // leaves it out of the list.
            if (!string.IsNullOrEmpty(titles[0]))
            {
                customFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField01, titles[0]));
            }
            if (!string.IsNullOrEmpty(titles[1]))
            {
                customFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField02, titles[1]));
            }
            // Union uses NameId's default equality and drops any duplicate between the fixed
            // fields and the custom ones.
            var availabeFields = new List<NameId>(){
                new NameId((int)ToolImportMappableFields.PartNumber, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_PartNumber),
                new NameId((int)ToolImportMappableFields.Description, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_Description),
                new NameId((int)ToolImportMappableFields.Quantity, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_Quantity),
                new NameId((int)ToolImportMappableFields.SerialNumber, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_SerialNumber),
                new NameId((int)ToolImportMappableFields.Tag, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_Tag),
                new NameId((int)ToolImportMappableFields.CustomerID, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_CustomerId),
                new NameId((int)ToolImportMappableFields.HomeLocation, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_HomeLocation),
                new NameId((int)ToolImportMappableFields.IssueBehavior, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_IssueBehavior),
            }.Union(customFields);

            // Fields are offered in alphabetical order of their localized display names.
            Fields = availabeFields.OrderBy(f => f.DisplayName).ToList();

            LaunchFileDialog();
        }

        /// <summary>
        /// Publishes a three-button dialog and returns at once; the callback later receives the
        /// chosen behavior, or null when the dialog is aborted, so the caller has to wait for it.
        /// </summary>
        private void PromptForIssueBehavior(Action<IssueBehavior?> callback)
        {
            var issueBehaviors = new List<NameId>()
            {
                new NameId((int)IssueBehavior.Durable, EnumStrings.IssueBehavior_Durable),
                new NameId((int)IssueBehavior.Consumable, EnumStrings.IssueBehavior_Consumable),
                new NameId((int)IssueBehavior.ReturnableConsumable, EnumStrings.IssueBehavior_ReturnableConsumable),
            }.Select(n => new ScreenObjectSelectorDisplay(n, (x) => callback((IssueBehavior)x.Id))).ToList();

            this.mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new DialogMultiButtonVM(GUIStrings.Select + ": " + GUIStrings.IssueBehavior, issueBehaviors, canMultiTap: true, abortAction: () => callback(null))
            );
        }

        /// <summary>
        /// Builds one update per tool for every row from startingRow on, then sends all updates in
        /// a single call. Any exception from a row stops the import before the updater runs.
        /// </summary>
        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            IssueBehavior? globalIssueBehavior = null;
            // Cleared so a "Create All" answer from an earlier run does not create locations in
            // this one.
            mCreateAllLocations = false;

            // A negative index means the IssueBehavior column is not mapped; the user then picks
            // one behavior that is used for every row.
            if (0 > FindMappedColumn((int)ToolImportMappableFields.IssueBehavior, mappedColumns))
            {
                // The wait blocks the calling thread until a dialog button or the abort action
                // sets the event.
                using (var done = new System.Threading.AutoResetEvent(false))
                {
                    PromptForIssueBehavior((x) => { globalIssueBehavior = x; done.Set(); });
                    done.WaitOne();
                }

                // Aborting the dialog leaves the value null, and the import fails with a
                // blank-field error before any row is read.
                if (!globalIssueBehavior.HasValue)
                {
                    throw new ToolControlValidationException(
                        ConditionLocations.ToolsImportExecute,
                        new List<ValidationError>()
                        {
                            new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.IssueBehavior, string.Empty)
                        }
                    );
                }
            }

            var partsRows = new List<DataRow>();
            // Rows before startingRow are skipped. With startingRow 1 and 5 rows, rows 1 through 4
            // are imported.
            for (var i = startingRow; i < table.Rows.Count; i++) partsRows.Add(table.Rows[i]);
            var updates = new List<WcfToolChangeUpdate>();
            foreach (var row in partsRows)
            {
                try
                {
                    // globalIssueBehavior is set only when the column is unmapped, so either every
                    // row uses the chosen value or every row reads its own cell.
                    var currentIssueBehavior = globalIssueBehavior ?? this.GetIssueBehaviorField(row, mappedColumns);
                    // The part number is required; PartNumberAlternateHandler is passed in so a
                    // value can be taken from an alternate column and the user asked which one.
                    var partNumber = GetRequiredStringField(row, mappedColumns, (int)ToolImportMappableFields.PartNumber, FieldTypes.PartNumber, ConditionLocations.ToolsImportExecute, PartNumberAlternateHandler);
                    // An empty description falls back to the part number.
                    var description = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Description, partNumber);
                    // The behavior is resolved first because the quantity is validated against it.
                    var quantity = this.GetQuantity(row, mappedColumns, currentIssueBehavior);
                    var customerId = GetOptionalStringField(row,
                        mappedColumns, ToolImportMappableFields.CustomerID, null);
                    var serialNumber = GetOptionalStringField(row,
                        mappedColumns, ToolImportMappableFields.SerialNumber, null);
                    var tag = GetOptionalStringField(row,
                         mappedColumns, ToolImportMappableFields.Tag, null);
                    var userDefinedField1 = GetOptionalStringField(row,
                        mappedColumns, ToolImportMappableFields.UserDefinedField01, null);
                    var userDefinedField2 = GetOptionalStringField(row,
                        mappedColumns, ToolImportMappableFields.UserDefinedField02, null);
                    
                    // May open dialogs and create locations before the row's tools are built.
                    var homeLocationId = this.GetHomeLocationId(row, mappedColumns);

                    int iterateCount;
                    decimal toolQuantity;
                    // Durable quantity 3 gives three tools with quantity 1 each; consumable
                    // quantity 3 gives one tool with quantity 3. The (int) cast truncates any
                    // fraction toward zero.
                    if (!currentIssueBehavior.IsDurable())
                    {
                        // for non-durable parts, the part quantity is a single tool with quantity > 1
                        iterateCount = 1;
                        toolQuantity = quantity;
                    }
                    else
                    {
                        // for durable parts, the part quantity is a number of tools with quantity == 1
                        iterateCount = (int)quantity;
                        toolQuantity = Decimal.One;
                    }

                    for (var k = 0; k < iterateCount; k++)
                    {
                        // A new part and tool object is built on every pass, so each durable copy
                        // gets its own update.
                        var part = new WcfNewToolMasterInfo(-1, partNumber, description, -1, currentIssueBehavior, null);
                        var tool = new WcfTool(-1, false, -1, -1, homeLocationId, mDeviceLocationId, null, null, customerId, serialNumber, userDefinedField1, userDefinedField2, toolQuantity, null, null, tag);
                        var update = new WcfToolChangeUpdate(-1, tool, null, null, null, part, null, null, null);

                        updates.Add(update);
                    }
                }
                catch(ToolControlException e)
                {
                    // Adds the row's one-based position in the whole table (index 4 shows "Row:
                    // 5"), then rethrows, keeping the stack trace.
                    e.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
            }

            // Reached only when every row succeeded.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates, mDeviceLocationId, mLocalLocationId);
        }

        /// <summary>
        /// An unmapped Quantity column means quantity 1. Otherwise the cell is read as a double or
        /// parsed from a string, and any other type fails with its type name. The value is then
        /// checked by ValidateQuantity for the issue behavior, and any error is thrown.
        /// </summary>
        private decimal GetQuantity(DataRow row, NameId[] mappedColumns, IssueBehavior issueBehavior)
        {
            var index = FindMappedColumn((int)ToolImportMappableFields.Quantity, mappedColumns);
            if (index < 0)
            {
                return Decimal.One;
            }

            var value = row[index];
            // -1 is never returned; every path that leaves it unchanged produces a validation
            // error.
            var quantity = Decimal.MinusOne;
            ValidationError val = null;
            if (Convert.IsDBNull(value))
            {
                val = new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Quantity, "null");
            }
            else if (value.GetType() == typeof(double))
            {
                // A double beyond decimal's range makes this cast throw OverflowException rather
                // than a validation error.
                quantity = (decimal)(double)value;
            }
            else if (value.GetType() == typeof(string))
            {
                // Decimal.TryParse uses the current culture's number format.
                if (!Decimal.TryParse((string)value, out quantity))
                {
                    val = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Quantity, value.ToString());
                }
            }
            else
            {
                val = new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Quantity, value.GetType().ToString());
            }

            if (val == null)
            {
                // Runs only when the cell was read successfully; it can still set val for a
                // quantity the behavior does not allow.
                WcfToolValidator.ValidateQuantity(issueBehavior, quantity, -1, out val);
            }

            if (val != null)
            {
                throw new ToolControlValidationException(ConditionLocations.ToolsImportExecute, new List<ValidationError>() { val });
            }

            return quantity;
        }

        /// <summary>
        /// Casts the enum field to its int id for the base helper.
        /// </summary>
        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, ToolImportMappableFields field, string defaultValue = null)
        {
            return base.GetOptionalStringField(row, mappedColumns, (int)field, defaultValue);
        }

        /// <summary>
        /// Resolves a "/"-separated location path from the row to a location id. An unmapped, null
        /// or blank cell gives the device location. Missing segments are created after a prompt, or
        /// the row fails.
        /// </summary>
        private int GetHomeLocationId(DataRow row, NameId[] mappedColumns)
        {
            var homeLocationIndex = FindMappedColumn((int)ToolImportMappableFields.HomeLocation, mappedColumns);

            if (homeLocationIndex < 0)
            {
                return mDeviceLocationId;
            }

            var value = row[homeLocationIndex];

            if (Convert.IsDBNull(value))
            {
                return mDeviceLocationId;
            }

            string path = value.ToString();
            if (string.IsNullOrWhiteSpace(path))
            {
                return mDeviceLocationId;
            }

            // Each segment is trimmed, so "Crib / Shelf A" and "Crib/Shelf A" give the same
            // segments.
            var pathArray = path.Split('/').Select(l => l.Trim()).ToList();

            // A leading segment equal to the device location's name, ignoring case, is dropped
            // because the walk already starts there.
            if (mDeviceLocation.Name.Equals(pathArray[0], StringComparison.InvariantCultureIgnoreCase))
            {
                pathArray.RemoveAt(0);
            }

            // go through path to find correct home location
            var createThisLocation = false;
            // The walk descends one level per segment: "Shelf A/Bin 2" looks for "Shelf A" under
            // the device location, then "Bin 2" under "Shelf A".
            var homeLocationId = mDeviceLocationId;
            foreach (var subPath in pathArray)
            {
                // A child must match both the parent id and the name, ignoring case, so equal
                // names under different parents are kept apart.
                var child = mDeviceLocationChildren.FirstOrDefault(c => c.ParentId == homeLocationId && subPath.Equals(c.Name, StringComparison.InvariantCultureIgnoreCase));

                // create location if it is not found
                if (child == null)
                {
                    // No prompt when the user has already chosen to create this path's segments
                    // (local flag, this row only) or all missing locations (field, whole run).
                    if (!createThisLocation && !mCreateAllLocations)
                    {
                        bool cancelled = false;
                        // prompt for create or cancel
                        using (var done = new System.Threading.AutoResetEvent(false))
                        {
                            // Each of the three actions sets the event, so the wait ends whichever
                            // button is used.
                            LocationCreatePrompt(path,
                                () => {
                                    mCreateAllLocations = true;
                                    done.Set();
                                },
                                () => {
                                    createThisLocation = true;
                                    done.Set();
                                },
                                () => {
                                    cancelled = true;
                                    done.Set();
                                });
                            done.WaitOne();
                        }
                        // Cancel fails the row with the full path text as the invalid value.
                        if (cancelled)
                        {
                            throw new ToolControlValidationException(
                                ConditionLocations.ToolsImportExecute,
                                new List<ValidationError>()
                                {
                                    new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.HomeLocation, value.ToString())
                                }
                            );
                        }
                    }

                    // The permission is checked even after the user agreed to create, so a user
                    // without it gets a NotFound error here.
                    if (mCanAddLocations)
                    {
                        // The new location is a ToolCribSub under the current level and is saved
                        // by the updater right away, before the import finishes.
                        LocationGuiUpdater updater = new LocationGuiUpdater(new WcfLocationUpdate()
                        {
                            ParentId = homeLocationId,
                            Location = new WcfLocation(LocationTypes.ToolCribSub)
                            {
                                Name = subPath,
                            },
                        }, false, mInfo.UserDefinedFieldCache, -2);
                        updater.Execute(mInfo);

                        // Adding the new location to the cache lets later segments and rows with
                        // the same path find it instead of creating a duplicate.
                        mDeviceLocationChildren.Add(new LocationTreeDisplay(updater.Update.Location, updater.Update.ParentId.Value));
                        // The walk continues from the new location, so deeper missing segments are
                        // created beneath it.
                        homeLocationId = updater.Update.Location.Id;
                    }
                    else
                    {
                        throw new ToolControlValidationException(
                            ConditionLocations.ToolsImportExecute,
                            new List<ValidationError>()
                            {
                                new ValidationError(-1,
                                    ValidationErrorTypes.NotFound,
                                    FieldTypes.HomeLocation,
                                    mDeviceLocationId.ToString(),
                                    GUIStrings.Create + ": " + path)
                            }
                        );
                    }
                }
                else
                {
                    homeLocationId = child.Id;
                }
            }

            return homeLocationId;
        }

        /// <summary>
        /// Shows "Create All" and "Create" for the given path; closing the dialog through its abort
        /// action calls cancel.
        /// </summary>
        private void LocationCreatePrompt(string locationPath, Action createAll, Action createThisOne, Action cancel)
        {

            var locations = new List<ScreenObjectSelectorDisplay>()
                {
                    new ScreenObjectSelectorDisplay(GUIStrings.Create + ": " + GUIStrings.All, createAll),
                    new ScreenObjectSelectorDisplay(GUIStrings.Create + System.Environment.NewLine + locationPath, createThisOne)
                };

            this.mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                new DialogMultiButtonVM(GUIStrings.Location + ": " + GUIStrings.ItemNotFound, locations, canMultiTap: true, abortAction: cancel)
            );
        }

        /// <summary>
        /// Supplies a part number from a mapped alternate column. A remembered column is read with
        /// no prompt. Otherwise the user chooses among the alternate columns that have a non-blank
        /// value in this row, then chooses whether that column applies to all rows. Returns null
        /// when there is nothing to choose or the dialog is aborted.
        /// </summary>
        private string PartNumberAlternateHandler(DataRow row, NameId[] mappedColumns)
        {
            int? selectedColumn = mPartNumberAlternateColumn;
            if (!mPartNumberAlternateColumn.HasValue)
            {
                // select the column
                var alternates = new List<NameId>();
                for (int col = 0; col < mappedColumns.Length; col++)
                {
                    var field = mappedColumns[col];
                    if (field != null && ((ToolImportMappableFields)field.Id).IsPartNumberAlternate())
                    {
                        // The button's id is the column index, so the selection can index the row
                        // and mappedColumns directly.
                        string value = ImporterHelpers.GetString(row, col);
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            alternates.Add(new NameId(col, GUIStrings.Alternate + ": " + mappedColumns[col].DisplayName + System.Environment.NewLine + value));
                        }
                    }
                }

                // No alternate column with a value in this row means no part number is supplied
                // and no dialog is shown.
                if (alternates.Count == 0)
                {
                    return null;
                }

                using (var done = new System.Threading.AutoResetEvent(false))
                {
                    var btns = alternates.Select(s => new ScreenObjectSelectorDisplay(s, (selection) => { selectedColumn = selection.Id; done.Set(); })).ToList();

                    this.mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                        new DialogMultiButtonVM(GUIStrings.PartNumber + ": " + ToolControlSystem.LocalizedEnums.EnumStrings.ValidationErrorTypes_FieldCannotBeBlank + Environment.NewLine + " - " + GUIStrings.SelectAlternate, btns, canMultiTap: true, abortAction: () => done.Set())
                    );
                    done.WaitOne();

                    if (selectedColumn.HasValue)
                    {
                        // Clears any signal left over from the first dialog so the next wait waits
                        // for the second one.
                        done.Reset();
                        var multiCol = new List<ScreenObjectSelectorDisplay>
                        {
                            new ScreenObjectSelectorDisplay(GUIStrings.ApplyToAll, () => { mPartNumberAlternateColumn = selectedColumn; done.Set(); }),
                            new ScreenObjectSelectorDisplay(GUIStrings.SingleItem, () => done.Set()),
                        };
                        this.mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(
                            new DialogMultiButtonVM(GUIStrings.PartNumber + " (" + GUIStrings.Alternate + ") = " + mappedColumns[selectedColumn.Value].DisplayName, multiCol, canMultiTap: true, abortAction: () => { selectedColumn = null; done.Set(); })
                        );
                        done.WaitOne();
                    }
                }
            }

            // A remembered column is read even when its cell is blank in this row.
            return selectedColumn.HasValue ? ImporterHelpers.GetString(row, selectedColumn.Value) : null;
        }

        /// <summary>
        /// Matches the cell text, ignoring case, against the localized display names of the three
        /// behaviors, so the file has to use the names shown in the current UI language. An
        /// unmapped column fails as blank, and text that matches none of the names fails as
        /// invalid.
        /// </summary>
        private IssueBehavior GetIssueBehaviorField(DataRow row, NameId[] mappedColumns)
        {
            var index = FindMappedColumn((int)ToolImportMappableFields.IssueBehavior, mappedColumns);
            if (index < 0)
            {
                throw new ToolControlValidationException(
                    ConditionLocations.ToolsImportExecute,
                    new List<ValidationError>()
                    {
                        new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.IssueBehavior, string.Empty)
                    }
                );
            }

            var issueBehaviorString = ImporterHelpers.GetString(row, index);

            // Consumable
            if (issueBehaviorString.Equals(EnumStrings.IssueBehavior_Consumable, StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.Consumable;
            }

            // Durable
            if (issueBehaviorString.Equals(EnumStrings.IssueBehavior_Durable, StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.Durable;
            }

            // ReturnableConsumable
            if (issueBehaviorString.Equals(ToolControlSystem.LocalizedEnums.EnumStrings.IssueBehavior_ReturnableConsumable,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return IssueBehavior.ReturnableConsumable;
            }

            throw new ToolControlValidationException(
                ConditionLocations.ToolsImportExecute,
                new List<ValidationError>()
                {
                    new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.IssueBehavior, string.Empty)
                }
            );
        }
    }
}
