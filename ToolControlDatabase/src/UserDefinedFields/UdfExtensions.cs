/*
 * Maps each user defined field to its own database column, named "User" plus the field ID in six
 * digits, on the table picked by the field's target. It builds DataTable columns, comma-led column
 * lists and SET pairs for INSERT and UPDATE SQL, and binds the parameters for them. All of these
 * use the same column name, so the "@" names in the SQL match the bound parameters, and values are
 * bound in list order. Columns are added and dropped with ALTER TABLE, and existing ones are found
 * by scanning the schema for that name pattern. GetSystemType, GetDbType and GetColumnAddFragment
 * must cover the same data types, because any type without a case throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UserDefinedFields
{
    /// <summary>
    /// Utilities for working with user defined fields in the database
    /// </summary>
    public static class UdfExtensions
    {
        /// <summary>
        /// Prefix of every user defined column name; the schema scan matches on this prefix plus
        /// the digit count.
        /// </summary>
        private const string BASE_UDF_COLUMN_NAME = "User";

        /// <summary>
        /// Num digits used in the column name
        /// </summary>
        private const int NUM_UDF_COLUMN_NAME_DIGITS = 6;

        /// <summary>
        /// The column name is "User" plus the ID padded to 6 digits, for example ID 42 gives
        /// "User000042". IDs above 999999 give longer names that the column-name scan below does
        /// not match.
        /// </summary>
        public static string GetUserDefinedColumnName(this WcfUserDefinedField userDefinedField)
        {
            // D6 pads with zeros, so ID 7 gives "User000007". A negative ID such as -5 gives
            // "User-000005", which is 11 characters and is missed by the scan.
            return $"{BASE_UDF_COLUMN_NAME}{userDefinedField.ID:D6}";
        }

        /// <summary>
        /// Adds one typed column per field, with its type from GetSystemType; a null list adds
        /// nothing. A column name already in the table makes Columns.Add throw, so this is meant
        /// for a table without these columns.
        /// </summary>
        public static void AddUserDefinedColumnsToDataTable(DataTable tableData, List<WcfUserDefinedField> userDefinedFields)
        {
            if (userDefinedFields != null)
            {
                foreach (var udf in userDefinedFields)
                {
                    tableData.Columns.Add(udf.GetUserDefinedColumnName(), udf.DataType.GetSystemType());
                }
            }
        }

        /// <summary>
        /// Each entry starts with a comma so it can follow the fixed column list; an empty or null
        /// list adds nothing.
        /// </summary>
        public static string CreateUserDefinedFieldsForInsert(List<WcfUserDefinedField> userDefinedFields, bool isParameters)
        {
            if ((userDefinedFields?.Count ?? 0) == 0)
            {
                return string.Empty;
            }

            var udfColumns = new StringBuilder();
            foreach (var udf in userDefinedFields)
            {
                // With isParameters true, IDs 1 and 7 give ", @User000001" and ", @User000007",
                // each ending with a newline. With false, the same names come without "@". The two
                // forms are meant for the column list and the VALUES list of one INSERT.
                udfColumns.AppendLine(", " + (isParameters ? "@" : string.Empty) + udf.GetUserDefinedColumnName());
            }

            return udfColumns.ToString();
        }

        public static string CreateUserDefinedFieldsForUpdate(List<WcfUserDefinedField> userDefinedFields)
        {
            if ((userDefinedFields?.Count ?? 0) == 0)
            {
                return string.Empty;
            }

            var udfColumns = new StringBuilder();
            foreach (var udf in userDefinedFields)
            {
                // ID 42 gives ", User000042 = @User000042", which follows the fixed SET
                // assignments of an UPDATE.
                udfColumns.AppendLine(", " + udf.GetUserDefinedColumnName() + " = @" + udf.GetUserDefinedColumnName());
            }

            return udfColumns.ToString();
        }

        /// <summary>
        /// Values are matched to fields by position. Missing or null values are bound as DBNull, so
        /// a shorter value array leaves the remaining columns null.
        /// </summary>
        public static void AddUserDefinedFieldParametersToCommand(DbCommand command, List<WcfUserDefinedField> userDefinedFields, object[] userDefinedValues)
        {
            if (userDefinedFields == null)
            {
                return; // nothing to do
            }

            // The fields list drives the loop, so extra values past its count are ignored.
            for (int i = 0; i < userDefinedFields.Count; i++)
            {
                object udfVal;
                // With three fields and values [5], the first parameter gets 5 and the other two
                // get DBNull.
                if (userDefinedValues == null || userDefinedValues.Length <= i)
                {
                    // assume null
                    udfVal = DBNull.Value;
                }
                else
                {
                    udfVal = userDefinedValues[i] ?? DBNull.Value;
                }

                // The parameter name is "@" plus the column name, the same name that
                // CreateUserDefinedFieldsForInsert and CreateUserDefinedFieldsForUpdate put in the
                // SQL.
                command.Parameters.Add(DalFactory.GetDbParameter("@" + userDefinedFields[i].GetUserDefinedColumnName(), userDefinedFields[i].DataType.GetDbType(), udfVal));
            }
        }

        /// <summary>
        /// Gives the CLR type used for DataTable columns.
        /// </summary>
        public static Type GetSystemType(this UserDefinedFieldDataTypes userDefinedFieldDataType)
        {
            switch (userDefinedFieldDataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return typeof(bool);
                case UserDefinedFieldDataTypes.Date:
                    return typeof(DateTime);
                case UserDefinedFieldDataTypes.Decimal:
                    return typeof(decimal);
                case UserDefinedFieldDataTypes.Integer:
                    return typeof(int);
                case UserDefinedFieldDataTypes.Text:
                    return typeof(string);
                default:
                    throw new NotImplementedException(userDefinedFieldDataType.ToString());
            }
        }

        /// <summary>
        /// Gives the SQL type used when binding parameters, which should agree with the column type
        /// from GetColumnAddFragment.
        /// </summary>
        public static SqlDbType GetDbType(this UserDefinedFieldDataTypes userDefinedFieldDataType)
        {
            switch (userDefinedFieldDataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return SqlDbType.Bit;
                case UserDefinedFieldDataTypes.Date:
                    return SqlDbType.DateTime;
                case UserDefinedFieldDataTypes.Decimal:
                    return SqlDbType.Decimal;
                case UserDefinedFieldDataTypes.Integer:
                    return SqlDbType.Int;
                case UserDefinedFieldDataTypes.Text:
                    return SqlDbType.NVarChar;
                default:
                    throw new NotImplementedException(userDefinedFieldDataType.ToString());
            }
        }

        public static void DropColumn(this WcfUserDefinedField item, DbConnection dbConnection)
        {
            string columnName = item.GetUserDefinedColumnName();
            // The table comes from the field's TargetTable, so a Tool field is dropped from
            // "Tools".
            DropColumn(item.TargetTable, columnName, dbConnection);
        }

        /// <summary>
        /// Skipped when the column is absent, so dropping twice does no harm. Table and column
        /// names are built into the SQL text, not passed as parameters.
        /// </summary>
        private static void DropColumn(UserDefinedFieldTargets targetTable, string columnName, DbConnection dbConnection)
        {
            string tableName = targetTable.GetTableName();

            if (DbModificationHelper.DbColumnExists(tableName, columnName, dbConnection))
            {
                using (var command = DalFactory.GetDbCommand($"ALTER TABLE {tableName} DROP COLUMN {columnName};", dbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public static void DropAllUserDefinedFieldsForTable(UserDefinedFieldTargets targetTable, DbConnection dbConnection)
        {
            // Names come from the schema scan, so each column that fits the pattern is dropped,
            // whether or not it came from a field in a list.
            var colNames = GetUserDefinedFieldColumnNamesForTable(targetTable, dbConnection);
            foreach (var item in colNames)
            {
                DropColumn(targetTable, item, dbConnection);
            }
        }

        public static void DropAllUserDefinedFields(DbConnection dbConnection)
        {
            // Walks every value of the target enum in turn. A target that GetTableName does not
            // map throws, which stops the loop after the earlier tables have already lost their
            // columns.
            foreach (var t in Enum.GetValues(typeof(UserDefinedFieldTargets)))
            {
                DropAllUserDefinedFieldsForTable((UserDefinedFieldTargets)t, dbConnection);
            }
        }

        /// <summary>
        /// Keeps only names that are "User" plus exactly 6 more characters, so the fixed columns of
        /// the table are not caught up.
        /// </summary>
        public static List<string> GetUserDefinedFieldColumnNamesForTable(UserDefinedFieldTargets targetTable, DbConnection dbConnection)
        {
            string tableName = targetTable.GetTableName();
            var udfColumnNames = new List<string>();

            // A local function that closes over udfColumnNames, so both engine branches add to the
            // same list.
            void ReadColumnNamesFromCommand(DbCommand dbCommand, string colNameValue)
            {
                using (var reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string colName = Convert.ToString(reader[colNameValue]);
                        // "User000042" is 10 characters and is kept; "UserName" is 8 and is
                        // skipped.
                        if (colName.StartsWith(BASE_UDF_COLUMN_NAME) && colName.Length == BASE_UDF_COLUMN_NAME.Length + NUM_UDF_COLUMN_NAME_DIGITS)
                        {
                            udfColumnNames.Add(colName);
                        }
                    }
                }
            }

            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    // On SQL Server, INFORMATION_SCHEMA.columns has one row per column, and the
                    // table name is bound as a parameter.
                    using (var command = DalFactory.GetDbCommand("select column_name from INFORMATION_SCHEMA.columns WHERE table_name = @tableName", dbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@tableName", SqlDbType.NVarChar, tableName));
                        ReadColumnNamesFromCommand(command, "column_name");
                    }
                    break;

                case DalFactory.SQLEngineType.SQLite:
                    using (var command = DalFactory.GetDbCommand("PRAGMA table_info(" + tableName + ");", dbConnection))
                    {
                        ReadColumnNamesFromCommand(command, "name");
                    }
                    break;

                default:
                    // Any engine other than SQL Server or SQLite is rejected.
                    throw new NotImplementedException();
            }

            // Empty when the table has no matching columns.
            return udfColumnNames;
        }

        public static void AddColumn(this WcfUserDefinedField item, DbConnection dbConnection)
        {
            var tableName = item.TargetTable.GetTableName();
            var columnName = item.GetUserDefinedColumnName();

            // Adding a column that already exists is skipped, so calling this again has no effect.
            if (!DbModificationHelper.DbColumnExists(tableName, columnName, dbConnection))
            {
                // A Decimal field with ID 7 on Tool gives "ALTER TABLE Tools ADD User000007
                // decimal(9,2);".
                using (var command = DalFactory.GetDbCommand($"ALTER TABLE {tableName} ADD {columnName} {item.DataType.GetColumnAddFragment()};", dbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public static string GetColumnAddFragment(this UserDefinedFieldDataTypes item)
        {
            switch (item)
            {
                case UserDefinedFieldDataTypes.Integer:
                    return "int";
                case UserDefinedFieldDataTypes.Decimal:
                    // Allows 9 digits with 2 after the point, so the largest value is 9999999.99.
                    return "decimal(9,2)";
                case UserDefinedFieldDataTypes.Date:
                    return "datetime";
                case UserDefinedFieldDataTypes.Text:
                    return DalFactory.NVARCHAR_CI(255);
                case UserDefinedFieldDataTypes.Boolean:
                    return "bit";
                default:
                    throw new NotImplementedException(item.ToString());
            }
        }

        public static string GetTableName(this UserDefinedFieldTargets item)
        {
            switch (item)
            {
                case UserDefinedFieldTargets.MasterTool:
                    return "MasterTools";
                case UserDefinedFieldTargets.Tool:
                    return "Tools";
                default:
                    throw new NotImplementedException(item.ToString());
            }
        }

        /// <summary>
        /// Compare 2 objects for equality by the given type
        /// </summary>
        public static bool EqualityCheck(this object a, object b, UserDefinedFieldDataTypes dataType)
        {
            // Two nulls count as equal, and one null against a value counts as unequal, before any
            // cast is made.
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            // Each case unboxes to the nullable form of one type. The boxed object must be exactly
            // that type, so a long passed for Integer throws InvalidCastException. Text uses
            // string.Equals, which compares ordinally and is case-sensitive.
            switch (dataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return ((bool?)a).Equals((bool?)b);
                case UserDefinedFieldDataTypes.Integer:
                    return ((int?)a).Equals((int?)b);
                case UserDefinedFieldDataTypes.Date:
                    return ((DateTime?)a).Equals((DateTime?)b);
                case UserDefinedFieldDataTypes.Text:
                    return ((string)a).Equals((string)b);
                case UserDefinedFieldDataTypes.Decimal:
                    return ((decimal?)a).Equals((decimal?)b);
                default:
                    throw new NotImplementedException(dataType.ToString());
            }
        }
    }
}
