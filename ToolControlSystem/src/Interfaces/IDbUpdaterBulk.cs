/*
 * Bulk Add of a list; IDbUpdaterFull combines it with IDbUpdater.
 */
using System.Collections.Generic;

namespace ToolControlSystem.Interfaces
{
    public interface IDbUpdaterBulk<T> where T : class
    {
        void Add(List<T> objectList);
    }
}
