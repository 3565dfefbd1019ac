#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads records of one table, with the rows of joined getters, into T_GET. Every column is
    /// selected as {Alias}.{Column} AS {Alias}_{Column}, so the Read methods take the plain column
    /// name and several getters of one table can share a query. A joined getter gets the alias of
    /// its parent as inheritedAlias and the join condition as leftJoinToParent, written with its
    /// own column first, e.g. "ID = e.HomeLocationID".
    /// </summary>
    public abstract class AbstractGetter<T_GET, T_PK> : IGetter<T_GET, T_PK>, IQueryBuilder
        where T_GET : class
    {
        protected DbConnection mDbConnection;
        private readonly string? mInheritedAlias;
        private readonly string? mLeftJoinToParent;

        /// <summary>
        /// GetJoinedGetters runs here, before the constructor body of a derived class.
        /// </summary>
        protected AbstractGetter(DbConnection dbConnection, string? inheritedAlias = null, string? leftJoinToParent = null)
        {
            mDbConnection = dbConnection;
            mInheritedAlias = inheritedAlias;
            mLeftJoinToParent = leftJoinToParent;
            JoinedGetters = GetJoinedGetters();
        }

        #region Table Description

        public abstract string Table { get; }

        protected abstract string LocalAlias { get; }

        protected abstract List<string> ColumnNames { get; }

        public string Alias => mInheritedAlias == null ? LocalAlias : mInheritedAlias + "_" + LocalAlias;

        protected virtual string TableWithAlias => Table + " AS " + Alias;

        public virtual string LeftJoin => "LEFT JOIN " + TableWithAlias;

        /// <summary>
        /// The join condition is put on the alias of the table that TableWithAlias names.
        /// </summary>
        public virtual string? JoinToParent
        {
            get
            {
                if (mLeftJoinToParent == null)
                {
                    return null;
                }
                string tableAlias = TableWithAlias.Substring(TableWithAlias.LastIndexOf(' ') + 1);
                return LeftJoin + " ON " + tableAlias + "." + mLeftJoinToParent;
            }
        }

        /// <summary>
        /// The result column that identifies a record.
        /// </summary>
        internal virtual string PrimaryKey => Alias + "_ID";

        internal abstract List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(T_PK key);

        protected List<IQueryBuilder> JoinedGetters { get; set; }

        protected virtual List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>();
        }

        protected virtual string OrderBy => "ORDER BY " + PrimaryKey;

        /// <summary>
        /// True when one record spans several rows, which ExtractFromDataReader(dr, items,
        /// lastItem) then merges; paging then counts records rather than rows.
        /// </summary>
        protected virtual bool SingleItemRequiresMutipleReads => false;

        #endregion Table Description

        #region IQueryBuilder

        public string Selects => SelectsGet(JoinedGetters);

        public string Joins => JoinsGet(JoinedGetters);

        public virtual void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
            foreach (var getter in JoinedGetters)
            {
                getter.RefreshDbConnection(newConnection);
            }
        }

        #endregion IQueryBuilder

        #region Query Building

        /// <summary>
        /// This getter's columns followed by the selects of the given joined getters.
        /// </summary>
        protected string SelectsGet(List<IQueryBuilder> joinedGetters)
        {
            var selects = ColumnNames.Select(c => Alias + ".[" + c + "] AS " + Alias + "_" + c).ToList();
            selects.AddRange(joinedGetters.Select(g => g.Selects).Where(s => !string.IsNullOrWhiteSpace(s)));
            return string.Join(",\n", selects);
        }

        protected string JoinsGet(List<IQueryBuilder> joinedGetters)
        {
            var joins = new List<string>();
            foreach (var getter in joinedGetters)
            {
                if (!string.IsNullOrWhiteSpace(getter.JoinToParent)) joins.Add(getter.JoinToParent!);
                if (!string.IsNullOrWhiteSpace(getter.Joins)) joins.Add(getter.Joins);
            }
            return string.Join("\n", joins);
        }

        protected string BuildQuery(string selects, string joins, string? additionalJoins, List<string>? filters)
        {
            string query = "SELECT\n" + selects + "\nFROM " + TableWithAlias + "\n" + joins + "\n" + (additionalJoins ?? string.Empty);
            if (filters != null && filters.Count > 0)
            {
                query += "\nWHERE (" + string.Join(") AND (", filters) + ")";
            }
            return query;
        }

        protected (string dbQuery, string orderBy) GetDbQuerySplitOrderBy(List<string>? filters = null, string? additionalJoins = null)
        {
            return (BuildQuery(SelectsGet(JoinedGetters), JoinsGet(JoinedGetters), additionalJoins, filters), OrderBy);
        }

        protected virtual string GetDbQuery(List<string>? filters = null, string? additionalJoins = null, string? orderByOverride = null)
        {
            var (dbQuery, orderBy) = GetDbQuerySplitOrderBy(filters, additionalJoins);
            return dbQuery + "\n" + (orderByOverride ?? orderBy);
        }

        protected string GetDbQuery(string filter)
        {
            return GetDbQuery(new List<string> { filter });
        }

        /// <summary>
        /// One page of rows in the order given, each with the row count of the whole query in
        /// TotalRows.
        /// </summary>
        protected string GetPagingQuery(string dbQuery, string orderBy)
        {
            return "SELECT q.*, COUNT(*) OVER() AS TotalRows FROM (\n" + dbQuery + "\n) AS q\n" + orderBy + "\n" + PagingClause;
        }

        /// <summary>
        /// Pages by record: the page is taken from the distinct primary keys, in key order, and
        /// every row of those records is returned, each with the record count in TotalRows.
        /// </summary>
        protected string GetPagingQuery_MultiRowItemRead(string dbQuery, string orderBy, string primaryKey, string? orderByOverride)
        {
            return "SELECT q.*, k.TotalRows FROM (\n" + dbQuery + "\n) AS q\n" +
                "INNER JOIN (SELECT d." + primaryKey + ", COUNT(*) OVER() AS TotalRows FROM (\n" + dbQuery + "\n) AS d GROUP BY d." + primaryKey +
                " ORDER BY d." + primaryKey + " " + PagingClause + ") AS k ON k." + primaryKey + " = q." + primaryKey + "\n" +
                (orderByOverride ?? orderBy);
        }

        private static string PagingClause => DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLServer
            ? "OFFSET @offset ROWS FETCH NEXT @limit ROWS ONLY"
            : "LIMIT @limit OFFSET @offset";

        #endregion Query Building

        #region Reading

        public abstract T_GET? ExtractFromDataReader(DbDataReader dr);

        /// <summary>
        /// Adds the record of this row to items and returns it. Getters whose records span several
        /// rows merge the row into lastItem instead.
        /// </summary>
        public virtual T_GET? ExtractFromDataReader(DbDataReader dr, List<T_GET> items, T_GET? lastItem)
        {
            var item = ExtractFromDataReader(dr);
            if (item != null)
            {
                items.Add(item);
            }
            return item;
        }

        public int? ExtractIdFromDataReader(DbDataReader dr)
        {
            return ReadNullableInt(dr, "ID");
        }

        protected virtual List<T_GET> Get(string dbQuery, List<DbParameter>? parameters, Action<DbDataReader>? additionalExtract = null)
        {
            return Get(dbQuery, parameters, additionalExtract, null);
        }

        /// <summary>
        /// additionalExtract sees every row of the first result; readRemainingResults then gets the
        /// reader and the items to read further result sets.
        /// </summary>
        protected List<T_GET> Get(string dbQuery, List<DbParameter>? parameters, Action<DbDataReader>? additionalExtract,
            Action<DbDataReader, List<T_GET>>? readRemainingResults)
        {
            var items = new List<T_GET>();
            using (var command = DalFactory.GetDbCommand(dbQuery, mDbConnection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters.ToArray());
                }
                try
                {
                    using (var dr = command.ExecuteReader())
                    {
                        T_GET? last = null;
                        while (dr.Read())
                        {
                            additionalExtract?.Invoke(dr);
                            try
                            {
                                last = ExtractFromDataReader(dr, items, last);
                            }
                            catch
                            {
                                Log.Write(Log.Type.ERROR, DataExtractionHelper.LogInfo(dr));
                                throw;
                            }
                        }
                        readRemainingResults?.Invoke(dr, items);
                    }
                }
                finally
                {
                    // The parameters may be handed to another command afterwards.
                    command.Parameters.Clear();
                }
            }
            return items;
        }

        protected List<T_GET> Get(string dbQuery, List<DbParameter>? parameters, int offset, int limit, out int count)
        {
            var pagedParameters = new List<DbParameter>(parameters ?? new List<DbParameter>())
            {
                DalFactory.GetDbParameter("@offset", SqlDbType.Int, offset),
                DalFactory.GetDbParameter("@limit", SqlDbType.Int, limit)
            };
            int totalRows = 0;
            var items = Get(dbQuery, pagedParameters, dr => totalRows = Convert.ToInt32(dr["TotalRows"]));
            count = totalRows;
            return items;
        }

        private object ReadValue(DbDataReader dr, string columnName)
        {
            return dr[Alias + "_" + columnName];
        }

        protected int ReadInt(DbDataReader dr, string columnName)
        {
            return Convert.ToInt32(ReadValue(dr, columnName));
        }

        protected int? ReadNullableInt(DbDataReader dr, string columnName)
        {
            object value = ReadValue(dr, columnName);
            return value == DBNull.Value ? (int?)null : Convert.ToInt32(value);
        }

        protected string? ReadString(DbDataReader dr, string columnName)
        {
            object value = ReadValue(dr, columnName);
            return value == DBNull.Value ? null : Convert.ToString(value);
        }

        protected bool ReadBoolean(DbDataReader dr, string columnName)
        {
            return Convert.ToBoolean(ReadValue(dr, columnName));
        }

        protected bool? ReadNullableBooleanAsBoolean(DbDataReader dr, string columnName)
        {
            object value = ReadValue(dr, columnName);
            return value == DBNull.Value ? (bool?)null : Convert.ToBoolean(value);
        }

        protected decimal ReadDecimal(DbDataReader dr, string columnName)
        {
            return Convert.ToDecimal(ReadValue(dr, columnName));
        }

        protected decimal? ReadNullableDecimal(DbDataReader dr, string columnName)
        {
            object value = ReadValue(dr, columnName);
            return value == DBNull.Value ? (decimal?)null : Convert.ToDecimal(value);
        }

        protected DateTime ReadDateTime(DbDataReader dr, string columnName)
        {
            return Convert.ToDateTime(ReadValue(dr, columnName));
        }

        protected DateTime? ReadNullableDateTime(DbDataReader dr, string columnName)
        {
            object value = ReadValue(dr, columnName);
            return value == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(value);
        }

        #endregion Reading

        #region IGetter

        public T_GET? GetByPrimaryKey(T_PK key)
        {
            var primaryKeyFilters = GetPrimaryKeyFilters(key);
            return Get(GetDbQuery(primaryKeyFilters.Select(f => f.Item1).ToList()), primaryKeyFilters.Select(f => f.Item2).ToList()).FirstOrDefault();
        }

        /// <summary>
        /// The records matching every filter, for the data access classes of this assembly.
        /// </summary>
        internal List<T_GET> GetFiltered(List<string>? filters, List<DbParameter>? parameters, List<string>? additionalJoins = null)
        {
            return Get(GetDbQuery(filters, additionalJoins == null ? null : string.Join("\n", additionalJoins)), parameters);
        }

        public DbCache<T_GET, T_PK> GetPrimaryKeyCache()
        {
            return new DbCache<T_GET, T_PK>(key => GetByPrimaryKey(key)!);
        }

        /// <summary>
        /// Keys with no record are left out.
        /// </summary>
        public List<T_GET> FilterByPrimaryKeys(IEnumerable<T_PK> keys)
        {
            return keys.Select(GetByPrimaryKey).Where(item => item != null).Select(item => item!).ToList();
        }

        public List<T_GET> GetAll()
        {
            return Get(GetDbQuery(), null);
        }

        public List<T_GET> GetAll(int offset, int limit, out int count)
        {
            return GetAll(offset, limit, out count, (string?)null);
        }

        protected virtual List<T_GET> GetAll(int offset, int limit, out int count, string? orderByOverride = null,
            List<string>? filters = null, string? additionalJoins = null, List<DbParameter>? parameters = null)
        {
            var (dbQuery, orderBy) = GetDbQuerySplitOrderBy(filters, additionalJoins);
            string pagingQuery = SingleItemRequiresMutipleReads
                ? GetPagingQuery_MultiRowItemRead(dbQuery, orderBy, PrimaryKey, orderByOverride)
                : GetPagingQuery(dbQuery, orderByOverride ?? orderBy);
            return Get(pagingQuery, parameters, offset, limit, out count);
        }

        protected List<T_GET> GetAll(int offset, int limit, out int count, List<string>? additionalJoins, string? orderByOverride = null,
            List<string>? filters = null, List<DbParameter>? parameters = null)
        {
            return GetAll(offset, limit, out count, orderByOverride, filters, additionalJoins == null ? null : string.Join("\n", additionalJoins), parameters);
        }

        protected (List<T_GET>, int) GetAll(int offset, int limit, List<string>? additionalJoins, string? orderByOverride = null,
            List<string>? filters = null, List<DbParameter>? parameters = null)
        {
            var items = GetAll(offset, limit, out int count, additionalJoins, orderByOverride, filters, parameters);
            return (items, count);
        }

        /// <summary>
        /// Largest value of the column, or 0 for an empty table.
        /// </summary>
        public virtual int GetMaxId()
        {
            return GetMaxId("ID");
        }

        protected int GetMaxId(string columnName)
        {
            using (var command = DalFactory.GetDbCommand("SELECT MAX(" + columnName + ") FROM " + Table, mDbConnection))
            {
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Next ID below TableCreation.LOCAL_RESERVED_ID_LIMIT, the range of IDs given out without
        /// the service.
        /// </summary>
        public virtual int GetNextAvailableLocalId()
        {
            using (var command = DalFactory.GetDbCommand("SELECT MAX(ID) FROM " + Table + " WHERE ID < @limit", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@limit", SqlDbType.Int, TableCreation.LOCAL_RESERVED_ID_LIMIT));
                object result = command.ExecuteScalar();
                return result == null || result == DBNull.Value ? 1 : Convert.ToInt32(result) + 1;
            }
        }

        #endregion IGetter

        #region Extended Filtering

        /// <summary>
        /// Returns the action that adds the filter for a filter key whose first part is
        /// parameterRoot, or null when this getter does not know the key.
        /// </summary>
        internal virtual Action? GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath,
            string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins,
            List<Action> cleanupTasks)
        {
            return null;
        }

        internal Action? GetExtendedFilteringHandler(List<string> parameterPath, string filterValue, List<string> filters,
            List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            if (parameterPath.Count == 0)
            {
                return null;
            }
            return GetExtendedFilteringHandler(parameterPath[0], parameterPath.Skip(1).ToList(), filterValue, filters, parameters, additionalJoins, cleanupTasks);
        }

        /// <summary>
        /// Adds the filters named by dotted, case-insensitive keys such as "issuedtool.employee.id",
        /// runs the getter and then undoes the joins the filters added. An unknown key throws
        /// NotSupportedException.
        /// </summary>
        protected (List<T_GET>, int) ExtendedFilteringWrapper(List<KeyValuePair<string, string>>? extendedFiltering,
            Func<(List<T_GET>, int)> getter, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins)
        {
            var cleanupTasks = new List<Action>();
            try
            {
                foreach (var filter in extendedFiltering ?? new List<KeyValuePair<string, string>>())
                {
                    var path = filter.Key.ToLowerInvariant().Split('.').ToList();
                    var handler = GetExtendedFilteringHandler(path, filter.Value, filters, parameters, additionalJoins, cleanupTasks);
                    if (handler == null)
                    {
                        throw new NotSupportedException("Unsupported filter: " + filter.Key);
                    }
                    handler();
                }
                return getter();
            }
            finally
            {
                cleanupTasks.ForEach(cleanup => cleanup?.Invoke());
            }
        }

        #endregion Extended Filtering
    }

    /// <summary>
    /// A getter whose records are keyed by an int ID column.
    /// </summary>
    public abstract class AbstractGetter<T_GET> : AbstractGetter<T_GET, int>, IGetter<T_GET>
        where T_GET : class
    {
        protected AbstractGetter(DbConnection dbConnection, string? inheritedAlias = null, string? leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))
            };
        }
    }
}
