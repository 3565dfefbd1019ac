/*
 * Guards tab switches and hot-link navigation against losing unsaved edits. Before a hot link runs
 * or a new tab's content is set, it checks the current tab's admin content, which is the tab
 * content's DataContext cast to IAdminTabItem, and for hot links also the overlay manager. If
 * changes are pending, it launches an unsaved-changes dialog on a background task. The dialog's
 * answer saves, clears or aborts: hot-link handling then re-enters OnHotLinkRequestEvent so every
 * check runs again, while a tab switch sets SelectedItem on the UI thread. Each handler runs
 * inside the error handler factory under its own condition location.
 */
using Common;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class TabController
    {
        private readonly TabControl mTabControl;
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// May be null, in which case the overlay check is skipped.
        /// </summary>
        private readonly OverlayManager mOverlayManager;

        public TabController(TabControl tabControl, IDisplayManagerInfo info, OverlayManager overlayManager)
        {
            mTabControl = tabControl;
            mInfo = info;
            mOverlayManager = overlayManager;
        }

        /// <summary>
        /// A null target does nothing. The tab is checked before the overlays, so when both have
        /// changes the tab dialog comes first, and the overlays are checked on the re-entry that
        /// follows a save or clear.
        /// </summary>
        public void OnHotLinkRequestEvent(HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLink)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (target != null)
                {
                    // A selected item that is not a TabItem skips the tab check.
                    if (mTabControl.SelectedItem is TabItem oldTab && DoesTabHaveUnsavedChanges(oldTab))
                    {
                        Log.Write("Unsaved changes on old tab, prompting user for action");
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ExceptionHandler_TabController_OnHtLinkRequest, mInfo, () =>
                        {
                            // If the negative option is clicked, we need to change the tab anyway.
                            new DialogUnsavedChangesVM(mInfo, (resp) => OnUserUnsavedChangesResponse(oldTab, target, executeHotLink, resp)).Launch();
                        });
                    }
                    else if (mOverlayManager?.IsChanged ?? false)
                    {
                        var overlayList = mOverlayManager.GetChangedOverlays();

                        // The dialog is offered only when every changed overlay supports save and
                        // clear; if even one does not, navigation is refused and a warning message
                        // is shown instead.
                        if (overlayList.All(i => i.SupportsSaveClearChanges))
                        {
                            Log.Write("Unsaved changes on overlay(s), prompting user for action");
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ExceptionHandler_TabController_OnHtLinkRequest, mInfo, () =>
                            {
                                // If the negative option is clicked, we need to change the tab anyway.
                                new DialogUnsavedChangesVM(mInfo, (resp) => OnUserUnsavedChangesResponse(overlayList, target, executeHotLink, resp)).Launch();
                            });
                        }
                        else
                        {
                            // This is temporary. The overlays are assumed read-only as auto save/clear is not supported for them at this time.
                            Log.Write("Unsaved changes on overlay(s), auto save/clear not supported, hot link request was cancelled");
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ExceptionHandler_TabController_OnHtLinkRequest, mInfo, () =>
                            {
                                new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.UnsavedChangesWarning, mInfo).Launch();
                            });
                        }
                    }
                    else
                    {
                        Log.Write(target.LogInfo());
                        // Reached only when nothing is pending; executeHotLink may be null.
                        executeHotLink?.Invoke(target);
                    }
                }
            }, ConditionLocations.ExceptionHandler_TabController_OnHtLinkRequest);
        }

        /// <summary>
        /// Answer for a changed tab: true saves and then retries the hot link, false clears and
        /// then retries, and null drops the navigation. A tab with no admin content counts as saved
        /// because of the ?? true.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLinkCallback, bool? userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    // Save the changes. If we can't save for whatever reason, return.
                    if (GetAdminTabContentFromTab(oldTab)?.SaveChanges() ?? true)
                        OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
                else if (userSaveChangesChoice == false)
                {
                    GetAdminTabContentFromTab(oldTab)?.ClearChanges();
                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.ExceptionHandler_TabController_OnUserResponseToHtLinkRequest, HandlerType.DisplayOverlay_UI);
        }

        /// <summary>
        /// Overlays are saved in list order and the first failed save ends the handler, so later
        /// overlays stay unsaved and navigation is abandoned; with three overlays where the second
        /// fails, only the first is saved.
        /// </summary>
        private void OnUserUnsavedChangesResponse(System.Collections.Generic.List<AbstractOverlayVM> changedOverlays, HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLinkCallback, bool? userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    foreach (var overlay in changedOverlays)
                    {
                        // Save the changes. If we can't save for whatever reason, return.
                        if (!overlay.SaveChanges()) { return; }
                    }
                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
                else if (userSaveChangesChoice == false)
                {
                    changedOverlays.ForEach(c => c.ClearChanges());
                    OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.ExceptionHandler_TabController_OnUserResponseToOverlayHtLinkRequest, HandlerType.DisplayOverlay_UI);
        }

        /// <summary>
        /// SelectionChanged bubbles up from selectors nested inside tab content, so the source
        /// check below keeps only the TabControl's own changes.
        /// </summary>
        public void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e, Action<TabItem> setTabContentCallback)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                // Ignore all tunneling/bublling events
                if (e.OriginalSource == mTabControl && sender.Equals(mTabControl))
                {
                    TabItem oldTab = null;
                    TabItem newTab = null;
                    // Only the first removed and first added items are used, one tab leaving and
                    // one arriving.
                    if (e.RemovedItems.Count > 0)
                        oldTab = e.RemovedItems[0] as TabItem;
                    if (e.AddedItems.Count > 0)
                        newTab = e.AddedItems[0] as TabItem;
                    Log.Write($"Tab changed from {oldTab?.Name ?? "null"} to {newTab?.Name ?? "null"}");

                    if (oldTab != null && DoesTabHaveUnsavedChanges(oldTab))
                    {
                        e.Handled = true;
                        Log.Write("Unsaved changes, prompting user for action");
                        // Puts the selection back on the old tab while the user decides; the
                        // switch is finished later by the response handler.
                        mTabControl.SelectedItem = oldTab;
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Tag_TabControl_OnSelectionChange, mInfo, () =>
                        {
                            new DialogUnsavedChangesVM(mInfo, (resp) => OnUserUnsavedChangesResponse(oldTab, newTab, resp)).Launch();
                        });
                    }
                    else
                    {
                        setTabContentCallback?.Invoke(newTab);
                    }
                }
            }, ConditionLocations.Tag_TabControl_OnSelectionChange);
        }

        /// <summary>
        /// Answer for a manual tab switch: null restores the old tab at once, otherwise the save or
        /// clear runs on a background task and the resulting tab is applied on the UI thread.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, TabItem newTab, bool? userSaveChangesChoice)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                // If the user didn't save (null), we need to change the tab back to the tab we're leaving.
                if (!userSaveChangesChoice.HasValue)
                {
                    mTabControl.SelectedItem = oldTab;
                    return;
                }

                // Looked up before the background task starts, so the task works with the content
                // object rather than the TabItem.
                var tabContent = GetAdminTabContentFromTab(oldTab);
                // Once the choice is made the worker still needs to save or clear
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ExceptionHandler_TabController_OnUserResponseToTabChange, mInfo, () =>
                {
                    object selectedItem;
                    // A failed save keeps the old tab; missing admin content counts as a
                    // successful save, so a tab without an IAdminTabItem DataContext moves on to
                    // newTab.
                    if (userSaveChangesChoice == true)
                    {
                        // Save the changes. If we can't save for whatever reason, leave the user where they are
                        selectedItem = (tabContent?.SaveChanges() ?? true) ? newTab : oldTab;
                    }
                    else
                    {
                        tabContent?.ClearChanges();
                        selectedItem = newTab;
                    }
                    // SelectedItem is a UI property, so the assignment is sent to the UI thread;
                    // changing it to newTab raises SelectionChanged again, and that event repeats
                    // the unsaved-change check on the old tab.
                    ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mTabControl.SelectedItem = selectedItem);
                });
            }, ConditionLocations.ExceptionHandler_TabController_OnUserResponseToTabChange, HandlerType.DisplayOverlay_UI);
        }

        private bool DoesTabHaveUnsavedChanges(TabItem tab)
        {
            // A null tab, or one without admin content, counts as unchanged.
            return GetAdminTabContentFromTab(tab)?.IsChanged ?? false;
        }

        public bool DoesSelectedTabHaveUnsavedChanges()
        {
            return DoesTabHaveUnsavedChanges(mTabControl.SelectedItem as TabItem);
        }

        public IAdminTabItem GetAdminTabContentFromTab(TabItem tab)
        {
            // Null when the tab, its content or its DataContext is missing, when the content is
            // not a FrameworkElement, or when the DataContext does not implement IAdminTabItem.
            return (tab?.Content as FrameworkElement)?.DataContext as IAdminTabItem;
        }
    }
}
