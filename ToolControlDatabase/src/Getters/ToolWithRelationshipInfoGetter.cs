/*
 * Builds SQL queries for tools and related lookup tables and maps reader rows into data objects.
 * ToolWithRelationshipInfoGetter joins the tool, issued-tool display, parent and child getters
 * into one query. It then runs two more queries, one pairing the tool getter with maintenance and
 * one with status, which only set flags on items already read. FilterBy collects WHERE fragments,
 * parameters and extra joins, and can temporarily add the issued-tool or master-tool join for
 * extended filtering, removing it afterwards. The audit type, certification and compartment
 * getters are single-table getters with lookup methods, where a row with a null ID reads as no
 * object.
 */
using ToolControlOperations;using ToolControlOperations.EventLog;using ToolControlSystem.Wcf;using System;using System.Collections.Generic;using System.Data.Common;using System.Data.SqlClient;using System.Linq;

namespace ToolControlDatabase.Getters {

#pragma warning disable CS1591
    /// <summary>
    /// Produces one ToolWithRelationshipInfo per tool. It merges the tool's issued state, its
    /// parent link, its child links and its maintenance and status flags from several joined and
    /// separate queries.
    /// </summary>
    public class ToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<DataObjects.ToolWithRelationshipInfo> {
        private WcfToolGetter mWcfToolGetter;
        private WcfIssuedToolDisplayGetter mWcfIssuedToolDisplayGetter;
        /// <summary>
        /// Non-null only while the issued-tool filtering join is included.
        /// IncludeIssuedToolsFilteringGetter uses it to tell whether it owns the join and must
        /// remove it.
        /// </summary>
        private IQueryBuilder mIssuedToolFilterGetter;
        private WcfToolStatusGetter mWcfToolStatusGetter;
        private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;
        /// <summary>
        /// Two instances of the same getter type with different aliases. This one matches rows
        /// where the current tool is the child, which gives its parent link.
        /// </summary>
        private WcfToolsParentChildGetter mWcfToolsParentGetter;
        /// <summary>
        /// Matches rows where the current tool is the parent. Each child therefore adds its own
        /// result row, so one tool can span several rows.
        /// </summary>
        private WcfToolsParentChildGetter mWcfToolsChildGetter;
        private WcfMasterToolGetter mWcfMasterToolGetter;

        /// <summary>
        /// Left empty, so this getter adds no columns of its own; row values are read through the
        /// joined getters' extractors.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>();

        /// <summary>
        /// Only the connection is passed and there is no inherited alias, so this getter is the
        /// root of its query.
        /// </summary>
        public ToolWithRelationshipInfoGetter(DbConnection dbConnection) : base(dbConnection) { }

        #region Abstract Getter Methods

        /// <summary>
        /// Table, keys and IDs all delegate to mWcfToolGetter. They fail until GetJoinedGetters has
        /// created it.
        /// </summary>
        public override string Table => mWcfToolGetter.Table;

        protected override string LocalAlias => "twr";

        /// <summary>
        /// The FROM table uses the tool getter's alias rather than LocalAlias, so the joins written
        /// as "{tool alias}.ID" resolve against it.
        /// </summary>
        protected override string TableWithAlias => $"{Table} AS {mWcfToolGetter.Alias}";

        internal override string PrimaryKey => mWcfToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfToolGetter.GetPrimaryKeyFilters(key);

        protected override int GetPrimaryKey(DataObjects.ToolWithRelationshipInfo item) => item.Tool.ID;

        public override int GetMaxId() => mWcfToolGetter.GetMaxId();

        public override int GetNextAvailableLocalId() => mWcfToolGetter.GetNextAvailableLocalId();

        protected override List<IQueryBuilder> GetJoinedGetters() {
            // The tool getter takes this getter's Alias. Every later join condition is then
            // written against mWcfToolGetter.Alias.
            mWcfToolGetter = new WcfToolGetter(mDbConnection, Alias);
            mWcfIssuedToolDisplayGetter = new WcfIssuedToolDisplayGetter(mDbConnection, Alias, $"ToolID = {mWcfToolGetter.Alias}.ID");

            // The _parent and _child suffixes keep the two joins of the same table from sharing an
            // alias.
            mWcfToolsParentGetter = new WcfToolsParentChildGetter(mDbConnection, $"{Alias}_parent", $"ChildID = {mWcfToolGetter.Alias}.ID");
            mWcfToolsChildGetter = new WcfToolsParentChildGetter(mDbConnection, $"{Alias}_child", $"ParentID = {mWcfToolGetter.Alias}.ID");

            return new List<IQueryBuilder>() { mWcfToolGetter, mWcfIssuedToolDisplayGetter, mWcfToolsParentGetter, mWcfToolsChildGetter };
        }

        protected override List<MultiQuery> GetMultiQueryJoinedGetter() {
            // Reads mWcfToolGetter, so it depends on GetJoinedGetters having run first.
            mWcfToolStatusGetter = new WcfToolStatusGetter(mDbConnection, Alias, $"ToolID = {mWcfToolGetter.Alias}.ID");
            mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection, Alias, $"ToolID = {mWcfToolGetter.Alias}.ID");

            // Maintenance and status stay out of the main join, so their rows cannot multiply the
            // main result rows. Each extra query pairs them with the tool getter only to set a
            // flag.
            return new List<MultiQuery>() {
                new MultiQuery() {
                    JoinedGetters = new List<IQueryBuilder>() { mWcfToolGetter, mWcfToolMaintenanceGetter },
                    Extractor = x => ExtractFromDataReader_HasMaintenances(x.Item1, x.Item2, x.Item3)
                },
                new MultiQuery() {
                    JoinedGetters = new List<IQueryBuilder>() { mWcfToolGetter, mWcfToolStatusGetter },
                    Extractor = x => ExtractFromDataReader_HasStatus(x.Item1, x.Item2, x.Item3)
                }
            };
        }

        /// <summary>
        /// Sorting by tool ID keeps all rows of one tool consecutive. The extractors depend on this
        /// because they compare each row only with lastItem.
        /// </summary>
        protected override string OrderBy => $"ORDER BY {mWcfToolGetter.Alias}_ID";

        #endregion

        #region Filtering

        /// <summary>
        /// Adds the master-tool join to the main query and to every multi query, and returns an
        /// action that removes it again. It returns null when the join is already present, so only
        /// the first caller gets the cleanup.
        /// </summary>
        private Action IncludeMasterToolsFilteringGetter() {
            if (mWcfMasterToolGetter == null) {
                // Joined on the tool's MasterToolID.
                mWcfMasterToolGetter = new WcfMasterToolGetter(mDbConnection, null, this.Alias, $"ID = {mWcfToolGetter.Alias}.MasterToolID");
                JoinedGetters.Add(mWcfMasterToolGetter);
                MultiQueries.ForEach(q => q.JoinedGetters.Add(mWcfMasterToolGetter));
                return () => {
                    if (mWcfMasterToolGetter != null) {
                        JoinedGetters.Remove(mWcfMasterToolGetter);
                        MultiQueries.ForEach(q => q.JoinedGetters.Remove(mWcfMasterToolGetter));
                        mWcfMasterToolGetter = null;
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Ensures the IssuedTool table is included in the query for extended filtering
        /// </summary>
        /// <returns>A method for removing it, if applicable</returns>
        private Action IncludeIssuedToolsFilteringGetter() {
            // The filtering builder comes from the display getter and is added only to the multi
            // queries, not to JoinedGetters. Like the master-tool case, it returns null when it is
            // already included.
            if (mIssuedToolFilterGetter == null) {
                mIssuedToolFilterGetter = mWcfIssuedToolDisplayGetter.GetIssuedToolQueryBuilderForFiltering(mWcfToolGetter);
                MultiQueries.ForEach(q => q.JoinedGetters.Add(mIssuedToolFilterGetter));
                return () => {
                    if (mIssuedToolFilterGetter != null) {
                        MultiQueries.ForEach(q => q.JoinedGetters.Remove(mIssuedToolFilterGetter));
                        mIssuedToolFilterGetter = null;
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Wraps the getter with the IssuedTool filter table and cleans up afterwards
        /// </summary>
        /// <param name="getter">The filtering getter to invoke while the IssuedTool table is included</param>
        /// <returns>The filtered results</returns>
        private (List<DataObjects.ToolWithRelationshipInfo>, int) IncludeIssuedToolsFilteringGetterWrapper(Func<(List<DataObjects.ToolWithRelationshipInfo>, int)> getter) {
            // The cleanup runs in finally, so the join is removed even if the getter throws. It is
            // null when an outer caller had already included the join, which leaves removal to
            // that caller.
            Action cleanupIssuedTools = null;
            try {
                cleanupIssuedTools = IncludeIssuedToolsFilteringGetter();
                return getter();
            } finally {
                cleanupIssuedTools?.Invoke();
            }
        }

        /// <summary>
        /// Routes an extended filter by its root name to the getter that owns those columns. Any
        /// other root returns null.
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks) {
            switch (parameterRoot) {
                case "issuedtool":
                    // The join is included before delegating. For "mastertool" this also creates
                    // mWcfMasterToolGetter, which would otherwise still be null on the next line.
                    cleanupTasks.Add(IncludeIssuedToolsFilteringGetter());
                    return mWcfIssuedToolDisplayGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                case "mastertool":
                    cleanupTasks.Add(IncludeMasterToolsFilteringGetter());
                    return mWcfMasterToolGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
                default:
                    return null;
            }
        }

        public List<DataObjects.ToolWithRelationshipInfo> FilterBy(int offset, int limit, out int count, string customerId = null, string serialNumber = null, string user01 = null, string user02 = null, string tag = null, int? colorTag = null, int? locationId = null, bool? isIssued = null, List<KeyValuePair<string, string>> extendedFiltering = null) {
            var filters = new List<string>();
            var parameters = new List<DbParameter>();
            var additionalJoins = new List<string>();

            #region Location

            // The root location applies no restriction. Any other location joins LocationsClosure
            // and keeps tools whose HomeLocationID has a closure row under that location as
            // Ancestor. For example, locationId 5 matches tools stored at any descendant listed
            // for 5.
            if (locationId.HasValue && locationId != EventLog.ROOT_LOCATION_ID) {
                additionalJoins.Add($"INNER JOIN LocationsClosure as {Alias}_lc ON {Alias}_lc.Descendant = {mWcfToolGetter.Alias}.HomeLocationID");
                filters.Add($"{Alias}_lc.Ancestor = @locationId");
                parameters.Add(DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, locationId));
            }

            #endregion

            #region Filtering

            if (customerId != null) {
                filters.Add($"{mWcfToolGetter.Alias}.CustomerID = @customerId");
                parameters.Add(DalFactory.GetDbParameter("@customerId", System.Data.SqlDbType.NVarChar, customerId));
            }
            if (serialNumber != null) {
                filters.Add($"{mWcfToolGetter.Alias}.SerialNumber = @serialNumber");
                parameters.Add(DalFactory.GetDbParameter("@serialNumber", System.Data.SqlDbType.NVarChar, serialNumber));
            }
            if (user01 != null) {
                filters.Add($"{mWcfToolGetter.Alias}.User01 = @user01");
                parameters.Add(DalFactory.GetDbParameter("@user01", System.Data.SqlDbType.NVarChar, user01));
            }
            if (user02 != null) {
                filters.Add($"{mWcfToolGetter.Alias}.User02 = @user02");
                parameters.Add(DalFactory.GetDbParameter("@user02", System.Data.SqlDbType.NVarChar, user02));
            }
            if (tag != null) {
                // Tag lives in a separate joined table, so it uses TagAlias instead of the tool
                // alias.
                filters.Add($"{mWcfToolGetter.TagAlias}.Tag = @tag");
                parameters.Add(DalFactory.GetDbParameter("@tag", System.Data.SqlDbType.NVarChar, tag));
            }
            if (colorTag != null) {
                filters.Add($"{mWcfToolGetter.Alias}.ColorTag = @colorTag");
                parameters.Add(DalFactory.GetDbParameter("@colorTag", System.Data.SqlDbType.Int, colorTag));
            }

            #endregion

            List<DataObjects.ToolWithRelationshipInfo> retVal;

            // Filtering on issued state needs the issued-tool filtering join in every query. The
            // whole fetch, including extended filtering, therefore runs inside the wrapper that
            // adds that join and later removes it.
            if (isIssued != null) {
                filters.Add(mWcfIssuedToolDisplayGetter.GetIsIssuedFilterString(isIssued.Value));

                (retVal, count) = IncludeIssuedToolsFilteringGetterWrapper(() =>
                    ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins, filters: filters, parameters: parameters), filters: filters, parameters: parameters, additionalJoins: additionalJoins)
                );
            } else
                (retVal, count) = ExtendedFilteringWrapper(extendedFiltering, () => GetAll(offset, limit, additionalJoins, filters: filters, parameters: parameters), filters: filters, parameters: parameters, additionalJoins: additionalJoins);

            return retVal;
        }

        #endregion

        /// <summary>
        /// One item can span several rows, one per child, so rows are read with the three-argument
        /// extractor.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads => true;

        /// <summary>
        /// The single-row overload cannot merge rows, so it throws.
        /// </summary>
        public override DataObjects.ToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr) => throw new NotSupportedException();

        /// <summary>
        /// A new item is created when the row's tool ID differs from lastItem. With no lastItem, an
        /// item is created only if the ID is present. For example, rows (7, child 11), (7, child
        /// 12), (8, no child) give item 7 with two children and item 8 with none.
        /// </summary>
        public override DataObjects.ToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<DataObjects.ToolWithRelationshipInfo> items, DataObjects.ToolWithRelationshipInfo lastItem) {
            DataObjects.ToolWithRelationshipInfo retVal;

            var toolId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null ? toolId.HasValue : lastItem.Tool.ID != toolId) {
                // Create a ToolWithRelationshipInfo
                retVal = new DataObjects.ToolWithRelationshipInfo(
                    mWcfToolGetter.ExtractFromDataReader(dr),
                    mWcfIssuedToolDisplayGetter.ExtractFromDataReader(dr) != null,
                    false,
                    false,
                    mWcfToolsParentGetter.ExtractFromDataReader(dr),
                    new WcfToolsParentChild[0]
                );
                items.Add(retVal);
            } else {
                retVal = lastItem;
            }

            var childTool = mWcfToolsChildGetter.ExtractFromDataReader(dr);
            // A child is appended only when the row has one and no existing entry matches it,
            // because joined rows can repeat. The array is copied to a list and back since arrays
            // cannot grow.
            if (childTool != null && !retVal.Children.Any(c => c.Id == childTool.ChildId)) {
                var l = retVal.Children.ToList();
                l.Add(childTool);

                retVal.Children = l.ToArray();
            }

            return retVal;
        }

        /// <summary>
        /// Runs over the maintenance query's rows, after the main pass. It looks up the already
        /// built item by tool ID and sets HasMaintenances from the first row of each tool. Later
        /// rows for the same tool return lastItem unchanged.
        /// </summary>
        private DataObjects.ToolWithRelationshipInfo ExtractFromDataReader_HasMaintenances(DbDataReader dr, IDictionary<int, DataObjects.ToolWithRelationshipInfo> itemDictionary, DataObjects.ToolWithRelationshipInfo lastItem) {
            DataObjects.ToolWithRelationshipInfo retVal;

            var toolId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null ? toolId.HasValue : lastItem.Tool.ID != toolId) {
                retVal = itemDictionary[toolId.Value];
                retVal.HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null;
            } else {
                retVal = lastItem;
            }

            return retVal;
        }

        /// <summary>
        /// Works like the maintenance extractor, but sets HasStatus from the status join.
        /// </summary>
        private DataObjects.ToolWithRelationshipInfo ExtractFromDataReader_HasStatus(DbDataReader dr, IDictionary<int, DataObjects.ToolWithRelationshipInfo> itemDictionary, DataObjects.ToolWithRelationshipInfo lastItem) {
            DataObjects.ToolWithRelationshipInfo retVal;

            var toolId = mWcfToolGetter.ExtractIdFromDataReader(dr);
            if (lastItem == null ? toolId.HasValue : lastItem.Tool.ID != toolId) {
                retVal = itemDictionary[toolId.Value];
                retVal.HasStatus = mWcfToolStatusGetter.ExtractFromDataReader(dr) != null;
            } else {
                retVal = lastItem;
            }

            return retVal;
        }
    }
    /// <summary>
    /// Reads audit types together with their joined custom text.
    /// </summary>
    public class WcfAuditTypeGetter : AbstractGetter<WcfAuditType> {
        private WcfCustomTextGetter mWcfCustomTextGetter;

        public override string Table { get; } = "AuditTypes";

        protected override string LocalAlias { get; } = "at";

        protected override List<string> ColumnNames { get; } = new List<string>() {
            "ID", "Name", "ConfirmationType", "ToolType", "DualUser", "AssumeConfirm"
        };

        public WcfAuditTypeGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        protected override List<IQueryBuilder> GetJoinedGetters() {
            // Custom text is joined on this table's CustomTextID, a column that is not listed in
            // ColumnNames.
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.CustomTextID");
            return new List<IQueryBuilder>() { mWcfCustomTextGetter };
        }

        /// <summary>
        /// A null name becomes an empty string, so the parameter is never null. It returns the
        /// first match, or null.
        /// </summary>
        public WcfAuditType GetByName(string name) {
            var filters = new List<string>() {
                $"{Alias}.Name = @name"
            };
            var parameters = new List<DbParameter>() {
                DalFactory.GetDbParameter("@name", System.Data.SqlDbType.NVarChar, name ?? string.Empty)
            };

            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        /// <summary>
        /// Returns the audit types assigned to the given location or to any closure ancestor of it.
        /// For example, a type assigned to location 2 is returned for location 9 when 9 is listed
        /// as a descendant of 2.
        /// </summary>
        public List<WcfAuditType> FilterByLocation(int locationId) {
            List<string> filters;
            List<DbParameter> parameters;

            filters = new List<string> {
                $@"{Alias}.ID IN (
                    SELECT AuditTypeID FROM AuditTypes_Locations
                    INNER JOIN LocationsClosure as {Alias}_lc ON {Alias}_lc.Ancestor = LocationID
                    WHERE {Alias}_lc.Descendant = @locationId
                )"
            };

            parameters = new List<DbParameter> {
                DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, locationId)
            };

            return Get(GetDbQuery(filters), parameters);
        }

        /// <summary>
        /// A null ID means the left-joined row was absent, so no object is built. The integer
        /// columns are cast to the enums without a range check.
        /// </summary>
        public override WcfAuditType ExtractFromDataReader(DbDataReader dr) {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfAuditType() {
                Id = id.Value,

                Name = ReadString(dr, "Name"),
                ConfirmationType = (ToolControlSystem.Enums.AuditConfirmationTypes)ReadInt(dr, "ConfirmationType"),
                ToolType = (ToolControlSystem.Enums.AuditToolTypes)ReadInt(dr, "ToolType"),
                DualUser = ReadBoolean(dr, "DualUser"),
                AssumeConfirm = ReadBoolean(dr, "AssumeConfirm"),

                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }

    /// <summary>
    /// Only the ID is read from the table; everything else comes from the joined custom text.
    /// </summary>
    public class WcfCertificationGetter : AbstractGetter<WcfCertification> {
        private WcfCustomTextGetter mWcfCustomTextGetter;
        public override string Table { get; } = "Certifications";

        protected override string LocalAlias { get; } = "cert";

        protected override List<string> ColumnNames { get; } = new List<string>() {
            "ID"
        };

        public WcfCertificationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        protected override List<IQueryBuilder> GetJoinedGetters() {
            mWcfCustomTextGetter = new WcfCustomTextGetter(mDbConnection, Alias, $"ID = {Alias}.CustomTextID");
            return new List<IQueryBuilder>() { mWcfCustomTextGetter };
        }

        public override WcfCertification ExtractFromDataReader(DbDataReader dr) {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfCertification() {
                Id = id.Value,

                CustomText = mWcfCustomTextGetter.ExtractFromDataReader(dr)
            };
        }
    }

    public class WcfCompartmentGetter : AbstractGetter<WcfCompartment> {
        protected override List<string> ColumnNames { get; } = new List<string>() {
            "ID", "LocationID", "CompartmentNumber", "Type", "ToolID"
        };

        public WcfCompartmentGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        #region Abstract Getter Methods

        public override string Table => "Compartments";

        protected override string LocalAlias => "cmpt";

        /// <summary>
        /// Returns a builder that carries only this getter's join-to-parent condition, for use as
        /// an extra join while filtering.
        /// </summary>
        public BasicQueryBuilder GetCompartmentQueryBuilderForFiltering() {
            return new BasicQueryBuilder(JoinToParent);
        }

        public List<WcfCompartment> FilterByDeviceLocation(int deviceLocationId) {
            var filters = new List<string>() {
                $"{Alias}.LocationID = @locationId"
            };
            var parameters = new List<DbParameter>() {
                DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, deviceLocationId)
            };

            return Get(GetDbQuery(filters), parameters);
        }

        /// <summary>
        /// Matches a compartment by device location and number, and returns the first match or
        /// null.
        /// </summary>
        public WcfCompartment GetByDeviceLocationAndCompartmentNumber(int deviceLocationId, int compartmentNumber) {
            var filters = new List<string>() {
                $"{Alias}.LocationID = @locationId",
                $"{Alias}.CompartmentNumber = @compartmentNumber",
            };
            var parameters = new List<DbParameter>() {
                DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, deviceLocationId),
                DalFactory.GetDbParameter("@compartmentNumber", System.Data.SqlDbType.Int, compartmentNumber)
            };

            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        public WcfCompartment GetByToolId(int toolId) {
            var filters = new List<string>() {
                $"{Alias}.ToolID = @toolId",
            };
            var parameters = new List<DbParameter>() {
                DalFactory.GetDbParameter("@toolId", System.Data.SqlDbType.Int, toolId)
            };

            return Get(GetDbQuery(filters), parameters).FirstOrDefault();
        }

        /// <summary>
        /// ToolID is read as nullable, so a compartment with no tool keeps a null toolId. The
        /// constructor takes type before compartment number.
        /// </summary>
        public override WcfCompartment ExtractFromDataReader(DbDataReader dr) {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            var locationId = ReadInt(dr, "LocationID");
            var compartmentNumber = ReadInt(dr, "CompartmentNumber");
            var type = ReadInt(dr, "Type");

            var toolId = ReadNullableInt(dr, "ToolID");

            return new WcfCompartment(id.Value, locationId, (ToolControlSystem.Wcf.CompartmentTypes)type, compartmentNumber, toolId);
        }

        #endregion
    }
#pragma warning restore CS1591

}
