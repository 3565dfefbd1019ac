/*
 * Drives tab switching in admin mode. It refuses to leave a tab whose screen has unsaved changes,
 * creates each tab's screen and binds it to the matching AdminModeManager property on first visit,
 * and makes the chosen screen's data context the manager's CurrentScreenManager. It warns when the
 * newly shown screen is filtered, and selecting the exit tab ends admin mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.History;
using ToolControlGUI.Locations;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Interaction logic for AdminModeView.xaml
    /// </summary>
    public partial class AdminModeView : UserControl
    {
        #region PublicProperties
        /// <summary>
        /// The view's DataContext is expected to be the AdminModeManager; a null DataContext gives
        /// null here.
        /// </summary>
        public AdminModeManager AdminModeManager
        {
            get
            {
                return (AdminModeManager)this.DataContext;
            }
        }
        #endregion
        #region Constructors
        public AdminModeView()
        {
            InitializeComponent();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Same check as AdminModeManager.AreThereUnsavedChanges, but for any given tab rather than
        /// the selected one.
        /// </summary>
        private bool DoesTabHaveUnsavedChanges(TabItem tab)
        {
            if (tab != null)
            {
                FrameworkElement element = tab.Content as FrameworkElement;
                IAdminTabItem tabItem = element?.DataContext as IAdminTabItem;
                return tabItem?.IsChanged == true;
            }
            return false;
        }
        #endregion
        #region private event handlers
        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside tab content, so only events
            // raised by the tab control itself are handled.
            if (e.OriginalSource == AdminModeTabControl)
            {
                TabControl tab = sender as TabControl;

                if (!sender.Equals(AdminModeTabControl))
                    return;
                TabItem removedTab = null;
                TabItem addedTab = null;
                // Only the first removed and first added item matter, since a tab control selects
                // one tab at a time.
                if (e.RemovedItems.Count > 0)
                {
                    removedTab = e.RemovedItems[0] as TabItem;
                }
                if (e.AddedItems.Count > 0)
                {
                    addedTab = e.AddedItems[0] as TabItem;
                }
                Common.Log.Write($"Tab changed from {removedTab?.Name ?? "null"} to {addedTab?.Name ?? "null"}");
                if (removedTab != null)
                {
                    if (DoesTabHaveUnsavedChanges(removedTab))
                    {
                        e.Handled = true;
                        Common.Log.Write("Unsaved changes, reselecting old tab");
                        // Reselecting raises this handler again with the tabs swapped: the
                        // abandoned new tab has no content yet, so it reports no changes, and the
                        // old tab passes through the code below, keeping its manager current with
                        // no filter warning.
                        AdminModeTabControl.SelectedItem = removedTab;
                        return;
                    }
                }
                if (addedTab != null)
                {
                    // Screens are built only on a tab's first visit and reused afterwards, which
                    // also creates the matching manager lazily.
                    if (addedTab.Content == null)
                    {
                        if (addedTab == ToolsPage)
                        {
                            addedTab.Content = new BasicScreen()
                            {
                                DataContext = AdminModeManager.MasterToolsManager
                            };
                        }
                        if (addedTab == LocationsPage)
                        {
                            addedTab.Content = new BasicScreenTree()
                            {
                                DataContext = AdminModeManager.LocationsManager
                            };
                        }
                        if (addedTab == EmployeesPage)
                        {
                            addedTab.Content = new BasicScreen()
                            {
                                DataContext = AdminModeManager.EmployeesManager
                            };
                        }
                        if (addedTab == GroupsPage)
                        {
                            addedTab.Content = new BasicScreen()
                            {
                                DataContext = AdminModeManager.GroupsManager
                            };
                        }
                        if (addedTab == HistoryPage)
                        {
                            addedTab.Content = new HistoryTabView()
                            {
                                DataContext = AdminModeManager.HistoryManager
                            };
                        }
                        if (addedTab == ReportsPage)
                        {
                            addedTab.Content = new BasicScreen()
                            {
                                DataContext = AdminModeManager.ReportsManager
                            };
                        }
                        // The exit tab never gets content; clearing CurrentScreenManager first
                        // deselects the previous screen's manager before Exit disposes all the
                        // managers.
                        if (addedTab == ExitPage)
                        {
                            addedTab.Content = null;
                            AdminModeManager.CurrentScreenManager = null;
                            AdminModeManager.Exit();
                        }
                    }
                    // For the exit tab the content is null, so the steps below are skipped.
                    FrameworkElement element = addedTab.Content as FrameworkElement;
                    if (element != null)
                    {
                        IAdminTabItem oldTab = AdminModeManager.CurrentScreenManager;
                        AdminModeManager.CurrentScreenManager = element.DataContext as IAdminTabItem;
                        // The filter warning appears only when the screen actually changes, so
                        // reselecting the same tab does not warn again.
                        if (oldTab != AdminModeManager.CurrentScreenManager
                            && AdminModeManager.CurrentScreenManager?.IsFiltered == true)
                        {
                            // Filters are in place
                            AdminModeManager.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new DialogOverlayVM(
                                GUIStrings.FilteredViewWarning,
                                AdminModeManager.Info,
                                x =>
                                {
                                    // A false answer from the dialog clears the new screen's
                                    // filters; any other answer keeps them.
                                    if (!x)
                                    {
                                        AdminModeManager.CurrentScreenManager.ClearFilters();
                                    }
                                },
                                GUIStrings.Continue,
                                GUIStrings.Clear));
                        }
                    }
                }
                else
                {
                    // No tab selected means no active screen manager.
                    AdminModeManager.CurrentScreenManager = null;
                }
            }
        }
        #endregion
    }
}
