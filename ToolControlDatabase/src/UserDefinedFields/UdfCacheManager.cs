/*
 * Keeps an application-wide list of master tool user defined fields loaded from the database and
 * hands it to callers such as AbstractUdfDb. The list is filled by RefreshCache, either from the
 * constructor or later by the caller, and each refresh swaps in a whole new list under a lock.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UserDefinedFields
{
    /// <summary>
    /// Class responsible for holding, at the application level, a cache of udf objects and refreshing the cache from the database as needed
    /// </summary>
    public class UdfCacheManager : IUserDefinedFieldCacheProvider, IDisposable
    {
        private readonly DbConnectionStringBuilder mDbConnectionStringBuilder;
        /// <summary>
        /// Null until the first refresh, then replaced by a new list on each refresh rather than
        /// edited here.
        /// </summary>
        private List<WcfUserDefinedField> mMasterToolUdfCache;

        private readonly object mRefreshLockObject = new object();

        public UdfCacheManager(DbConnectionStringBuilder dbConnectionStringBuilder, bool delayInitialRefresh = false)
        {
            mDbConnectionStringBuilder = dbConnectionStringBuilder;
            // With delayInitialRefresh set, no database access happens here and
            // GetUserDefinedFieldCache returns null for MasterTool until RefreshCache is called.
            if (!delayInitialRefresh)
            {
                RefreshCache();
            }
        }

        public virtual void Dispose()
        {
            // nothing to do
        }

        public List<WcfUserDefinedField> GetUserDefinedFieldCache(UserDefinedFieldTargets targetTable)
        {
            switch (targetTable)
            {
                case UserDefinedFieldTargets.MasterTool:
                    return mMasterToolUdfCache;

                case UserDefinedFieldTargets.Tool:
                    // Tool udf's are not cached
                    return null;

                default:
                    // invalid
                    return null;
            }
        }

        /// <summary>
        /// Reads every udf of every target straight from the database on the caller's connection;
        /// the cache is neither used nor updated.
        /// </summary>
        public List<WcfUserDefinedField> GetAllUserDefinedFields(DbConnection dbConnection)
        {
            return new WcfUserDefinedFieldGetter(dbConnection).GetAll();
        }

        public virtual void RefreshCache()
        {
            // Serializes refreshes; taking the same lock again inside RefreshCache(conn) works
            // because C# locks are reentrant on the same thread.
            lock (mRefreshLockObject)
            {
                using (var conn = DalFactory.GetDbConnection(mDbConnectionStringBuilder))
                {
                    conn.Open();
                    RefreshCache(conn);
                }
            }
        }

        public virtual void RefreshCache(DbConnection dbConnection)
        {
            lock (mRefreshLockObject)
            {
                var allUdfs = new WcfUserDefinedFieldGetter(dbConnection).GetAll();
                // Only MasterTool entries are kept, sorted by ID, so IDs 7, 2, 5 are stored as 2,
                // 5, 7.
                mMasterToolUdfCache = allUdfs.Where(udf => udf.TargetTable == UserDefinedFieldTargets.MasterTool).OrderBy(u => u.ID).ToList();
            }
        }
    }
}
