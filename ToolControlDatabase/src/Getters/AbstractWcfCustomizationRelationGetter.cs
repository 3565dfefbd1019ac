/*
 * Reads customization relation rows, which link an owner to a customization of a given type. The
 * subclass supplies the owner id column name, so the same logic serves different owner tables. The
 * column list is fixed in the constructor. The key filters and FilterByOwnerId build parameterized
 * conditions on the table alias, and ExtractFromDataReader turns each row into a relation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public abstract class AbstractWcfCustomizationRelationGetter : AbstractGetter<WcfCustomizationRelation, (int ownerId, CustomizationTypes customizationType)>
    {
        private readonly string mOwnerIdColumnName;

        public AbstractWcfCustomizationRelationGetter(DbConnection dbConnection, string ownerIdColumnName, string? inheritedAlias = null, string? leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            mOwnerIdColumnName = ownerIdColumnName;
            // The owner column comes first, followed by CustomizationType and CustomizationId.
            ColumnNames = new List<string> { mOwnerIdColumnName, "CustomizationType", "CustomizationId"};
        }

        protected override List<string> ColumnNames { get; }

        internal override String PrimaryKey
        {
            get
            {
                // The key is the aliased owner column and type column together. For example, alias
                // "cr" and owner column "ToolId" give "cr_ToolId, cr_CustomizationType".
                return $"{Alias}_{mOwnerIdColumnName}, {Alias}_CustomizationType";
            }
        }

        /// <summary>
        /// The two conditions together pin down one relation, and the enum key is passed as its
        /// integer value.
        /// </summary>
        internal override List<Tuple<String, DbParameter>> GetPrimaryKeyFilters((int ownerId, CustomizationTypes customizationType) key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($"{Alias}.{mOwnerIdColumnName} = @ownerId", DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, key.ownerId)),
                new Tuple<string, DbParameter>($"{Alias}.CustomizationType = @type", DalFactory.GetDbParameter("@type", SqlDbType.Int, (int)key.customizationType))
            };
        }

        /// <summary>
        /// Returns every relation for one owner, whatever its customization types.
        /// </summary>
        public List<WcfCustomizationRelation> FilterByOwnerId(int ownerId)
        {
            String filter = $"{Alias}.{mOwnerIdColumnName} = @ownerId";
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, ownerId)
            };

            return Get(GetDbQuery(filter), parameters);
        }

        public override WcfCustomizationRelation? ExtractFromDataReader(DbDataReader dr)
        {
            var ownerId = ReadNullableInt(dr, mOwnerIdColumnName);
            // A row with no owner id produces no item instead of a relation.
            if(ownerId == null)
            {
                return null;
            }
            var customizationType = (CustomizationTypes)ReadInt(dr, "CustomizationType");
            var customizationId = ReadInt(dr, "CustomizationId");

            return new WcfCustomizationRelation((int)ownerId, customizationId, customizationType);
        }
    }
}
