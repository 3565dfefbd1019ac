/*
 * Adds, updates or deletes one local file server record, depending on whether it is stored and on
 * its Delete flag. Before a stored server is deleted, SwapLocalFileServersAllConfigurations is
 * called with null as the replacement. The events from that call are recorded and, on the service,
 * written to the event log before the row is removed. The stored record read by ManageUpdate is
 * what LogChanges and GetPreviousInfo compare against.
 */
using System.Collections.Generic;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.UpdateManagers
{
    public class LocalFileServerUpdater : IDbUpdateManager
    {
        #region IDbUpdateManager Members
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerUpdater;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        private readonly WcfLocalFileServer mUpdate;
        private WcfLocalFileServer mPreviousItem;
        private readonly bool mIsServiceDb;

        public LocalFileServerUpdater(WcfLocalFileServer update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        /// <summary>
        /// Used for debugging and tracing
        /// </summary>
        /// <returns></returns>
        public string GetUpdateType()
        {
            return nameof(LocalFileServerUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return LocalFileServerChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfLocalFileServerValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            // The service db class takes the whole LogInfo; the local one takes the connection and
            // flag.
            var lfsDb = mIsServiceDb ? new LocalFileServerDb(logInfo) : new LocalFileServerDb(logInfo.DbConnection, mIsServiceDb);
            mPreviousItem = new WcfLocalFileServerGetter(logInfo.DbConnection).GetByPrimaryKey(mUpdate.Id);

            if (mPreviousItem == null)
            {
                // Deleting a server that is not stored throws on the service and does nothing
                // elsewhere.
                if (mUpdate.Delete)
                {
                    if (mIsServiceDb)
                    {
                        throw new System.ArgumentException($"Cannot delete non-existing local file server id {mUpdate.Id}");
                    }
                }
                else
                {
                    lfsDb.Add(mUpdate);
                }
            }
            else if (mUpdate.Delete)
            {
                // The swap runs before Delete, so its events are recorded first. On the service
                // they are stored in the event log right away.
                RecordedEvents.AddRange(lfsDb.SwapLocalFileServersAllConfigurations(mUpdate.Id, null));
                if (mIsServiceDb)
                {
                    if (RecordedEvents.Count > 0)
                    {
                        var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                        foreach (var ev in RecordedEvents)
                        {
                            logDb.AddEventLog(ev);
                        }
                    }
                }

                lfsDb.Delete(mUpdate);
            }
            else
            {
                // A stored server without the Delete flag is overwritten with the incoming values.
                lfsDb.Update(mUpdate);
            }
        }
        #endregion
    }
}
