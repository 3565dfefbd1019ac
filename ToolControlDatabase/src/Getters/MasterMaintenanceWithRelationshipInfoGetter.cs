/*
 * Loads master maintenances, each with a flag telling whether a tool maintenance refers to it.
 * GetJoinedGetters creates a master maintenance getter and a tool maintenance getter joined on
 * MasterMaintenanceID, and every table, key and id member delegates to the first, so
 * GetJoinedGetters must run before them. Rows sorted by master maintenance id are folded so that
 * the several joined rows of one master maintenance yield a single item.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.DataObjects;

namespace ToolControlDatabase.Getters
{
    public class MasterMaintenanceWithRelationshipInfoGetter : AbstractGetter<MasterMaintenanceWithRelationshipInfo>
    {
        WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
        WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;

        protected override List<string> ColumnNames { get; } = new List<string>();

        public MasterMaintenanceWithRelationshipInfoGetter(DbConnection dbConnection) : base(dbConnection, null, null)
        {

        }

        public override string Table
        {
            get { return mWcfMasterMaintenanceGetter.Table; }
        }

        protected override string LocalAlias
        {
            get { return "mmwr"; }
        }

        protected override string TableWithAlias
        {
            get { return Table + " AS " + mWcfMasterMaintenanceGetter.Alias; }
        }

        internal override string PrimaryKey
        {
            get { return mWcfMasterMaintenanceGetter.PrimaryKey; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return mWcfMasterMaintenanceGetter.GetPrimaryKeyFilters(key);
        }

        public override int GetMaxId()
        {
            return mWcfMasterMaintenanceGetter.GetMaxId();
        }

        public override int GetNextAvailableLocalId()
        {
            return mWcfMasterMaintenanceGetter.GetNextAvailableLocalId();
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias, null);
            // The condition ties each tool maintenance to its master maintenance's ID, so one
            // master maintenance can span several rows, one per referring tool maintenance.
            mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection, Alias, "MasterMaintenanceID = " + mWcfMasterMaintenanceGetter.Alias + ".ID");

            return new List<IQueryBuilder>
            {
                mWcfMasterMaintenanceGetter,
                mWcfToolMaintenanceGetter,
            };
        }

        protected override string OrderBy
        {
            // Sorting by the master maintenance id column keeps each master maintenance's rows
            // adjacent, which the fold in ExtractFromDataReader depends on.
            get { return "ORDER BY " + mWcfMasterMaintenanceGetter.Alias + "_ID"; }
        }

        protected override bool SingleItemRequiresMutipleReads
        {
            get { return true; }
        }

        public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// HasMaintenances is decided on the first row of each master maintenance only: it is true
        /// when that row's tool maintenance columns extract to a non-null object. Later rows with
        /// the same id just return lastItem.
        /// </summary>
        public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, List<MasterMaintenanceWithRelationshipInfo> items, MasterMaintenanceWithRelationshipInfo lastItem)
        {
            var PId = mWcfMasterMaintenanceGetter.ExtractIdFromDataReader(dr);

            MasterMaintenanceWithRelationshipInfo current;
            if (lastItem == null || (lastItem.MasterMaintenance.Id != PId))
            {
                current = new MasterMaintenanceWithRelationshipInfo
                {
                    MasterMaintenance = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr),
                    HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null
                };

                items.Add(current);
            }
            else
            {
                current = lastItem;
            }

            return current;
        }
    }
}
