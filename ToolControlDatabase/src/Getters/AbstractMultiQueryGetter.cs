#nullable enable
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    public abstract class AbstractMultiQueryGetter<T_GET> : AbstractGetter<T_GET>
        where T_GET : class, ILoggable
    {
        protected class MultiQuery
        {
            public List<IQueryBuilder>? JoinedGetters;
            /// <summary>
            /// The extractor is given the reader, the items by primary key, and the item it
            /// returned for the previous row, so consecutive rows can add to the same item.
            /// </summary>
            public Func<(DbDataReader dr, IDictionary<int, T_GET> itemDictionary, T_GET? lastItem), T_GET> Extractor;
            public string? OrderByOverride;
        }

        protected IUserDefinedFieldCacheProvider? mUserDefinedFieldCache;

        public AbstractMultiQueryGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider? userDefinedFieldCache = null) : base(dbConnection)
        {
            mUserDefinedFieldCache = userDefinedFieldCache;
            // The virtual abstract method is called from the constructor, so overrides run before
            // the derived class's own constructor body and field setup.
            MultiQueries = GetMultiQueryJoinedGetter();
        }

        public override void RefreshDbConnection(DbConnection newConnection)
        {
            foreach (var multiQuery in MultiQueries)
            {
                // Every MultiQuery must have JoinedGetters set; a null value throws here and when
                // the queries are built.
                foreach(var getter in multiQuery.JoinedGetters!)
                {
                    getter.RefreshDbConnection(newConnection);
                }
            }
            base.RefreshDbConnection(newConnection);
        }

        protected abstract List<MultiQuery> GetMultiQueryJoinedGetter();

        protected virtual List<MultiQuery>? MultiQueries { get; set; }

        public override string? JoinToParent
        {
            get
            {
                // A joined parent is not supported: anything other than a null join throws.
                if(base.JoinToParent == null)
                {
                    return null;
                }
                throw new NotSupportedException("Multi-query getters cannot be joined to a parent");
            }
        }

        protected List<(string dbQuery, string orderBy)> GetDbQueries(List<String>? filters = null, String? additionalJoins = null)
        {
            List<(string dbQuery, string orderBy)> dbQueries = new List<(string dbQuery, string orderBy)>
            {
                // The main item query always comes first. Each extra result set then follows in
                // MultiQueries order, which the reader loop relies on.
                GetDbQuerySplitOrderBy(filters, additionalJoins)
            };

            if (MultiQueries != null)
            {
                dbQueries.AddRange(MultiQueries.Select(jg =>
                    (BuildQuery(SelectsGet(jg.JoinedGetters!), JoinsGet(jg.JoinedGetters!), additionalJoins, filters), jg.OrderByOverride ?? OrderBy)));
            }
            return dbQueries;

        }

        protected override string GetDbQuery(List<String>? filters = null, String? additionalJoins = null, String? orderByOverride = null)
        {
            // The statements are separated by semicolons so they run as one batch returning
            // several result sets.
            return String.Join("; \n\n", GetDbQueries(filters, additionalJoins).Select(q => q.dbQuery + " \n\n" + (orderByOverride ?? q.orderBy)));
        }

        /// <summary>
        /// Specific to MultiQueryGetter and should be the only getter that overrides it.
        /// Since it can have multiple result sets for different tables, multiple rows from different tables joined together,
        /// primary keys and row number won't be retrieved correctly and it needs to use a different extraction process.
        /// Items are primarily populated from first query result set.  Additional query result sets and joins are used to populate sub-data.
        /// </summary>
        protected override List<T_GET> GetAll(int offset, int limit, out int count, string? orderByOverride = null,
            List<string>? filters = null, String? additionalJoins = null,
            List<DbParameter>? parameters = null)
        {
            var dbQueries = GetDbQueries(filters, additionalJoins);

            // Each query is paged separately, using the primary key.
            string dbQuery = String.Join("; ", dbQueries.Select(dbQuery => GetPagingQuery_MultiRowItemRead(dbQuery.dbQuery, dbQuery.orderBy, PrimaryKey, orderByOverride)));
            return Get(dbQuery, parameters, offset, limit, out count);
        }

        /// <summary>
        /// Specific to MultiQueryGetter and should be the only getter that overrides it.
        /// Since it can have multiple result sets for different tables, multiple rows from different tables joined together,
        /// primary keys and row number won't be retrieved correctly and it needs to use a different extraction process.
        /// Items are primarily populated from first query result set.  Additional query result sets and joins are used to populate sub-data.
        /// </summary>
        protected override List<T_GET> Get(String dbQuery, List<DbParameter>? parameters, Action<DbDataReader>? additionalExtract = null)
        {
            return Get(DalFactory.WrapQueryInTransaction(dbQuery, false), parameters, additionalExtract, (DbDataReader dr, List<T_GET> items) =>
            {
                // ToDictionary throws if two items in the first result set share a primary key.
                var itemDictionary = items.ToDictionary(GetPrimaryKey);

                MultiQueries?.ForEach(mq =>
                {
                    // Each MultiQuery takes the next result set in order, so the list order must
                    // match the order the queries were built in.
                    dr.NextResult();
                    T_GET? last = null;
                    while (dr.Read())
                    {
                        try
                        {
                            last = mq.Extractor((dr, itemDictionary, last));
                        }
                        catch
                        {
                            // The failing row is logged before the exception is rethrown
                            // unchanged.
                            Log.Write(Log.Type.ERROR, DataExtractionHelper.LogInfo(dr));
                            throw;

                        }
                    }
                });
            });
        }

        protected abstract int GetPrimaryKey(T_GET item);
    }
}
