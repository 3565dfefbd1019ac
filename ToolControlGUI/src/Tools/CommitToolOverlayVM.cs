/*
 * Backs an overlay that edits one tool and commits the edits, always loading the tool fresh from
 * the database by id. The tool comes either from a collection view's current item or from an id.
 * Every load in this class goes through LoadFromToolId under a shared lock, because tool and
 * master-tool update events arrive on background threads and also trigger reloads. The
 * mUpdatePending flag links saving to those events: a save sets it, which hides IsChanged until
 * the next load clears it. Changing the master tool is a separate command with its own checks and
 * a picker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data.Common;

using Common;
using Microsoft.Practices.Composite.Presentation.Events;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;


using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools
{
    public class CommitToolOverlayVM : AbstractToolOverlayVM
    {
        /// <summary>
        /// Set when a save is sent and cleared by the next load. While it is set, IsChanged reports
        /// false, so an update event that arrives after a save reloads without the lose-changes
        /// warning.
        /// </summary>
        bool mUpdatePending;
        public System.Windows.Input.ICommand ChangeMasterToolCommand { get; }

        /// <summary>
        /// Navigable form: it passes true for navigation and then loads the view's current item.
        /// The view is stored only after the chained constructor has subscribed to events and built
        /// ToolChangeVM.
        /// </summary>
        public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ICollectionView toolView, bool statusEditOnly = false, bool initiallySelectStatusTab = false, ToolChangeVM toolChangeVM = null)
            : this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, true, toolChangeVM)
        {
            mToolCollectionView = toolView;
            ChangeSelectedTool(mToolCollectionView.CurrentItem);
        }

        /// <summary>
        /// Single-tool form without navigation; a null or -1 id skips the load entirely.
        /// </summary>
        public CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, int? toolId = null, bool statusEditOnly = false, bool initiallySelectStatusTab = false, ToolChangeVM toolChangeVM = null)
            : this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, false, toolChangeVM)
        {
            if (toolId != null && toolId != -1)
            {
                LoadFromToolId(toolId.Value);
            }
        }

        /// <summary>
        /// Serializes loads between the UI thread and background event handlers. OnToolUpdate takes
        /// this lock and then calls LoadFromToolId, which takes it again; this works because a C#
        /// lock is reentrant on the same thread.
        /// </summary>
        readonly object mLoadFromToolIdLock = new object();

        CommitToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly, bool initiallySelectStatusTab, bool supportsNavigation, ToolChangeVM toolChangeVM) : base(info, supportsNavigation, true, statusEditOnly, true)
        {
            // The final true keeps a strong reference to the handler, so OnFinished must
            // unsubscribe or this view model stays reachable and keeps reacting to updates.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdate, ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, ThreadOption.BackgroundThread, true);

            ToolChangeVM = toolChangeVM ?? new ToolChangeVM(info, sessionEmployee, true, true, statusEditOnly, initiallySelectStatusTab);
            ChangeMasterToolCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.CommitTool_ChangeMasterTool_Execute)
            { CanExecuteDelegate = x => ToolChangeVM.CanEditInfo, ExecuteDelegate = x => ChangeMasterToolCommandExecute() };
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdate);
            base.OnFinished();
        }

        protected override sealed void ChangeSelectedTool(object collectionCurrentSelection)
        {
            LoadFromToolId(GetIdFromCollectionObject(collectionCurrentSelection));
        }

        /// <summary>
        /// Any selection that is not a ToolDisplay, including null, yields -1, and LoadFromToolId
        /// looks that value up like any other id.
        /// </summary>
        int GetIdFromCollectionObject(object collectionCurrentSelection)
        {
            var tool = collectionCurrentSelection as ToolDisplay;

            if (tool != null)
            {
                return tool.Id;
            }

            return -1;
        }

        void LoadFromToolId(int toolId)
        {
            lock (mLoadFromToolIdLock)
            {
                // A fresh load discards the pending-save state, so IsChanged again reflects real
                // edits.
                mUpdatePending = false;
                ToolDisplay newSelectedTool;
                using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    newSelectedTool = new ToolDisplayGetter(conn, Info.UserDefinedFieldCache).GetByPrimaryKey(toolId);
                }

                // A missing row closes the overlay instead of leaving the previous tool shown.
                if (newSelectedTool == null)
                {
                    Log.Write("Tool id not in database, assuming service sync remapped id.  Closing window.");
                    OnFinished();
                    return;
                }

                SelectedToolChanged(newSelectedTool);
            }
        }

        protected override void CleanupSelectedTool()
        {
            base.CleanupSelectedTool();
            // The display held by ToolChangeVM is disposed after base cleanup; the null check
            // covers a ToolChangeVM with no display.
            ToolChangeVM.SelectedToolDisplay?.Dispose();
        }

        /// <summary>
        /// Reports false while a save is pending, so OnToolUpdate does not warn about edits that
        /// were just sent.
        /// </summary>
        public override bool IsChanged
        {
            get { return !mUpdatePending && base.IsChanged; }
        }

        protected override bool SaveChangesCommandExecute()
        {
            // Only an exact true from the handler counts as success; a failure caught by the
            // handler makes this return false.
            return ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CommitTool_SaveChanges_Execute, Info,
                                                           () =>
                                                           {
                                                               SaveChangesWrapped();
                                                               return true;
                                                           }) == true;
        }

        protected virtual void SaveChangesWrapped()
        {
            // Set before the update is sent, so an update event raised during the call already
            // sees IsChanged as false. On any exception it is reset so the edits still show as
            // unsaved, and the exception is rethrown to the display handler.
            mUpdatePending = true;
            try
            {
                // The update is stamped with the current UTC time and with Info's current
                // employee, not the session employee given to the constructor.
                ToolChangeVM.ExecuteChangeUpdater(ToolChangeVM.SelectedToolDisplay.WcfUpdate(DateTime.UtcNow, Info.CurrentEmployee));
            }
            catch
            {
                mUpdatePending = false;
                throw;
            }
        }

        protected override void UndoChangesCommandExecute()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CommitTool_SaveChanges_Execute, Info, () =>
            {
                // Undo reloads the tool from the database and replaces any edits; without a usable
                // id the overlay closes instead.
                var toolId = ToolChangeVM.SelectedToolDisplay?.Id;
                if (toolId != null && toolId != -1)
                {
                    LoadFromToolId(toolId.Value);
                }
                else
                {
                    OnFinished();
                }
            }, null);
        }

        void OnMasterToolUpdate(List<int> masterToolIdList)
        {
            var selectedMasterTool = ToolChangeVM?.SelectedToolDisplay?.MasterTool.Id;

            // A change to the selected tool's master tool is handled as an update of the selected
            // tool itself.
            if (masterToolIdList != null && selectedMasterTool != null && masterToolIdList.Contains(selectedMasterTool.Value))
            {
                OnToolUpdate(new List<Int32>{ToolChangeVM.SelectedToolDisplay.Id});
            }
        }

        void OnToolUpdate(List<int> toolIds)
        {
            if (ToolChangeVM == null)
            {
                return;
            }

            // Matches either the selected tool or its parent. For example, if the selected id is
            // 42 and its parent is 7, a list of [7] reloads tool 42.
            if (toolIds.Any(toolId => toolId == ToolChangeVM.SelectedToolDisplay?.Id || toolId == ToolChangeVM.SelectedToolDisplay?.ToolInfo.ParentToolID))
            {
                lock (mLoadFromToolIdLock)
                {
                    // The reload is about to overwrite unsaved edits, so the user is told first.
                    if (IsChanged)
                    {
                        new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                    }
                    LoadFromToolId(ToolChangeVM.SelectedToolDisplay.Id);
                }
            }

            // Runs whether or not an id matched, and closes the overlay whenever no tool is
            // selected.
            if (ToolChangeVM.SelectedToolDisplay == null)
            {
                OnFinished();
            }
        }

        void ChangeMasterToolCommandExecute()
        {
            // The checks run in order: unsaved edits, an issue behavior that cannot be swapped,
            // then a master tool id below 100000. Each failing check shows a message and stops.
            if (ToolChangeVM.SelectedToolDisplay.IsChanged)
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst, Info).Launch();
                return;
            }
            if (!ToolChangeVM.SelectedToolDisplay.MasterTool.IssueBehavior.ValidToSwapForToolInstance())
            {
                // The enum value is turned into display text through its type converter in the
                // current UI culture.
                var conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(IssueBehavior));
                var sString = conv.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, ToolChangeVM.SelectedToolDisplay.MasterTool.IssueBehavior);
                new MessageOverlayVM(GUIStrings.NotSupported + ": (" + GUIStrings.IssueBehavior + " - " + sString + ")", Info).Launch();
                
                return;
            }
            if (ToolChangeVM.SelectedToolDisplay.MasterTool.Id < 100000)
            {
                new MessageOverlayVM(GUIStrings.NotSupported + ": " + GUIStrings.WaitForToolSyncWarningMessage, Info).Launch();
                return;
            }
            // The picker is limited to the issue behaviors that pass the same swap check, and the
            // choice goes to OnNewMasterToolPicked.
            new ScreenManagerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.MasterTool + " (" + ToolChangeVM.SelectedToolDisplay.ToolDescriptionString + ")",
                new MasterToolsManagerTypeConstrained(Info, Enum.GetValues(typeof(IssueBehavior)).Cast<IssueBehavior>().Where(ib => ib.ValidToSwapForToolInstance()).ToList()),
                null, OnNewMasterToolPicked, Info).Launch();
        }

        void OnNewMasterToolPicked(IScreenObject selection)
        {
            if (selection != null)
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CommitTool_ChangeMasterToolOnNewMasterToolPicked_Execute, Info, () =>
                {
                    int? locationId = null;
                    // On device GUIs the current device's inventory location is sent as well;
                    // elsewhere it stays null.
                    if (Info.GuiType.IsDevice())
                    {
                        using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                        {
                            conn.Open();
                            locationId = new WcfDeviceGetter(conn).GetForCurrentDevice()?.InventoryLocationId;
                        }
                    }
                    ToolInstanceChangeMasterToolUpdaterFactory.ExecuteUpdater(Info,
                        ToolChangeVM.SelectedToolDisplay.Id,
                        selection.Id,
                        ToolChangeVM.SelectedToolDisplay.ToolInfo.DeviceLocationID,
                        locationId);
                }, null);
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

    }
}
