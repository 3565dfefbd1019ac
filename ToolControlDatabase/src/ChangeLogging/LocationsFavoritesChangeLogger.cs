/*
 * Diffs a location's favorite-id list against the previous list, using set differences, and logs
 * removals before additions.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    public static class LocationsFavoritesChangeLogger
    {
        public static List<WcfEventLog> LogChanges(List<int> update, int locationId, int locationParentId, List<int> previousFavoriteIds, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            // Because Except returns distinct values, duplicates log once. For example, previous
            // [1,2] and update [2,3,3] give Deleted 1 and then Added 3.
            logs.AddRange(previousFavoriteIds.Except(update).Select(deletedId => LocationsFavoritesLogBuilder.Deleted(info.EmployeeId, locationId, locationParentId, deletedId, info.LogTime)));
            logs.AddRange(update.Except(previousFavoriteIds).Select(addedId => LocationsFavoritesLogBuilder.Added(info.EmployeeId, locationId, locationParentId, addedId, info.LogTime)));
            return logs;
        }
    }
}
