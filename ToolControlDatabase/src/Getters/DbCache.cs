using System;
using System.Collections.Generic;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Remembers each record read by primary key, so repeated lookups of one key query the database
    /// once. A missing record is remembered as null too.
    /// </summary>
    public class DbCache<T_GET, T_PK>
    {
        private readonly Func<T_PK, T_GET> mGetter;
        private readonly Dictionary<T_PK, T_GET> mItems = new Dictionary<T_PK, T_GET>();

        public DbCache(Func<T_PK, T_GET> getter)
        {
            mGetter = getter;
        }

        public T_GET Get(T_PK key)
        {
            if (!mItems.TryGetValue(key, out T_GET item))
            {
                item = mGetter(key);
                mItems[key] = item;
            }
            return item;
        }
    }
}
