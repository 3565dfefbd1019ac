/*
 * Keeps a newest-first list of at most 100 recent events, driven only by pushed EventUpdateEvent
 * batches. Refresh does nothing. Incoming events are queued under a lock, converted to display
 * rows through one database connection using the current filter request, and then merged into
 * HistoryItems inside the error handler. A location change clears the list and rebuilds the filter
 * request for the new location. Dispose must run, because both subscriptions keep a strong
 * reference to this object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Dashboard
{
    public class RecentEventsWidgetVM : AbstractDashboardWidget
    {
        /// <summary>
        /// This lock serializes the two background handlers, so a location change cannot swap the
        /// filter request or clear the list while a batch is being converted.
        /// </summary>
        private readonly System.Object mUpdateLock = new System.Object();
        private readonly Queue<WcfEventLog> mEventQueue = new Queue<WcfEventLog>();
        /// <summary>
        /// The filter request starts at the moment it is built and runs 36500 days, about 100
        /// years, ahead. Every conversion uses it.
        /// </summary>
        WcfDbEventStreamRequest mCurrentFilterMode;
        private readonly TypeConverter mLogActionLocalizer = System.ComponentModel.TypeDescriptor.GetConverter(typeof(LogActions));

        public RecentEventsWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
            // The collection is created on the UI thread so that bound views can observe it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                HistoryItems = new ObservableCollectionRange<EventDisplay>();
            });

            mCurrentFilterMode = new WcfDbEventStreamRequest(
               DateTime.UtcNow, DateTime.UtcNow + TimeSpan.FromDays(36500), CurrentLocationId, mInfo.SelectedLanguage, null);

            // The final true keeps a strong reference to the handler, and delivery happens on a
            // background thread. This is why both handlers take the lock.
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>()
                .Subscribe(OnCurrentLocationUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<EventUpdateEvent>()
                .Subscribe(OnEventUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }
        /// <summary>
        /// Without these unsubscribes, the strong subscriptions would keep this view model alive
        /// and still handling events.
        /// </summary>
        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);
        }

        /****************************************************************************************************/
        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
        }

        /****************************************************************************************************/
        private void OnCurrentLocationUpdate(WcfLocation obj)
        {
            // The clear and the new filter request happen inside the same lock, so no batch can be
            // converted with the old location's request after the clear.
            lock (mUpdateLock)
            {
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    HistoryItems.Clear();
                });

                mCurrentFilterMode = new WcfDbEventStreamRequest(
                    DateTime.UtcNow, DateTime.UtcNow + TimeSpan.FromDays(36500), CurrentLocationId, mInfo.SelectedLanguage, null);
            }
        }

        public ObservableCollectionRange<EventDisplay> HistoryItems { get; set; }
        /// <summary>
        /// A null array still drains any events left in the queue.
        /// </summary>
        private void OnEventUpdate(WcfEventLog[] events)
        {
            lock (mUpdateLock)
            {
                if (events != null)
                {
                    foreach (WcfEventLog wcfEventLog in events)
                    {
                        // Enqueue any new events so we don't lose them.
                        mEventQueue.Enqueue(wcfEventLog);
                    }
                }

                List<EventDisplay> newEventDisplays = new List<EventDisplay>();
                // A fresh connection is opened for each batch and is closed before the UI merge
                // starts.
                using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    EventLogDb eventLogDb = new EventLogDb(dbConnection, false);

                    while (mEventQueue.Count > 0)
                    {
                       // Get all the events from the queue so we don't lose any.
                       // Put them somewhere we can use them (New EventDisplay list) so that there isn't 
                       // a race condition.
                       newEventDisplays.Add(eventLogDb.ConvertWcfEventToDisplayEvent(mEventQueue.Dequeue(), mCurrentFilterMode, mLogActionLocalizer));
                    }
                }

                // The batch is merged through the error handler. A failure is reported as a
                // background overlay instead of escaping the event thread.
                mInfo.ErrorHandlerFactory.Invoke(() => { HandleNewEvents(newEventDisplays); },
                    ConditionLocations.DashboardRecentEvents_OnEventUpdate,
                    HandlerType.DisplayOverlay_Background);
            }
        }

        /********************************************************************************************/
        private void HandleNewEvents(List<EventDisplay> displayEvents)
        {
            HistoryItems.ModifyCollection(items =>
            {
                foreach (EventDisplay displayEvent in displayEvents)
                {
                    // Events that convert to null are skipped.
                    if (displayEvent == null)
                        continue;

                    if (items.Count == 0)
                    {
                        items.Add(displayEvent);
                        continue;
                    }

                    bool inserted = false;
                    // Each new event goes in before the first item that is not newer than it. For
                    // example, with items at 10:05, 10:03 and 10:01, an event at 10:04 lands at
                    // index 1. An event with an equal time goes ahead of the existing one.
                    for (int i = 0; i < items.Count; ++i)
                    {
                        if (items[i].EventTime <= displayEvent.EventTime)
                        {
                            inserted = true;
                            items.Insert(i, displayEvent);
                            break;
                        }
                    }
                    // An event older than every item is appended at the end.
                    if (!inserted)
                    {
                        items.Add(displayEvent);
                    }

                    // Only one item is added per pass, so the count never goes past 101. Removing
                    // index 100 drops the oldest item.
                    if (items.Count > 100)
                    {
                        items.RemoveAt(100);
                    }
                }
            }, false, false);
        }
    }
}
