using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Read-only overlay listing tools, sorted by their primary grid data.
    /// </summary>
    public class ToolDisplayListVM : IStandardOverlayContent, IToolGridDevice
    {
        public event Action UpdateInfoRequested;

        #region Properties

        protected ObservableCollectionRange<IToolDisplay> ToolsCollection;
        public ICollectionView ToolsCollectionView { get; private set; }

        public string PrimaryHeader => mPrimaryHeaderGetter();

        Func<string> mPrimaryHeaderGetter = null;

        #endregion Properties

        #region Commands
        public ICommand EditInstanceCommand { get; }
        #endregion Commands


        #region Constructor

        
        /// <summary>
        /// Creating this object launches the overlay. Callers do not call Launch themselves.
        /// </summary>
        public ToolDisplayListVM(List<IToolDisplay> tools, IDisplayManagerInfo info, string title)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var cache = new ToolDisplayCache(conn, info.UserDefinedFieldCache);
                // Only the getter is kept. The cache must be usable after its connection is
                // disposed.
                mPrimaryHeaderGetter = cache.PrimaryHeaderGetter;
            }
            
            // The collection and view are created on the UI thread, since a CollectionView is
            // bound to its creating thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ToolsCollection = new ObservableCollectionRange<IToolDisplay>(tools);
                mToolsCollectionViewSource = new CollectionViewSource { Source = ToolsCollection };
                ToolsCollectionView = mToolsCollectionViewSource.View;
                ToolsCollectionView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.PrimaryGridData), ListSortDirection.Ascending));
            });

            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolDisplayListVM_EditInstanceCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => EditInstanceCommandExecute(x)
            };
            new StandardOverlayVM(info, title, this).Launch();
            
        }

        #endregion Constructor

        #region Private methods

        private CollectionViewSource mToolsCollectionViewSource;

        private void EditInstanceCommandExecute(object a)
        {

        }

        #endregion Private methods

        #region IStandardOverlayContent and IStandardOverlayVM

        public bool CanFinish => true;
        /// <summary>
        /// The list can only be closed with OK, never with Cancel.
        /// </summary>
        public bool CanCancel => false;

        /// <summary>
        /// This is called when the parent window that holds this object has Finish (OK) called.
        /// The parent window has the power to tell the child that it can Finish current tasks or Cancel.
        /// Return false to tell the parent window to cancel OK.
        /// return true to tell the parent window to continue OK.
        /// </summary>
        public bool FinishRequest() => true;

        /// <summary>
        /// This is called when the parent window that holds this object has Cancel called.
        /// The parent window has the power to tell the child that it can Finish current tasks or Cancel.
        /// Return false to tell the parent window to cancel Cancel.
        /// return true to tell the parent window to continue Cancel.
        /// </summary>
        public bool CancelRequest() => true;

        #endregion

        public void Dispose()
        {
            
        }
    }
}
