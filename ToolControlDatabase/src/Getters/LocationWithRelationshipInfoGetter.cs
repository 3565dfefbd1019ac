/*
 * Loads locations together with their direct parent, their direct children and the employee and
 * group profiles attached to them, producing one LocationWithRelationshipInfo per location. The
 * main query joins the location columns with the closure table twice at depth 1, upward for the
 * parent and downward for the children, so a location with several children spans several rows
 * that ExtractFromDataReader folds into one item. Two further queries each join one profile table,
 * and their extractors look up the item already built, by location id in itemDictionary, and
 * append to its lists. Table, key, id and alias information all come from a WcfLocationGetter
 * created in GetJoinedGetters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlDatabase.DataObjects;
using ToolControlOperations.EventLog;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public class LocationWithRelationshipInfoGetter : AbstractMultiQueryGetter<LocationWithRelationshipInfo>
    {
        /// <summary>
        /// Assigned only in GetJoinedGetters and null until then; Table, TableWithAlias,
        /// PrimaryKey, the id methods, FilterBy and every extractor dereference it, so calling any
        /// of them earlier throws NullReferenceException.
        /// </summary>
        WcfLocationGetter mWcfLocationGetter;

        protected override string LocalAlias { get; } = "lwr";
        protected override List<string> ColumnNames { get; } = new List<string>();

        public LocationWithRelationshipInfoGetter(DbConnection dbConnection) : base(dbConnection, null)
        {
        }

        public override string Table
        {
            get { return mWcfLocationGetter.Table; }
        }
        protected override string TableWithAlias
        {
            get { return Table + " AS " + mWcfLocationGetter.Alias; }
        }
        internal override string PrimaryKey
        {
            get { return mWcfLocationGetter.PrimaryKey; }
        }
        protected override string OrderBy
        {
            // Appends the child id as a tie-breaker after the base ordering, giving a fixed order
            // to the several rows the tree_chld join yields per location, and so to each ChildIds
            // list.
            get { return base.OrderBy + ", " + Alias + "_ChildId"; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfLocationGetter.GetPrimaryKeyFilters(key);
        }

        protected override int GetPrimaryKey(LocationWithRelationshipInfo item)
        {
            return item.Location.Id;
        }

        public override int GetMaxId()
        {
            return mWcfLocationGetter.GetMaxId();
        }

        public override int GetNextAvailableLocalId()
        {
            return mWcfLocationGetter.GetNextAvailableLocalId();
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias, null);
            // Depth = 1 restricts both closure joins to direct relations: tree_prnt gives the
            // immediate parent, null for a location without one because it is a LEFT JOIN, and
            // tree_chld gives one row per immediate child, so a location with three children spans
            // three rows, or one row with a null child id if it has none.
            return new List<IQueryBuilder>
            {
                mWcfLocationGetter,
                // parent ID
                new BasicQueryBuilder("LEFT JOIN LocationsClosure tree_prnt ON tree_prnt.Descendant = " + mWcfLocationGetter.Alias + ".Id AND tree_prnt.Depth = 1",
                    "tree_prnt.Ancestor AS " + Alias + "_ParentId"),
                // child IDs
                new BasicQueryBuilder("LEFT JOIN LocationsClosure tree_chld ON tree_chld.Ancestor = " + mWcfLocationGetter.Alias + ".Id AND tree_chld.Depth = 1",
                    "tree_chld.Descendant AS " + Alias + "_ChildId")
            };
        }

        /// <summary>
        /// Profiles come from separate queries; joined into the main query, a location's row count
        /// would be the product of its child, employee-profile and group-profile counts.
        /// OrderByOverride uses base.OrderBy because the overridden OrderBy names the _ChildId
        /// column, which these queries do not select.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            return new List<MultiQuery>
            {
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder("LEFT JOIN Employees_Locations_Profiles elp ON elp.LocationId = " + mWcfLocationGetter.Alias + ".Id",
                            @"
                                elp.EmployeeId as " + Alias + "_EmployeeId," +
                            @"
                                elp.ProfileId as " + Alias + "_ProfileId"
                        )
                    },
                    Extractor = x => ExtractFromDataReader_EmployeeProfiles(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = base.OrderBy
                },
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfLocationGetter,
                        new BasicQueryBuilder("LEFT JOIN Groups_Locations_Profiles glp ON glp.LocationId = " + mWcfLocationGetter.Alias + ".Id",
                            @"
                                glp.GroupId as " + Alias + "_GroupId," +
                            @"
                                glp.ProfileId as " + Alias + "_ProfileId"
                        )
                    },
                    Extractor = x => ExtractFromDataReader_GroupProfiles(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = base.OrderBy
                },
            };
        }

        /// <summary>
        /// Each non-null argument adds one WHERE clause with its own named parameter, and a null
        /// argument leaves that column unfiltered, so with all defaults every location is paged
        /// through.
        /// </summary>
        public List<LocationWithRelationshipInfo> FilterBy(int offset, int limit, out int count, bool? deactivated = null, string customerId = null, int? templateId = null, int? locationType = null, int? locationId = null)
        {
            string from = string.Empty;
            var mWhereClauses = new List<string>();
            var mWhereClauseParameters = new List<DbParameter>();

            if (deactivated != null)
            {
                mWhereClauses.Add(mWcfLocationGetter.Alias + ".Deactivated = @deactivated");
                mWhereClauseParameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, deactivated));
            }

            if (customerId != null)
            {
                mWhereClauses.Add(mWcfLocationGetter.Alias + ".CustomerID = @customerId");
                mWhereClauseParameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));
            }

            if (templateId != null)
            {
                mWhereClauses.Add(mWcfLocationGetter.Alias + ".TemplateID = @templateId");
                mWhereClauseParameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
            }

            if (locationType != null)
            {
                mWhereClauses.Add(mWcfLocationGetter.Alias + ".LocationType = @locationType");
                mWhereClauseParameters.Add(DalFactory.GetDbParameter("@locationType", SqlDbType.Int, locationType));
            }

            // only join with the closure table if the user wants a certain top level location and isn't looking for the root itself
            if (locationId != null && (locationId != EventLog.ROOT_LOCATION_ID))
            {
                // Example: locationId 7, not the root, joins the closure rows whose Descendant is
                // the location and keeps those with Ancestor 7, limiting the result to locations
                // the closure table records under 7; passing the root id skips this filter
                // entirely.
                from += "LEFT JOIN LocationsClosure AS tree ON tree.Descendant = " + mWcfLocationGetter.Alias + ".ID";
                mWhereClauses.Add("tree.Ancestor = @locationId");
                mWhereClauseParameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
            }

            return GetAll(offset, limit, out count, null, mWhereClauses, from, mWhereClauseParameters);
        }

        protected override bool SingleItemRequiresMutipleReads
        {
            get { return true; }
        }

        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A row whose location id differs from lastItem's starts a new item with empty lists and
        /// adds it to items; any other row reuses lastItem, and either way a non-null ChildId is
        /// appended. Example: rows (4, child 8), (4, child 9), (5, no child) give item 4 with
        /// ChildIds [8, 9] and item 5 with none. Rows of one location must be adjacent, or it would
        /// be added twice.
        /// </summary>
        public override LocationWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<LocationWithRelationshipInfo> items, LocationWithRelationshipInfo lastItem)
        {
            var PId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            // A row without a location id returns null and leaves items untouched.
            if (PId == null)
            {
                return null;
            }

            LocationWithRelationshipInfo current;
            if (lastItem == null || (lastItem.Location.Id != PId))
            {
                current = new LocationWithRelationshipInfo(
                    mWcfLocationGetter.ExtractFromDataReader(dr, PId),
                    ReadNullableInt(dr, "ParentId"),
                    new List<int>(),
                    new List<WcfProfileRelation>(),
                    new List<WcfProfileRelation>());

                items.Add(current);
            }
            else
            {
                current = lastItem;
            }

            var childId = ReadNullableInt(dr, "ChildId");
            if (childId != null)
            {
                current.ChildIds.Add(childId.Value);
            }

            return current;
        }

        /// <summary>
        /// Never creates items: the item for the row's location id must already be in
        /// itemDictionary, otherwise the indexer throws KeyNotFoundException. A null EmployeeId,
        /// which the LEFT JOIN gives for a location with no employee profiles, adds nothing;
        /// ProfileId is read as a plain int only when EmployeeId is present.
        /// </summary>
        public LocationWithRelationshipInfo ExtractFromDataReader_EmployeeProfiles(DbDataReader dr, IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem)
        {
            var PId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (PId == null)
            {
                return null;
            }

            LocationWithRelationshipInfo current;
            if (lastItem == null || (lastItem.Location.Id != PId))
            {
                current = itemDictionary[PId.Value];
            }
            else
            {
                current = lastItem;
            }

            var EmployeeId = ReadNullableInt(dr, "EmployeeId");
            if (EmployeeId != null)
            {
                current.EmployeeProfiles.Add(new WcfProfileRelation { TargetID = EmployeeId.Value, ProfileID = ReadInt(dr, "ProfileId") });
            }

            return current;
        }

        /// <summary>
        /// Same pattern as the employee variant, run over the Groups_Locations_Profiles query and
        /// appending to GroupProfiles.
        /// </summary>
        public LocationWithRelationshipInfo ExtractFromDataReader_GroupProfiles(DbDataReader dr, IDictionary<int, LocationWithRelationshipInfo> itemDictionary, LocationWithRelationshipInfo lastItem)
        {
            var PId = mWcfLocationGetter.ExtractIdFromDataReader(dr);
            if (PId == null)
            {
                return null;
            }

            LocationWithRelationshipInfo current;
            if (lastItem == null || (lastItem.Location.Id != PId))
            {
                current = itemDictionary[PId.Value];
            }
            else
            {
                current = lastItem;
            }

            var GroupId = ReadNullableInt(dr, "GroupId");
            if (GroupId != null)
            {
                current.GroupProfiles.Add(new WcfProfileRelation { TargetID = GroupId.Value, ProfileID = ReadInt(dr, "ProfileId") });
            }

            return current;
        }
    }
}
