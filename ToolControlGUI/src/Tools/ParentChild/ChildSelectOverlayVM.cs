/*
 * Lets the user pick a tool to fill an empty child of a parent tool. The constructor first
 * collects the tools already used by children of the same master tool in the kit. It then loads
 * the remaining candidates from the database on a connection that lives only for the constructor.
 * Each candidate is wrapped as a ChildDisplay that copies its minimum and reload quantities from
 * the child being filled, and the list is published as a collection view on the UI thread.
 * Selecting a tool passes it to the callback and then finishes the overlay, while cancelling only
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ParentChild {
    public class ChildSelectOverlayVM : AbstractOverlayVM {
        /// <summary>
        /// Receives the chosen ChildDisplay. It is not called on cancel.
        /// </summary>
        private readonly Action<ChildDisplay> mCallback;
        private readonly ToolDisplayCache mToolDisplayCache;
        public string PrimaryHeader {
            get {
                return mToolDisplayCache.PrimaryHeaderGetter();
            }
        }
        public string Title { get; private set; }
        private CollectionViewSource mKitToolsCollectionViewSource;
        private ObservableCollectionRange<ChildDisplay> mKitToolCollection;
        public ICollectionView KitToolsCollectionView { get; private set; }
        public ICommand SelectToolCommand { get; }
        public ICommand CancelCommand { get; }
        public ChildSelectOverlayVM (IDisplayManagerInfo info, ToolParentDisplay parentTool, ChildDisplay childToFill, ObservableCollectionRange<ChildDisplay> kitToolCollection, Action<ChildDisplay> callback)
            : base(info) {
            mCallback = callback;
            Title = GUIStrings.Select + ": " + GUIStrings.Tool;
            // These are the IDs of tools already placed in the kit for this master tool. Children
            // without a tool contribute null, which never matches a candidate's ID.
            List<int?> filteredKitToolCollectionId = kitToolCollection.Where(c => c.MasterTool.Id == childToFill.MasterTool.Id).Select(c => c.ToolInfo?.ID).ToList();
            List<ChildDisplay> items;
            // Every database read must happen inside this block, including the location lookup in
            // each ChildDisplay constructor. ToList forces the deferred query before the
            // connection is disposed.
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString)) {
                dbConnection.Open();
                mToolDisplayCache = new ToolDisplayCache(dbConnection, Info.UserDefinedFieldCache);
                var toolDisplayGetter = new ToolDisplayGetter(dbConnection, Info.UserDefinedFieldCache);
                items = new WcfToolGetter(dbConnection, null, null).FilterByChildCandidates(childToFill.MasterTool.Id, parentTool.ToolInfo)
                    .Where(item => !filteredKitToolCollectionId.Contains(item.ID))
                    .Select(item => new ChildDisplay(dbConnection, childToFill.MasterTool, toolDisplayGetter.GetByPrimaryKey(item.ID), childToFill.LocationGeneric, 0, null, 
                                                     ChildConditions.OK, mToolDisplayCache))
                    .ToList();

                foreach (var c in items) { // copy quantities from the child to fill 
                    c.MinQuantity = childToFill.MinQuantity;
                    c.ReloadQuantity = childToFill.ReloadQuantity;
                }
            }

            // The collection and its view are built on the UI thread. The property notification
            // tells bindings that may already have read a null view to refresh.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate {
                                                                           mKitToolCollection = new ObservableCollectionRange<ChildDisplay>(items);
                                                                           mKitToolsCollectionViewSource = new CollectionViewSource { Source = mKitToolCollection };
                                                                           KitToolsCollectionView = mKitToolsCollectionViewSource.View;
                                                                           OnPropertyChanged("KitToolsCollectionView");
                                                                       });

            SelectToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitSelectOverlayVM_SelectToolExecute, HandlerType.DisplayOverlay_Background)
                                { CanExecuteDelegate = x => true, ExecuteDelegate = x => SelectToolExecute((ChildDisplay)x) };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitSelectOverlayVM_CancelExecute, HandlerType.DisplayOverlay_Background)
                            { CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelExecute() };
        }

        private void SelectToolExecute (ChildDisplay kitTool) {
            // The callback runs before the overlay finishes, so the caller receives the tool while
            // the overlay is still open.
            mCallback(kitTool);
            OnFinished();
        }

        private void CancelExecute () {
            OnFinished();
        }
    }
}
