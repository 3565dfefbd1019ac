/*
 * Runs the admin window's main tab strip. It builds each tab's view when the tab is selected
 * without content, and sends hot-link requests either to a tab or to an overlay. The constructor
 * subscribes to mediator events and creates the TabController, and Dispose removes those
 * subscriptions. Tab selection and hot links both go through the TabController, which calls back
 * into SetTabContent or ExecuteHotLink. GetTabContentInfo maps each TabItem to its screen manager
 * and view factory. The mExecutingHotLink flag is set by ExecuteHotLink and read and cleared by
 * SetTabContent.
 */
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    /// <summary>
    /// Interaction logic for AdminMainControl.xaml
    /// </summary>
    public partial class AdminMainControl : UserControl
    {
        public AdminMainControl(Mediator mediator)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the mediator from the start. Both Prism subscriptions pass true for
            // keepSubscriberReferenceAlive, so they hold strong references until Dispose
            // unsubscribes.
            mMediator = mediator;
            mMediator.EventManager.GetEvent<HotLinkRequestEvent>().Subscribe(OnHotLinkRequestEvent, ThreadOption.UIThread, true);
            mMediator.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, ThreadOption.BackgroundThread, true);
            DataContext = mMediator;

            InitializeComponent();

            // This must come after InitializeComponent, because MainWindowTabControl only exists
            // once the XAML has loaded.
            mTabController = new TabController(MainWindowTabControl, mMediator, mMediator.Overlay);
        }

        /// <summary>
        /// The owner must call this, because the strong Prism subscriptions would otherwise keep
        /// this control alive and keep it receiving events.
        /// </summary>
        public void Dispose()
        {
            mMediator.EventManager.GetEvent<HotLinkRequestEvent>().Unsubscribe(OnHotLinkRequestEvent);
            mMediator.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
        }

        public bool HasUnsavedChanges()
        {
            // Only the selected tab is checked, so unsaved changes on other tabs are not reported.
            return mTabController.DoesSelectedTabHaveUnsavedChanges();
        }

        /// <summary>
        /// Runs on a background thread because it was subscribed with
        /// ThreadOption.BackgroundThread, so all tab changes are marshalled to the UI thread. A
        /// null employee is ignored.
        /// </summary>
        private void OnCurrentEmployeeUpdated(WcfEmployee emp)
        {
            if (emp != null)
            {
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    // An Id of -1 deselects every tab and drops every tab's content, so
                    // SetTabContent rebuilds each view the next time its tab is selected. Any
                    // other employee switches to the dashboard.
                    if (emp.Id == -1)
                    {
                        MainWindowTabControl.SelectedItem = null;

                        foreach (object section in MainWindowTabControl.Items)
                        {
                            if (section is TabItem tabItem)
                            {
                                tabItem.Content = null;
                            }
                        }
                    }
                    else
                    {
                        MainWindowTabControl.SelectedItem = DashboardPage;
                    }
                });
            }
        }

        private void OnHotLinkRequestEvent(HotLinkNavigationInfo target)
        {
            // The TabController decides whether and when ExecuteHotLink runs for this target.
            mTabController.OnHotLinkRequestEvent(target, ExecuteHotLink);
        }

        /// <summary>
        /// The switch sets either nextTab, for tab targets, or hotLinkAction, for overlay targets,
        /// and an unknown type throws. Whatever action results runs under a please-wait overlay.
        /// </summary>
        private void ExecuteHotLink(HotLinkNavigationInfo target)
        {
            Action hotLinkAction = null;
            TabItem nextTab = null;
            switch (target.Type)
            {
                case HotLinkTargetTypes.DashboardTab:
                    nextTab = DashboardPage;
                    break;
                case HotLinkTargetTypes.EmployeesTab:
                    nextTab = EmployeesPage;
                    break;
                case HotLinkTargetTypes.GroupsTab:
                    nextTab = GroupsPage;
                    break;
                case HotLinkTargetTypes.LocationsTab:
                    nextTab = LocationsPage;
                    break;
                case HotLinkTargetTypes.ToolsOverlay:
                    hotLinkAction = () => { new CommitToolOverlayVM(mMediator, mMediator.CurrentEmployee, target.Id).Launch(); };
                    break;
                case HotLinkTargetTypes.PersonalToolsOverlay:
                    hotLinkAction = () =>
                    {
                        // A null result means the service found no personal tools for target.Id,
                        // so a not-found message is shown instead of the editor.
                        PersonalToolsEditorVM editor = PersonalToolsEditorVM.LoadDataFromService(mMediator, target.Id, null, null);
                        if (editor == null)
                        {
                            new MessageOverlayVM(GUIStrings.ItemNotFound, mMediator).Launch();
                        }
                        else
                        {
                            editor.LaunchInOverlay();
                        }
                    };
                    break;
                case HotLinkTargetTypes.HistoryTabForensics:
                    nextTab = HistoryPage;
                    break;
                case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                case HotLinkTargetTypes.ToolsTab:
                    nextTab = ToolsPage;
                    break;
                case HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut:
                    // This makes SetTabContent skip the filtered-view warning for the tab switch
                    // this hot link causes. SetTabContent clears the flag again.
                    mExecutingHotLink = true;
                    nextTab = ToolStatesPage;
                    break;
                case HotLinkTargetTypes.EmployeeSignature:
                    hotLinkAction = () => { new SignaturePadVM(mMediator, target.AdditionalId, target.Id).Launch(); };
                    break;
                case HotLinkTargetTypes.IssuedToolCustodyTransferFromEmployee:
                    hotLinkAction = () =>
                    {
                        // The bulk transfer overlay opens with no preset values, and the hot-link
                        // target is then passed to TransferCustody.
                        CustodyBulkTransferVM vm = new CustodyBulkTransferVM(mMediator, null, null, -1);
                        vm.Launch();
                        vm.TransferCustody(target);
                    };
                    break;
                case HotLinkTargetTypes.ToolQuantityUpdate:
                    hotLinkAction = () =>
                    {
                        // The overlay launches itself from its constructor.
                        new FullToolQuantityUpdateOverlayVM(mMediator, target.Id);
                    };
                    break;
                default:
                    throw new NotImplementedException(string.Format("TargetType {0} not implemented", target.Type));
            }

            // For tab targets, any overlay-derived action is replaced. Open overlays are cleared
            // first, then the tab's screen manager handles the hot link before the tab is
            // selected.
            if (target.Type.IsTabTarget())
            {
                mMediator?.Overlay?.ClearAllOverlays(OverlayFinishTypes.ClearSpinner);
                hotLinkAction = () =>
                {
                    ((GetTabContentInfo(nextTab).screenManager) as IAdminTabItem)?.ExecuteHotLink(target);
                    // The selection is queued asynchronously, and it raises SelectionChanged,
                    // which leads to SetTabContent building the view if needed and updating
                    // CurrentScreenManager.
                    ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() => { MainWindowTabControl.SelectedItem = nextTab; });
                };
            }

            if (hotLinkAction != null)
            {
                new PleaseWaitVM(hotLinkAction, GUIStrings.PleaseWait, mMediator, null, null, true).Launch();
            }
        }

        /// <summary>
        /// This is the SelectionChanged handler wired in the XAML. The TabController passes the
        /// newly selected tab, or null, to SetTabContent.
        /// </summary>
        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mTabController.OnTabControlSelectionChanged(sender, e, SetTabContent);
        }

        private void SetTabContent(TabItem newTab)
        {
            // Content is read here, before the please-wait work starts, because that work reaches
            // UI objects only through ThreadHelper marshalling.
            object newTabContentCopyForBackground = newTab?.Content;
            new PleaseWaitVM(() =>
            {
                if (newTab != null)
                {
                    if (newTabContentCopyForBackground == null)
                    {
                        (Func<object, object> getContentAction, object dataContext) = GetTabContentInfo(newTab);
                        // A tab that GetTabContentInfo does not recognise gets no factory and
                        // stays empty.
                        if (getContentAction != null)
                        {
                            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                            {
                                // The view is created on the UI thread, with the screen manager as
                                // its DataContext.
                                newTabContentCopyForBackground = getContentAction(dataContext);
                                newTab.Content = newTabContentCopyForBackground;
                            });
                        }
                    }

                    if (newTabContentCopyForBackground is FrameworkElement vm2)
                    {
                        IAdminTabItem prevManager = mMediator.CurrentScreenManager;
                        // The current screen manager is taken from the view's DataContext, not
                        // from GetTabContentInfo, so a view whose DataContext is not an
                        // IAdminTabItem sets it to null.
                        mMediator.CurrentScreenManager = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => vm2.DataContext as IAdminTabItem);
                        // The warning appears only when the screen manager actually changed, no
                        // hot link is in progress, and the new screen is filtered. A false answer
                        // clears its filters.
                        if (!mExecutingHotLink && !ReferenceEquals(prevManager, mMediator.CurrentScreenManager))
                        {
                            if (mMediator.CurrentScreenManager?.IsFiltered == true)
                            {
                                new DialogOverlayVM(GUIStrings.FilteredViewWarning, mMediator, (answer) =>
                                {
                                    if (!answer)
                                    {
                                        mMediator.CurrentScreenManager.ClearFilters();
                                    }
                                },
                                GUIStrings.Continue,
                                GUIStrings.Clear).Launch();
                            }
                        }
                    }
                    // The flag is cleared after every non-null tab, so it suppresses the warning
                    // for at most one selection.
                    mExecutingHotLink = false;
                }
                else
                {
                    mMediator.CurrentScreenManager = null;
                }
            }, GUIStrings.PleaseWait, mMediator, null, null, true).Launch();
        }

        /// <summary>
        /// Serialises lookups, which run both from please-wait work in SetTabContent and from
        /// hot-link actions.
        /// </summary>
        private readonly object mGetTabContentInfoLock = new object();
        /// <summary>
        /// Returns a factory that builds the tab's view from a DataContext, together with the
        /// mediator's manager for that tab. A null or unlisted tab yields (null, null). For
        /// example, ToolsPage gives MasterToolsManager and a BasicScreen factory, while
        /// LocationsPage gives LocationsManager and a BasicScreenTree factory.
        /// </summary>
        private (Func<object, object> contentViewAction, object screenManager) GetTabContentInfo(TabItem tabItem)
        {
            object screenManager = null;
            Func<object, object> getContentAction = null;
            lock (mGetTabContentInfoLock)
            {
                if (Equals(tabItem, DashboardPage))
                {
                    screenManager = mMediator.WidgetManager;
                    getContentAction = (dc) => { return new ToolControlGUI.Dashboard.WidgetManagerCustomView { DataContext = dc }; };
                }
                if (Equals(tabItem, ToolsPage))
                {
                    screenManager = mMediator.MasterToolsManager;
                    getContentAction = (dc) => { return new BasicScreen { DataContext = dc }; };
                }
                if (Equals(tabItem, ToolStatesPage))
                {
                    screenManager = mMediator.ToolStatesManager;
                    getContentAction = (dc) => { return new ToolControlGUI.Reports.ToolState.ToolStatesView { DataContext = dc }; };
                }
                if (Equals(tabItem, LocationsPage))
                {
                    screenManager = mMediator.LocationsManager;
                    getContentAction = (dc) => { return new BasicScreenTree { DataContext = dc }; };
                }
                if (Equals(tabItem, EmployeesPage))
                {
                    screenManager = mMediator.EmployeesManager;
                    getContentAction = (dc) => { return new BasicScreen { DataContext = dc }; };
                }
                if (Equals(tabItem, GroupsPage))
                {
                    screenManager = mMediator.GroupsManager;
                    getContentAction = (dc) => { return new BasicScreen { DataContext = dc }; };
                }
                if (Equals(tabItem, HistoryPage))
                {
                    screenManager = mMediator.HistoryManager;
                    getContentAction = (dc) => { return new ToolControlGUI.History.HistoryTabView { DataContext = dc }; };
                }
                if (Equals(tabItem, ReportsPage))
                {
                    screenManager = mMediator.ReportsManager;
                    getContentAction = (dc) => { return new BasicScreen { DataContext = dc }; };
                }
                if (Equals(tabItem, SettingsPage))
                {
                    screenManager = mMediator.SettingsManager;
                    getContentAction = (dc) => { return new BasicScreenTree { DataContext = dc }; };
                }
            }

            return (getContentAction, screenManager);
        }

        /// <summary>
        /// Set only for the tool-states hot link and cleared in SetTabContent.
        /// </summary>
        private bool mExecutingHotLink;
        private readonly Mediator mMediator;
        private readonly TabController mTabController;
    }
}
