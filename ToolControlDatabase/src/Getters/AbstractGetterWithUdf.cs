/*
 * Extends a getter so that its selected columns also include the user-defined fields for one
 * target table, and reads those field values from a result row according to each field's data
 * type. The field list is loaded lazily the first time it is needed. It comes from the cache
 * provider when one was given, and otherwise from a query on the connection. The column list is
 * built on first access by appending each field's column name to the subclass's standard columns.
 * ReadUserDefinedFields returns values in the same order as the field list passed to it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlDatabase.UserDefinedFields;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public abstract class AbstractGetterWithUdf<T_GET> : AbstractGetter<T_GET>
        where T_GET : class
    {
        private readonly ToolControlSystem.Enums.UserDefinedFieldTargets mTargetTable;
        private List<WcfUserDefinedField>? mUserDefinedFields;
        private readonly IUserDefinedFieldCacheProvider? mUdfCache;
        private List<string>? mColumnNames;

        protected AbstractGetterWithUdf(DbConnection dbConnection, ToolControlSystem.Enums.UserDefinedFieldTargets targetTable,
            IUserDefinedFieldCacheProvider? udfCache, string? inheritedAlias = null, string? leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            mTargetTable = targetTable;
            mUdfCache = udfCache;
        }

        protected List<WcfUserDefinedField> UserDefinedFields
        {
            get
            {
                // Loaded once and then kept, so field definitions added after the first access are
                // not seen by this instance.
                if (mUserDefinedFields == null)
                {
                    if (mUdfCache != null)
                    {
                        mUserDefinedFields = mUdfCache.GetUserDefinedFieldCache(mTargetTable);
                    }
                    else
                    {
                        // With no cache provider, the fields are queried directly, which needs the
                        // connection to be set at this point.
                        mUserDefinedFields = new WcfUserDefinedFieldGetter(mDbConnection!).FilterByTargetTable(mTargetTable);
                    }

                }
                return mUserDefinedFields;
            }
        }

        protected abstract List<string> StandardColumnNames { get; }

        protected override List<string> ColumnNames
        {
            get
            {
                if (mColumnNames == null)
                {
                    // The standard list is extended in place and then kept as the column list. For
                    // example, standard columns [Id, Name] plus two fields give [Id, Name,
                    // field1Column, field2Column].
                    StandardColumnNames.AddRange(UserDefinedFields.Select(udf => udf.GetUserDefinedColumnName()));
                    mColumnNames = StandardColumnNames;
                }

                return mColumnNames;
            }
        }

        /// <summary>
        /// A null field list gives an empty array. Otherwise the result has one slot per field, so
        /// index i holds the value of the i-th field.
        /// </summary>
        protected object?[] ReadUserDefinedFields(DbDataReader dr, List<WcfUserDefinedField>? userDefinedFields)
        {
            if(userDefinedFields == null)
            {
                return new object?[0];
            }
            object?[] userDefinedFieldValues = new object?[userDefinedFields.Count];
            int i = 0;
            foreach (WcfUserDefinedField udf in userDefinedFields)
            {
                object? value;
                string columnName = udf.GetUserDefinedColumnName();
                // The field's data type picks the typed reader, and each reader looks up the
                // column by the field's generated column name.
                switch (udf.DataType)
                {
                    case ToolControlSystem.Enums.UserDefinedFieldDataTypes.Integer:
                        value = ReadNullableInt(dr, columnName);
                        break;
                    case ToolControlSystem.Enums.UserDefinedFieldDataTypes.Text:
                        value = ReadString(dr, columnName);
                        break;
                    case ToolControlSystem.Enums.UserDefinedFieldDataTypes.Boolean:
                        value = ReadNullableBooleanAsBoolean(dr, columnName);
                        break;
                    case ToolControlSystem.Enums.UserDefinedFieldDataTypes.Decimal:
                        value = ReadNullableDecimal(dr, columnName);
                        break;
                    case ToolControlSystem.Enums.UserDefinedFieldDataTypes.Date:
                        value = ReadNullableDateTime(dr, columnName);
                        break;
                    default:
                        // An unrecognised data type still fills its slot with null, so later
                        // values keep their positions.
                        value = null;
                        break;
                }
                userDefinedFieldValues[i++] = value;
            }

            return userDefinedFieldValues;
        }
    }
}
