/*
 * Loads master tools with their master maintenances, their kit template entries and their kit
 * parents, one MasterToolWithRelationshipInfo per tool. The main query joins master maintenances
 * on MasterToolID, and ExtractFromDataReader folds each tool's consecutive rows into one item,
 * adding a maintenance per row. Two further queries join the parent-child table, once on ParentId
 * and once on ChildId; their extractors fetch the existing item from itemDictionary and fill
 * KitTemplate or KitParents. GetJoinedGetters creates the master tool getter that the delegating
 * members, OrderBy and GetMultiQueryJoinedGetter all read, so it has to run first.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.DataObjects;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.Getters
{
    public class MasterToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<MasterToolWithRelationshipInfo>
    {
        WcfMasterToolGetter mWcfMasterToolGetter;
        WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
        WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Children;
        WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Parents;

        protected override List<string> ColumnNames { get; } = new List<string>();

        public MasterToolWithRelationshipInfoGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache) : base(dbConnection, udfCache)
        {

        }

        public override string Table
        {
            get { return mWcfMasterToolGetter.Table; }
        }

        protected override string LocalAlias
        {
            get { return "mtwr"; }
        }

        protected override string TableWithAlias
        {
            get { return Table + " AS " + mWcfMasterToolGetter.Alias; }
        }

        internal override string PrimaryKey
        {
            get { return mWcfMasterToolGetter.PrimaryKey; }
        }

        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfMasterToolGetter.GetPrimaryKeyFilters(key);
        }

        protected override int GetPrimaryKey(MasterToolWithRelationshipInfo item)
        {
            return item.MasterTool.Id;
        }

        public override int GetMaxId()
        {
            return mWcfMasterToolGetter.GetMaxId();
        }

        public override int GetNextAvailableLocalId()
        {
            return mWcfMasterToolGetter.GetNextAvailableLocalId();
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The maintenance condition MasterToolID = tool ID attaches each tool's maintenances,
            // so a tool with n maintenances spans n rows of the main query.
            mWcfMasterToolGetter = new WcfMasterToolGetter(mDbConnection, mUserDefinedFieldCache, Alias, null);
            mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias, "MasterToolID = " + mWcfMasterToolGetter.Alias + ".ID");

            return new List<IQueryBuilder>
            {
                mWcfMasterToolGetter,
                mWcfMasterMaintenanceGetter
            };
        }

        /// <summary>
        /// Reads mWcfMasterToolGetter and OrderBy, so it depends on GetJoinedGetters having run.
        /// Both parent-child getters use opposite conditions: ParentId = tool ID gives entries
        /// where the tool is the parent (its kit template), and ChildId = tool ID gives those where
        /// it is the child (its kit parents). Separate queries keep maintenance, child and parent
        /// rows from multiplying together.
        /// </summary>
        protected override List<MultiQuery> GetMultiQueryJoinedGetter()
        {
            mWcfMasterToolParentChildGetter_Children = new WcfMasterToolParentChildGetter(mDbConnection, Alias, "ParentId = " + mWcfMasterToolGetter.Alias + ".ID");
            mWcfMasterToolParentChildGetter_Parents = new WcfMasterToolParentChildGetter(mDbConnection, Alias, "ChildId = " + mWcfMasterToolGetter.Alias + ".ID");

            // Each order appends the related id and LocationGenericsId after the tool id, so
            // entries come out in a fixed order within KitTemplate and KitParents.
            return new List<MultiQuery>()
            {
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfMasterToolGetter,
                        mWcfMasterToolParentChildGetter_Children
                    },
                    Extractor = x => ExtractFromDataReader_KitTemplate(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = OrderBy + ", " + mWcfMasterToolParentChildGetter_Children.Alias + "_ChildId, " + mWcfMasterToolParentChildGetter_Children.Alias + "_LocationGenericsId"
                },
                new MultiQuery
                {
                    JoinedGetters = new List<IQueryBuilder>
                    {
                        mWcfMasterToolGetter,
                        mWcfMasterToolParentChildGetter_Parents
                    },
                    Extractor = x => ExtractFromDataReader_KitParents(x.dr, x.itemDictionary, x.lastItem),
                    OrderByOverride = OrderBy + ", " + mWcfMasterToolParentChildGetter_Parents.Alias + "_ParentId, " + mWcfMasterToolParentChildGetter_Parents.Alias + "_LocationGenericsId"
                }
            };
        }

        protected override string OrderBy
        {
            get { return "ORDER BY " + mWcfMasterToolGetter.Alias + "_ID"; }
        }

        /// <summary>
        /// The three lists start empty and are filled by the master tool getter's AddFiltering from
        /// the optional arguments, then passed with the paging arguments to GetAll.
        /// </summary>
        public List<MasterToolWithRelationshipInfo> FilterBy(int offset, int limit, out int count, bool? deactivated = null, string partNumber = null, int? issueBehavior = null, int? returnVerify = null, int? issueVerify = null, string tag = null, string description_search = null)
        {
            var joins = new List<string>();
            var mWhereClauses = new List<string>();
            var mWhereClauseParameters = new List<DbParameter>();

            mWcfMasterToolGetter.AddFiltering(mWhereClauses, mWhereClauseParameters, joins, deactivated, partNumber, issueBehavior, returnVerify, issueVerify, tag, description_search);

            return GetAll(offset, limit, out count, joins, null, mWhereClauses, mWhereClauseParameters);
        }

        /// <summary>
        /// True because one tool spans several rows, one per master maintenance, so only the
        /// overload taking items and lastItem can build an item.
        /// </summary>
        protected override bool SingleItemRequiresMutipleReads
        {
            get { return true; }
        }

        public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// A row whose tool id differs from lastItem's creates a new item with empty lists and adds
        /// it to items; otherwise lastItem is reused, and each row adds its master maintenance if
        /// one extracts as non-null. Example: rows (tool 3, mm 10), (tool 3, mm 11), (tool 4, none)
        /// give tool 3 with two maintenances and tool 4 with none, provided each tool's rows are
        /// adjacent.
        /// </summary>
        public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<MasterToolWithRelationshipInfo> items, MasterToolWithRelationshipInfo lastItem)
        {
            var PId = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);

            MasterToolWithRelationshipInfo current;
            if (lastItem == null || (lastItem.MasterTool.Id != PId))
            {
                current = new MasterToolWithRelationshipInfo
                {
                    MasterTool = mWcfMasterToolGetter.ExtractFromDataReader(dr),
                    MasterMaintenances = new List<ToolControlSystem.Wcf.WcfMasterMaintenance>(),
                    KitParents = new List<ToolControlSystem.Wcf.WcfMasterToolParentChild>(),
                    KitTemplate = new List<ToolControlSystem.Wcf.WcfMasterToolParentChild>()
                };

                items.Add(current);
            }
            else
            {
                current = lastItem;
            }

            var masterMaintenance = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr);
            if (masterMaintenance != null)
            {
                current.MasterMaintenances.Add(masterMaintenance);
            }

            return current;
        }

        /// <summary>
        /// Never creates items: itemDictionary must already hold the tool built by the main query,
        /// or the indexer throws, and a null id throws InvalidOperationException from
        /// Nullable.Value. Each row adds its parent-child entry, if any, to KitTemplate.
        /// </summary>
        MasterToolWithRelationshipInfo ExtractFromDataReader_KitTemplate(DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
        {
            var PId = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);

            MasterToolWithRelationshipInfo current;
            if (lastItem == null || (lastItem.MasterTool.Id != PId))
            {
                current = itemDictionary[PId.Value];
            }
            else
            {
                current = lastItem;
            }

            var masterMaintenance = mWcfMasterToolParentChildGetter_Children.ExtractFromDataReader(dr);
            if (masterMaintenance != null)
            {
                current.KitTemplate.Add(masterMaintenance);
            }

            return current;
        }

        /// <summary>
        /// Mirrors the kit template extractor over the ChildId query, adding entries to KitParents.
        /// </summary>
        MasterToolWithRelationshipInfo ExtractFromDataReader_KitParents(DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
        {
            var PId = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);

            MasterToolWithRelationshipInfo current;
            if (lastItem == null || (lastItem.MasterTool.Id != PId))
            {
                current = itemDictionary[PId.Value];
            }
            else
            {
                current = lastItem;
            }

            var masterMaintenance = mWcfMasterToolParentChildGetter_Parents.ExtractFromDataReader(dr);
            if (masterMaintenance != null)
            {
                current.KitParents.Add(masterMaintenance);
            }

            return current;
        }
    }
}
