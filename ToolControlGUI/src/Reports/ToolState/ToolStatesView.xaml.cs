/*
 * Code-behind that reacts to the outer tab control's selection. It builds a CommonToolStatesView
 * the first time a tab is shown and binds it to the matching sub-view-model from ToolStatesVM. It
 * then makes that sub current and, if the sub is filtered, offers to clear its filters. The work
 * runs as a background task, and every step that creates or reads controls is sent back to the UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolControlGUI.Reports.DataGridControl;

namespace ToolControlGUI.Reports.ToolState
{
    /// <summary>
    /// Interaction logic for ToolStatesView.xaml
    /// </summary>
    public partial class ToolStatesView : UserControl
    {
        public ToolStatesView()
        {
            InitializeComponent();
        }
        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors. Checking
            // OriginalSource ignores changes made inside a tab's own content.
            if (e.OriginalSource == ToolStatesTabControl)
            {//In case child controls have TabControls added in the future.
                if (!sender.Equals(ToolStatesTabControl))
                    return;
                var toolStatesManager = DataContext as ToolStatesVM;
                _ = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;//We don't care about the removed.
                TabItem newTab = e.AddedItems.Count > 0 ? e.AddedItems[0] as TabItem : null;
                
                // The content is read here on the UI thread, because a control's properties cannot
                // be read from the background task below.
                object newTabContentCopyForBackground = newTab?.Content;
                
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(new Action(() =>
                {
                    if (newTab != null)
                    {
                        #region Update the Background Content if Needed.
                        // Null content means the tab has never been shown. The view is built once
                        // and reused on later visits.
                        if (newTabContentCopyForBackground == null)
                        {
                            object newCommonToolStatesViewDataContext = null;

                            #region Determine the Appropriate Object to Build the Content With.
                            // Reading these properties creates the sub-view-model on first use,
                            // here on the background thread.
                            if (newTab == StatusPage)
                                newCommonToolStatesViewDataContext = toolStatesManager.ToolStatusStates;
                            if (newTab == IssuedPage)
                                newCommonToolStatesViewDataContext = toolStatesManager.IssuedToolStates;
                            if (newTab == InventoryPage)
                                newCommonToolStatesViewDataContext = toolStatesManager.ToolInventoryStates;
                            if (newTab == MaintenancePage)
                                newCommonToolStatesViewDataContext = toolStatesManager.MaintenanceStates;
                            if(newTab == InProcessPage)
                                newCommonToolStatesViewDataContext = toolStatesManager.InProcessStates;
                            #endregion

                            if (newCommonToolStatesViewDataContext != null)
                            {
                                // The view has to be built on the UI thread. The lambda also
                                // updates the captured local, so the check below sees the new
                                // content.
                                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                                {
                                    newTabContentCopyForBackground = new CommonToolStatesView() { DataContext = newCommonToolStatesViewDataContext };
                                    newTab.Content = newTabContentCopyForBackground;
                                });
                            }
                        }
                        #endregion
                        if (newTabContentCopyForBackground != null)
                        {
                            // The view model is read from the tab's actual content on the UI
                            // thread, rather than from the object chosen above, which is only set
                            // on a first visit.
                            var nextVM = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => (newTab.Content as CommonToolStatesView).DataContext as AbstractToolStatesVM);//Need to actually get the VM from the ACTUAL content.
                            var prevVM = toolStatesManager.CurrentToolStatesVM;
                            toolStatesManager.CurrentToolStatesVM = nextVM;
                            if (prevVM != toolStatesManager.CurrentToolStatesVM)//Only need to handle no longer filtered warning if something is going to happen.
                            {
                                if (toolStatesManager.CurrentToolStatesVM?.IsFiltered ?? false)
                                {
                                    // The callback clears the current sub's filters when the
                                    // dialog result is false and leaves them in place when it is
                                    // true.
                                    new Shared.SelectorButtons.DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.FilteredViewWarning, toolStatesManager.Info, (x) =>
                                    {
                                        if (!x)
                                            toolStatesManager.CurrentToolStatesVM.ClearFilters();
                                    }, ToolControlSystem.LocalizedText.GUIStrings.Continue, ToolControlSystem.LocalizedText.GUIStrings.Clear).Launch();
                                }
                            }
                        }
                    }
                    else
                        toolStatesManager.CurrentToolStatesVM = null;
                }));
            }
        }
    }
}
