using System.Collections.Generic;
using System.Linq;

namespace ToolControlSystem
{
    public static class IdObjectExtensions
    {
        /// <summary>
        /// The first item with the id, or null when there is none.
        /// </summary>
        public static T GetById<T>(this IEnumerable<T> items, int id) where T : class, Interfaces.I_IdObject
        {
            return items.FirstOrDefault(item => item.Id == id);
        }
    }
}
