using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Base class for any database object that use user defined fields such as MasterTool or Tool
    /// </summary>
    public abstract class AbstractUdfDb
    {
        protected readonly DbConnection mDbConnection;
        protected readonly UserDefinedFieldTargets mTargetTable;
        protected readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// The underlying list of udf's for this type of object
        /// </summary>
        private List<WcfUserDefinedField> mUserDefinedFields;

        /// <summary>
        /// The list of user defined fields.  It is fetched automatically as needed
        /// </summary>
        protected List<WcfUserDefinedField> UserDefinedFields
        {
            get
            {
                // Loaded once per instance and not refreshed afterwards. A cache that returns
                // null, as it does for tools, causes a reload on each access.
                if (mUserDefinedFields == null)
                {
                    if (mUdfCache != null)
                    {
                        mUserDefinedFields = mUdfCache.GetUserDefinedFieldCache(mTargetTable);
                    }
                    else
                    {
                        mUserDefinedFields = new WcfUserDefinedFieldGetter(mDbConnection).FilterByTargetTable(mTargetTable);
                    }
                }

                return mUserDefinedFields;
            }
        }

        protected AbstractUdfDb(DbConnection dbConnection, UserDefinedFieldTargets targetTable, IUserDefinedFieldCacheProvider udfCache)
        {
            mDbConnection = dbConnection;
            mTargetTable = targetTable;
            mUdfCache = udfCache;
        }
    }
}
