/*
 * Keeps the admin selector's list of screen objects in step with the database. The whole list is
 * loaded for the current location at construction and again whenever the location changes. Single
 * and batch update events only queue ids. A throttler, created on first use, later drains that
 * queue, reloads those items over one connection and merges them into the list, keeping or
 * replacing the selection. The WPF view over the list applies the deactivated and text filters and
 * sorts by display name.
 */
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using ToolControlDatabase;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Shared;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Manages the selector and editor for screen objects
    /// </summary>
    public abstract class BaseDisplayManager : AbstractAdminDisplayManager
    {
        /// <summary>
        /// Optional events taken from the config; either may be null, so every use of them is
        /// null-conditional.
        /// </summary>
        private readonly CompositePresentationEvent<int> mObjectUpdateEvent;
        private readonly CompositePresentationEvent<List<int>> mObjectBatchUpdateEvent;

        private Throttler mItemUpdateThrottler;

        private readonly object mUpdateLock = new();
        private readonly List<int> mPendingItemUpdateIds = new();
        private readonly object mItemUpdatedLock = new();

        protected abstract List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection);
        protected abstract IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId);

        protected BaseDisplayManager(IDisplayManagerInfo info, AdminDisplayManagerConfig config, ConditionLocations saveLocation, ConditionLocations clearLocation,
                                            ConditionLocations newLocation, ConditionLocations deleteLocation, ConditionLocations selectedChangedLocation,
                                            ConditionLocations restoreLocation, bool allowEdits = true)
                : base(info, config, saveLocation, clearLocation, newLocation, deleteLocation, selectedChangedLocation, restoreLocation, allowEdits)
        {
            // The collection and its default view are built through the UI-thread helper because a
            // WPF collection view is tied to the thread that creates it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                CollectionItems = new ObservableCollectionRange<IScreenObject>();
                ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(CollectionItems);
                ScreenObjectCollectionView.Filter = GetListViewFilter();
                ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription(nameof(IScreenObject.DisplayName), ListSortDirection.Ascending));
            });

            mObjectUpdateEvent = config.ObjectUpdateEvent;
            // The final true keeps a strong reference to the handler, so the subscription lasts
            // until Dispose removes it; handlers run on a background thread.
            mObjectUpdateEvent?.Subscribe(OnItemUpdated, ThreadOption.BackgroundThread, true);
            mObjectBatchUpdateEvent = config.BatchObjectUpdateEvent;
            mObjectBatchUpdateEvent?.Subscribe(OnItemBatchUpdated, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);
            // The list is loaded at once; with no current location it stays empty until a location
            // update arrives.
            RefreshDisplay();
        }

        public override void Dispose()
        {
            mObjectUpdateEvent?.Unsubscribe(OnItemUpdated);
            mObjectBatchUpdateEvent?.Unsubscribe(OnItemBatchUpdated);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
            mItemUpdateThrottler?.Dispose();
            mItemUpdateThrottler = null;
            base.Dispose();
        }

        public ObservableCollectionRange<IScreenObject> CollectionItems { get; private set; }

        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if (hotLink == null)
            {
                Log.Write(Log.Type.ERROR, "Received null hotlink request, ignoring");
                return;
            }

            int id = hotLink.Id;
            var newSelection = CollectionItems.FirstOrDefault(item => item.Id == id);

            if (newSelection != null)
            {
                // The deactivated view is switched first so the filter cannot hide the target; a
                // deactivated item reached while active items are shown sets ShowDeactivated to
                // true.
                if (SupportsDeactivated)
                {
                    bool deactivated = (newSelection as IActiveScreenObject)?.Deactivated ?? false;
                    if (deactivated != ShowDeactivated)
                    {
                        ShowDeactivated = deactivated;
                    }
                }
                FilterText = string.Empty;
                SelectedScreenObject = newSelection;
                HotLinkSpecialHandler(hotLink);
            }
            else
            {
                Log.Write($"Could not execute hot link request {hotLink.LogInfo()}");
                // An unknown id clears the selection and tells the user, rather than leaving the
                // old item selected.
                SelectedScreenObject = null;
                new MessageOverlayVM(GUIStrings.ItemNotFound, mInfo).Launch();
            }
        }

        protected virtual void HotLinkSpecialHandler(HotLinkNavigationInfo hotLink) {}

        private void RefreshDisplay()
        {
            if (mInfo.CurrentLocation != null)
            {
                List<IScreenObject> objects;
                using ( DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString) )
                {
                    conn.Open();
                    objects = GetAllVisibleToCurrentEmployee(conn);
                }
                CollectionItems.ClearAndAddRange(objects);
            }
        }

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            RefreshDisplay();
        }

        /// <summary>
        /// Called when the displayed object is updated
        /// </summary>
        protected void OnItemBatchUpdated(List<int> itemIdList)
        {
            if (itemIdList != null)
            {
                lock(mItemUpdatedLock)
                {
                    // Ids are only queued here; the database is read later by the throttled
                    // action, so a burst of events leads to a single reload.
                    mPendingItemUpdateIds.AddRange(itemIdList);
                }
                HandleUpdate();
            }
        }

        protected void OnItemUpdated(int itemId)
        {
            lock(mItemUpdatedLock)
            {
                mPendingItemUpdateIds.Add(itemId);
            }
            HandleUpdate();
        }

        protected void HandleUpdate()
        {
            if (mItemUpdateThrottler == null)
            {
                mItemUpdateThrottler = new Throttler(() =>
                {
                    List<int> itemIds;
                    lock(mItemUpdatedLock)
                    {
                        // Draining under the lock lets new ids queue while the reload runs, and
                        // Distinct removes repeats: events for 4, 7 and 4 reload ids 4 and 7 once
                        // each.
                        itemIds = mPendingItemUpdateIds.Distinct().ToList();
                        mPendingItemUpdateIds.Clear();
                    }

                    List<(int id, IScreenObject item)> items = new();
                    using ( DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString) )
                    {
                        conn.Open();
                        // Each id keeps its entry even when GetItemFromDb returns nothing, so a
                        // null item marks an object that no longer exists.
                        items = itemIds.Select(id => (id, GetItemFromDb(conn, id))).ToList();
                    }

                    // An update to the selected object while it has unsaved edits is held back,
                    // and the user decides whether to take it.
                    if (SelectedScreenObject != null && itemIds.Contains(SelectedScreenObject.Id) && IsChanged)
                    {
                        // First cannot fail here, because items has one entry per drained id and
                        // the selected id is among them.
                        var conflictingUpdate = items.First(item => item.id == SelectedScreenObject.Id);
                        new DialogOverlayVM(GUIStrings.UpdateWhileEditing, mInfo,
                            (ignoreUpdate) => { if(!ignoreUpdate) { DoUpdates(new List<(int id, IScreenObject item)> { conflictingUpdate }); } },
                            GUIStrings.UpdateWhileEditingYes, GUIStrings.UpdateWhileEditingNo).Launch();
                        // The held-back item is left out of this batch; it is applied later only
                        // if the dialog answer is not to ignore it.
                        items.Remove(conflictingUpdate);
                    }

                    DoUpdates(items);
                }, 5000);
            }
            mItemUpdateThrottler.RequestAction(false);
        }

        private void DoUpdates(List<(int id, IScreenObject item)> updates)
        {
            lock(mUpdateLock)
            {
                // Set when the selection is replaced; the second delegate below returns the value
                // recorded by the first.
                bool kickTheScreenObject = false;

                DeferSelectedScreenObjectSetterHandler(
                () =>
                {
                    var oldItems = CollectionItems.Where(item => updates.Any(update => update.id == item.Id)).ToList();

                    var savedSelectedItem = SelectedScreenObject;

                    CollectionItems.ModifyCollection(items =>
                    {
                        // Fetched items are added and every old version removed in one
                        // modification; a null item is skipped, so a deleted object simply
                        // disappears from the list.
                        updates.ForEach(update => { if(update.item != null){ items.Add(update.item); }});
                        oldItems.ForEach(item => items.Remove(item));
                    });

                    // If the selected object was among the updated ones, it is swapped for its
                    // fresh copy; a null copy means it was deleted, which the user is told.
                    if(oldItems.Any(item => item.Id == savedSelectedItem?.Id))
                    {
                        savedSelectedItem = updates.FirstOrDefault(update => update.id == savedSelectedItem.Id).item;
                        if(savedSelectedItem == null)
                        {
                            new MessageOverlayVM(GUIStrings.ItemRemovedByUpdate, mInfo).Launch();
                        }
                    }
                    else if(ItemIsNew && IsChanged == false)
                    {
                        // While a new item is shown with no pending edits, the first update whose
                        // id was not already listed is taken as the created object: with ids 3 and
                        // 5 listed and updates for 5 and 9, item 9 is selected. If there is none,
                        // FirstOrDefault yields a default tuple whose item is null.
                        var newScreenObject = updates.FirstOrDefault(update => !oldItems.Any(oldItem => oldItem.Id == update.id)).item;
                        if(newScreenObject != null)
                        {
                            savedSelectedItem = newScreenObject;
                            ItemIsNew = false;
                        }
                    }
                    
                    // This is a reference comparison, so a fresh copy with the same id still
                    // counts as a change, runs the setter and raises the flag.
                    if (savedSelectedItem != SelectedScreenObject)
                    {
                        SelectedScreenObject = savedSelectedItem;
                        kickTheScreenObject = true;
                    }
                },
                () => kickTheScreenObject);
            }

        }

        protected virtual Predicate<object> GetListViewFilter()
        {
            if (SupportsDeactivated)
            {
                // With deactivation support, items that are not IActiveScreenObject are hidden,
                // and only items whose Deactivated state matches ShowDeactivated pass.
                return entry =>
                {
                    var item = entry as IActiveScreenObject;
                    return item != null && item.Deactivated == ShowDeactivated && IsAMatch(item);
                };
            }
            else
            {
                return entry =>
                {
                    var item = entry as IScreenObject;
                    return item != null && IsAMatch(item);
                };
            }
        }

        private bool IsAMatch(IScreenObject item)
        {
            return mMultiFilter?.IsMatch(item.DisplayName) ?? true;
        }

    }
}
