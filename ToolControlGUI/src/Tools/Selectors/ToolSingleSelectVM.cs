/*
 * An overlay that lists the given tools in a sorted view and returns the one the user picks
 * through a callback, or null on cancel. The constructor takes the primary header getter from a
 * ToolDisplayCache built on a short-lived connection, then builds the view on the UI thread.
 * Finish is enabled only while a tool is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Reports;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase.DisplayClasses;

namespace ToolControlGUI.Tools.Selectors
{
    public class ToolSingleSelectVM : AbstractStandardDeviceOverlayVM, IToolGridDevice
    {
        public ICollectionView FilteredView { get; private set; }
        private CollectionViewSource mFilteredViewSource;

        private readonly Action<IToolDisplay> mCallback;

        public ToolSingleSelectVM(string userInstructions, IDisplayManagerInfo info, IEnumerable<IToolDisplay> toolOptions, Action<IToolDisplay> callback)
            : base(userInstructions, info, HelpMenuKey.Help_MainWindow, false, 0, false, null)
        {
            mCallback = callback;
            // Only the header getter is kept from the cache; the connection is disposed at the end
            // of this block.
            using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                var cache = new ToolDisplayCache(connection, info.UserDefinedFieldCache);
                mPrimaryHeaderGetter = cache.PrimaryHeaderGetter;
            }

            // A null options list becomes empty, so the view still builds and simply shows no
            // tools.
            var toolOptionsList = toolOptions?.ToList() ?? new();
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The view is built through ThreadHelper on the UI thread, and exceptions from
                // this block come back to the constructor.
                mFilteredViewSource = new CollectionViewSource {Source = toolOptionsList};                
                FilteredView = mFilteredViewSource.View;
                // Sort keys apply in this order: condition first, then primary grid data, then the
                // description string.
                FilteredView.SortDescriptions.Add(new SortDescription("ConditionSort", ListSortDirection.Ascending));   
                FilteredView.SortDescriptions.Add(new SortDescription("PrimaryGridData", ListSortDirection.Ascending));          
                FilteredView.SortDescriptions.Add(new SortDescription("ToolDescriptionString", ListSortDirection.Ascending));     
            });
        }
        
        private IToolDisplay mSelectedTool;
        public IToolDisplay SelectedTool
        {
            get => mSelectedTool;
            set
            { 
                mSelectedTool = value;
                OnPropertyChanged(nameof(SelectedTool));
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            return SelectedTool != null;
        }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            // The callback runs after the base finish step. Cancel passes null, so null always
            // means nothing was chosen.
            mCallback?.Invoke(SelectedTool);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        private Func<string> mPrimaryHeaderGetter;
        /// <summary>
        /// The header is read from the getter on each access rather than stored.
        /// </summary>
        public string PrimaryHeader => mPrimaryHeaderGetter();
    }
}
