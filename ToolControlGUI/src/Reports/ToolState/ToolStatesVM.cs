/*
 * Holds five report sub-view-models (status, issued, inventory, maintenance, in-process) for one
 * admin tab, each created on the first read of its property. It subscribes to three events at
 * construction and passes each one on to whichever sub-view-models already exist. For a report
 * update it first loads that report from the database by id. It tracks which sub-view-model is
 * current, passes selection to it and asks it for filter state. Dispose disposes the created subs
 * and removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlReports.Nodes;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ToolState
{
    public class ToolStatesVM : NotifyPropertyChangedBase, IAdminTabItem
    {
        #region Private Variables

        /// <summary>
        /// These fields stay null until the matching property getter is read, so DoForAllSubs and
        /// Dispose, which use the fields directly, skip tabs that were never opened.
        /// </summary>
        private ToolStatusStatesVM mToolStatusStates;
        private ToolIssuedStatesVM mIssuedToolStates;
        private ToolInventoryStatesVM mToolInventoryStates;
        private MaintenanceStatesVM mMaintenanceStates;
        private InProcessStatesVM mInProcessStates;
        private AbstractToolStatesVM mCurrentToolStatesVM;
        private bool mIsSelected;

        #endregion Private Variables

        #region Public Properties-----------------------------------------------------------------------------------------

        public IDisplayManagerInfo Info { get; }
        /// <summary>
        /// The getter builds the sub-view-model from Info on first access and returns the same
        /// instance afterwards; the private setter raises change notification.
        /// </summary>
        public ToolStatusStatesVM ToolStatusStates
        { get { if (mToolStatusStates == null) mToolStatusStates = new ToolStatusStatesVM(Info); return mToolStatusStates; } private set { mToolStatusStates = value; OnPropertyChanged(); } }
        public ToolIssuedStatesVM IssuedToolStates
        { get { if (mIssuedToolStates == null) mIssuedToolStates = new ToolIssuedStatesVM(Info); return mIssuedToolStates; } private set { mIssuedToolStates = value; OnPropertyChanged(); } }
        public ToolInventoryStatesVM ToolInventoryStates
        { get { if (mToolInventoryStates == null) mToolInventoryStates = new ToolInventoryStatesVM(Info); return mToolInventoryStates; } private set { mToolInventoryStates = value; OnPropertyChanged(); } }
        public MaintenanceStatesVM MaintenanceStates
        { get { if (mMaintenanceStates == null) mMaintenanceStates = new MaintenanceStatesVM(Info); return mMaintenanceStates; } private set { mMaintenanceStates = value; OnPropertyChanged(); } }
        public InProcessStatesVM InProcessStates
        { get { if (mInProcessStates == null) mInProcessStates = new InProcessStatesVM(Info); return mInProcessStates; } private set { mInProcessStates = value; OnPropertyChanged(); } }
        #endregion Public Properties--------------------------------------------------------------------------------------

        #region Construction and Event Registration------

        public ToolStatesVM(IDisplayManagerInfo info)
        {
            Info = info;
            // The handlers run on a background thread, so each sub-view-model call they make
            // happens off the UI thread. The third argument keeps a strong reference, so the
            // subscription lasts until Dispose removes it.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(new System.Action<List<int>>(OnToolUpdate), ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(new System.Action<WcfLocation>(OnCurrentLocationUpdate), ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<ReportUpdateEvent>().Subscribe(new System.Action<int>(OnReportUpdated), ThreadOption.BackgroundThread, true);
        }

        #endregion Construction and Event Registration

        #region Event System
        /// <summary>
        /// Each of the five fields is passed in, null ones included, so every caller uses ?. to
        /// skip subs that were never created.
        /// </summary>
        private void DoForAllSubs(Action<AbstractToolStatesVM> theAction)
        {
            theAction.Invoke(mToolStatusStates);
            theAction.Invoke(mIssuedToolStates);
            theAction.Invoke(mMaintenanceStates);
            theAction.Invoke(mToolInventoryStates);
			theAction.Invoke(mInProcessStates);
        }
        private void OnToolUpdate(List<int> ids)
        {//Lets a subscriber to ToolUpdate know it needs to refresh somehow.
            // The ids are ignored: every existing sub is asked to refresh, whichever tools
            // changed.
            DoForAllSubs((AbstractToolStatesVM sub) => sub?.RequestRefresh());
        }

        private void OnCurrentLocationUpdate(WcfLocation location)
        {//Lets a subscriber to CurrentLocationUpdate know that they need to rebuild the report (via task being started)
            DoForAllSubs((AbstractToolStatesVM sub) => sub?.RequestReportRebuild());
        }

        private void OnReportUpdated(int id)
        {//Lets subscribers to a report update know the update occured.
            // The report is read once here and the same instance goes to every sub, so there is
            // one database lookup per event. The connection is disposed before the subs are
            // notified.
            WcfReport report;
            using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                var reportGetter = new WcfReportGetter(connection);
                report = reportGetter.GetByPrimaryKey(id);
            }
            DoForAllSubs((AbstractToolStatesVM sub) => sub?.OnReportUpdated(report));
        }
        #endregion Event System

        #region IAdminTabItem---------------------------------------------------------------------------------------------

        /// <summary>
        /// The setter clears IsSelected on the old sub and sets it on the new one, so this property
        /// leaves at most one sub selected. Assigning the current value again does nothing.
        /// </summary>
        public AbstractToolStatesVM CurrentToolStatesVM
        { get => mCurrentToolStatesVM; set { if (mCurrentToolStatesVM != value) { if (mCurrentToolStatesVM != null) mCurrentToolStatesVM.IsSelected = false; mCurrentToolStatesVM = value; if (mCurrentToolStatesVM != null) mCurrentToolStatesVM.IsSelected = true; } } }

        /// <summary>
        /// Nothing here is editable, so saving always succeeds and IsChanged is always false.
        /// </summary>
        public bool SaveChanges()
        { return true; }
        public void ClearChanges()
        { }
        public bool IsChanged
        { get { return false; } }
        /// <summary>
        /// Returns false when no sub is current.
        /// </summary>
        public bool IsFiltered
        { get { return CurrentToolStatesVM != null && CurrentToolStatesVM.IsFiltered; } }
        public void ClearFilters()
        { CurrentToolStatesVM.ClearFilters(); }
        /// <summary>
        /// The new value is pushed to the current sub as well. Hiding this tab therefore also
        /// deselects the sub being shown, and showing the tab again reselects it.
        /// </summary>
        public bool IsSelected
        { get { return mIsSelected; } set { if (mIsSelected != value) { if (mCurrentToolStatesVM != null) mCurrentToolStatesVM.IsSelected = value; mIsSelected = value; } } }
        #endregion IAdminTabItem------------------------------------------------------------------------------------------

        #region IDisposable-----------------------------------------------------------------------------------------------

        /// <summary>
        /// Only subs that were created are disposed. Their fields are set back to null, so later
        /// event fan-outs skip them.
        /// </summary>
        public void Dispose()
        {
            if (mToolStatusStates != null) { mToolStatusStates.Dispose();  mToolStatusStates = null; }
            if (mIssuedToolStates != null) { mIssuedToolStates.Dispose(); mIssuedToolStates = null; }
            if (mToolInventoryStates != null) { mToolInventoryStates.Dispose(); mToolInventoryStates = null; }
            if (mMaintenanceStates != null) { mMaintenanceStates.Dispose(); mMaintenanceStates = null; }
            if (mInProcessStates != null) { mInProcessStates.Dispose(); mInProcessStates = null; }
            
            // A new delegate for the same method on this instance compares equal to the subscribed
            // one, which lets the event find and remove the subscription.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(new Action<List<int>>(OnToolUpdate));
            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(new Action<WcfLocation>(OnCurrentLocationUpdate));
            Info.EventManager.GetEvent<ReportUpdateEvent>().Unsubscribe(new Action<int>(OnReportUpdated));
        }

        #endregion----------------------------------------------------------------------------------------------

        /// <summary>
        /// Only the issued managed-out hot link type is handled; other types are ignored. Reading
        /// IssuedToolStates creates that sub if it does not exist yet.
        /// </summary>
        public void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if(hotLink.Type == HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut)
            {
                //Only one box shows this currently so no need to get fancy here, but hotLinks abstracted into every VM could 
                //provide some cool functionality if needed.
                this.IssuedToolStates.ExecuteHotLink(hotLink);
            }
        }
    }

    public class ToolStatusStatesVM : AbstractToolStatesVM
    {
        public ToolStatusStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolStatusStates)
        { }
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            // First throws if no child of the root node has the fake state header. The filter list
            // is just that one node.
            var specialParam = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.ToolControlStateFakeHeader);
            return new List<ReportTreeNode>() { specialParam };
        }
    }
}
