/*
 * Declares read access to records of type T_GET keyed by T_PK: lookup by one key or many, full or
 * paged listing, a key cache, and connection replacement.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.Update;

namespace ToolControlDatabase.Getters
{
    public interface IGetter<T_GET, T_PK>
    {
        T_GET GetByPrimaryKey(T_PK key);
        DbCache<T_GET, T_PK> GetPrimaryKeyCache();
        List<T_GET> FilterByPrimaryKeys(IEnumerable<T_PK> keys);
        List<T_GET> GetAll();
        List<T_GET> GetAll(int offset, int limit, out int count);
        void RefreshDbConnection(DbConnection newConnection);
    }
}
