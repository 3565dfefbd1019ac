using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Wraps WcfToolDisplayGetter so each raw WcfToolDisplay row is turned into a ToolDisplay using
    /// the shared ToolDisplayCache.
    /// </summary>
    public class ToolDisplayGetter : IGetter<DisplayClasses.ToolDisplay>, IGetter<DisplayClasses.ToolDisplay, int>
    {
        private readonly IUserDefinedFieldCacheProvider mUserDefinedFieldCache;
        private DbConnection mDbConnection;
        private DisplayClasses.ToolDisplayCache mInfoCache;

        public ToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mDbConnection = dbConnection;
            mUserDefinedFieldCache = userDefinedFieldCache;
        }

        public ToolDisplayGetter(DbConnection dbConnection, DisplayClasses.ToolDisplayCache cache, IUserDefinedFieldCacheProvider userDefinedFieldCache)
            : this(dbConnection, userDefinedFieldCache)
        {
            mInfoCache = cache;
        }

        public void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
        }

        /// <summary>
        /// The cache is built lazily from whatever connection is current on first use, and is then
        /// reused even after RefreshDbConnection swaps the connection.
        /// </summary>
        private DisplayClasses.ToolDisplayCache GetInfoCache()
        {
            if (mInfoCache == null)
                mInfoCache = new DisplayClasses.ToolDisplayCache(mDbConnection, mUserDefinedFieldCache);

            return mInfoCache;
        }

        #region 3.0 IGetter implementation

        public DisplayClasses.ToolDisplay GetByPrimaryKey(int key)
        {
            return Get(getter => getter.GetByPrimaryKey(key));
        }

        public DbCache<DisplayClasses.ToolDisplay, int> GetPrimaryKeyCache()
        {
            return new DbCache<DisplayClasses.ToolDisplay, int>(id => GetByPrimaryKey(id));
        }

        public List<DisplayClasses.ToolDisplay> FilterByPrimaryKeys(IEnumerable<int> keys)
        {
            // treat the List as IEnumerable so we don't call the the specific 
            // filter function that calls this one
            return Get(getter => getter.FilterByPrimaryKeys(keys)).ToList();
        }

        public List<DisplayClasses.ToolDisplay> GetAll()
        {
            return Get(getter => getter.GetAll()).ToList();
        }

        /// <summary>
        /// The count is copied out through a local because an out parameter cannot be captured by
        /// the lambda.
        /// </summary>
        public List<DisplayClasses.ToolDisplay> GetAll(int offset, int limit, out int count)
        {
            var countOfAll = 0;
            var result = Get(getter => getter.GetAll(offset, limit, out countOfAll)).ToList();
            count = countOfAll;
            return result;
        }

        public IEnumerable<DisplayClasses.ToolDisplay> FilterByPrimaryKeys(DbConnectionStringBuilder dbConnectionString, IEnumerable<int> keys)
        {
            return Get(dbConnectionString, getter => getter.FilterByPrimaryKeys(keys.Cast<int>()));
        }

        #endregion

        public DisplayClasses.ToolDisplay GetByToolIdAndLocationId(int toolId, int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.GetByToolIdAndLocationId(toolId, locId, includeDeactivated));
        }

        /// <returns>
        /// All active instances of the given master tool at the specified location
        /// </returns>
        public List<DisplayClasses.ToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByMasterToolIdAndLocationId(masterToolId, locId, includeDeactivated)).ToList();
        }

        /// <returns>
        /// All active tools in the drawer
        /// </returns>
        public List<DisplayClasses.ToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            return Get(getter => getter.FilterByDrawerNumber(drawerNumber)).ToList();
        }

        /// <param name="includeDeactivated">Whether to also include deactivated tools</param>
        /// <returns>
        /// All active tools at the specified location
        /// </returns>
        public List<DisplayClasses.ToolDisplay> FilterByLocationId(int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByLocationId(locId, includeDeactivated)).ToList();
        }
        /// <returns>
        /// All issued tools last issued to the employee and whose tool "home" location has the given locationId
        /// </returns>
        public List<DisplayClasses.ToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return Get(getter => getter.FilterByIssuedToEmployeeAndLocationId(employeeId, locationId)).ToList();
        }

        /// <returns>
        /// All active tools not assigned to any compartment
        /// </returns>
        public List<DisplayClasses.ToolDisplay> FilterByNotAssignedToCompartment()
        {
            return Get(getter => getter.FilterByNotAssignedToCompartment()).ToList();
        }

        /// <summary>
        /// A single lookup is routed through the list overload, so a null item becomes an empty
        /// list and the method returns null rather than throwing.
        /// </summary>
        private DisplayClasses.ToolDisplay Get(Func<WcfToolDisplayGetter, WcfToolDisplay> getItem)
        {
            //For speed, the easy way to do this is to perform this as a list and then return the 0 or the index 0
            return Get(getter =>
                {
                    var item = getItem(getter);
                    return item == null ? new List<WcfToolDisplay>() : new List<WcfToolDisplay> {item};
                }
                ).FirstOrDefault();
        }

        /// <summary>
        /// The result is a lazy Select: CreateToolDisplay runs only when the caller enumerates, so
        /// the connection and cache must still be usable at that point.
        /// </summary>
        private IEnumerable<DisplayClasses.ToolDisplay> Get(Func<WcfToolDisplayGetter, List<WcfToolDisplay>> getItems)
        {
            var infoCache = GetInfoCache();
            // A new WcfToolDisplayGetter is made on every call, with the status types copied out
            // of the cache into a list.
            var getter = new WcfToolDisplayGetter(mDbConnection, mUserDefinedFieldCache, infoCache.StatusTypes.ToList());
            return getItems(getter).Select(i => DisplayClasses.ToolDisplayFactory.CreateToolDisplay(i, infoCache));
        }

        /// <summary>
        /// The opened connection replaces mDbConnection for this call only, and is disposed when
        /// the using block ends.
        /// </summary>
        private IEnumerable<DisplayClasses.ToolDisplay> Get(DbConnectionStringBuilder dbConnectionString, Func<WcfToolDisplayGetter, List<WcfToolDisplay>> getItems)
        {
            using (var con = DalFactory.GetDbConnection(dbConnectionString))
            {
                con.Open();

                var previousConnection = mDbConnection;
                RefreshDbConnection(con);
                try
                {
                    // The returned sequence is lazy and is not materialised before the connection is
                    // disposed, so enumerating it afterwards runs the display conversion after the
                    // connection has closed.
                    return Get(getter => getItems(getter));
                }
                finally
                {
                    RefreshDbConnection(previousConnection);
                }
            }
        }
    }
}
