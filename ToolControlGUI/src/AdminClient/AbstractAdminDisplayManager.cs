/*
 * Base view-model for one admin tab, which pairs a filterable list of screen objects with a
 * details editor and exposes save, clear, new, delete, restore, import and clear-filter commands.
 * Selecting an item starts a background task that hands the item to the editor under a lock. The
 * task drops the item if the selection has changed since, or while a new item is being created.
 * Filter text waits for a one-shot timer before the view refreshes. Saving asks the editor for an
 * update, which arrives in GetUpdateCallback and is validated and sent to the service. Edit
 * commands are disabled when the constructor is told not to allow edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Common.Timers;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
    public abstract class AbstractAdminDisplayManager : NotifyPropertyChangedBase, IAdminTabItem, IDisposable
    {
        /// <summary>
        /// Shared context used for DB connections, the current employee, error handlers, overlays
        /// and the event manager.
        /// </summary>
        protected IDisplayManagerInfo mInfo;

        /// <summary>
        /// Starts on filter text changes and calls OnFilterDelayTimerExpired on expiry; Dispose
        /// disposes it and sets it to null.
        /// </summary>
        private OneShotTimer mFilterDelayTimer;
        protected Permissions mAddPermission;
        protected bool mAllowEdits;
        private readonly bool mSupportsAddNew;

        /// <summary>
        /// Overrides of CanUserAddNew or GetAddPermission run from this constructor, before a
        /// derived constructor body, so they must not depend on fields that body sets. The
        /// ConditionLocations arguments identify where failures of each command are reported.
        /// </summary>
        protected AbstractAdminDisplayManager(IDisplayManagerInfo info, AdminDisplayManagerConfig config, ConditionLocations saveLocation, ConditionLocations clearLocation, ConditionLocations newLocation, ConditionLocations deleteLocation, ConditionLocations selectedChangedLocation, ConditionLocations restoreLocation, bool allowEdits = true)
        {
            mInfo = info;
            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);
            mAllowEdits = allowEdits;
            mSupportsAddNew = config.SupportsAddNew;
            mAddPermission = config.AddPermission;
            ConditionLocation_SelectedObjectChanged = selectedChangedLocation;
            ConditionLocation_ExecuteSave = saveLocation;
            ConditionLocation_DeleteIfTrue = deleteLocation;
            // Save is gated by EditCommandCanExecute, but Clear below is not, so Clear stays
            // usable on a read-only tab whenever the editor has changes.
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, saveLocation, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteSave(), CanExecuteDelegate = x => EditCommandCanExecute(CanExecuteSaveClear) };
            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, clearLocation, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteClear(), CanExecuteDelegate = x => CanExecuteSaveClear() };
            NewCommand = new AdvancedCommand(info.ErrorHandlerFactory, newLocation, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteNew(), CanExecuteDelegate = x => EditCommandCanExecute(CanExecuteNew) };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, deleteLocation, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteDelete(), CanExecuteDelegate = x => EditCommandCanExecute(CanExecuteDelete) };
            RestoreCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, restoreLocation, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteRestore(), CanExecuteDelegate = x => EditCommandCanExecute(CanExecuteRestore) };
            ImportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminClient_UI_Executing_ImportCommandAction, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteImport(), CanExecuteDelegate = x => EditCommandCanExecute(CanExecuteImport) };
            ClearFilterTextCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminClient_UI_Executing_ClearFilterTextCommandAction, HandlerType.DisplayOverlay_Background, true) { ExecuteDelegate = x => ExecuteClearFilterText(), CanExecuteDelegate = x => CanExecuteClearFilterText() };

            // Assigned through the property setter so the editor's Changed and ConflictingUpdate
            // events get subscribed.
            DetailsControl = config.DetailsControl;
            SupportsDeactivated = config.SupportsDeactivate;
            AllowToggleShowDeactivated = SupportsDeactivated && mAllowEdits;
            FilterDropDownChoices = config.FilterChoices;

            // The add permission is queried once here; later permission changes do not update
            // mCanAddItem.
            if (mSupportsAddNew)
                mCanAddItem = CanUserAddNew();
            else
                mCanAddItem = false;
        }

        public abstract void ExecuteHotLink(HotLinkNavigationInfo hotLink);

        public virtual bool SupportsSearch { get; } = true;

        /// <summary>
        /// Refreshes the view on the UI thread, then recomputes IsFiltered. A null view is skipped
        /// because a subclass may not have assigned it yet.
        /// </summary>
        private void OnFilterDelayTimerExpired()
        {
            ICollectionView view = ScreenObjectCollectionView;
            if (view != null)
                BaseThreadHelper.RefreshOnUIThread(view);
            FilterChanged();
        }

        protected virtual Permissions GetAddPermission()
        {
            return mAddPermission;
        }

        /// <summary>
        /// Opens a fresh connection for this one check and asks the location tree whether the
        /// current employee holds the add permission; the using block closes it.
        /// </summary>
        protected virtual bool CanUserAddNew()
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                LocationTreeDb locTreeDb = new LocationTreeDb(dbConnection);
                return locTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, GetAddPermission());
            }
        }

        public virtual bool IsSelected { get; set; }

        #region Base Ui

        /// <summary>
        /// A drop-down change refreshes the view at once, without the timer used for typed text.
        /// </summary>
        protected virtual void FilterChoiceIndexChanged(int newIndex)
        {
            BaseThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView);
        }

        /// <summary>
        /// Typed text does not refresh the view directly; the timer's expiry does the refresh and
        /// the IsFiltered update.
        /// </summary>
        protected virtual void FilterTextChanged(string newText)
        {
            mFilterDelayTimer.Start();
        }

        protected void OnDetailsControlChanged()
        {
            IsChanged = true;
        }

        /// <summary>
        /// Raised when the editor reports that another update hit the item being edited. Local
        /// edits are discarded before the user is told, so the editor shows the incoming data.
        /// </summary>
        protected void OnDetailsControlConflictingUpdate()
        {
            Log.Write(Log.Type.Warning, "Conflicting change event received, clearing changes and notifying user");
            ClearChanges();

            new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo).Launch();
        }

        #endregion Base Ui

        #region Top Icon Commands

        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand NewCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand RestoreCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand ClearFilterTextCommand { get; }

        #endregion Top Icon Commands

        #region Selected Screen Object

        private IScreenObject mSelectedScreenObject;
        private bool mDoNotHandleSelectedScreenObjectChanges;
        /// <summary>
        /// Serialises the background selection handlers so that only one passes its selection to
        /// the editor at a time.
        /// </summary>
        private readonly object mSelectedScreenObjectLock = new object();

        public IScreenObject SelectedScreenObject
        {
            get => mSelectedScreenObject;
            // The field is stored even while handling is deferred, so
            // DeferSelectedScreenObjectSetterHandler can replay the final value once.
            set
            {
                mSelectedScreenObject = value;
                if (!mDoNotHandleSelectedScreenObjectChanges)
                {
                    OnPropertyChanged(nameof(SelectedScreenObject));
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocation_SelectedObjectChanged, mInfo, () =>
                        {
                            lock (mSelectedScreenObjectLock)
                            {
                                // Skips stale work. For example, if A and then B are selected
                                // quickly, A's task finds the field equal to B and returns. It
                                // also returns while a new item is created or shown, because
                                // ExecuteNew clears the selection and must not reset the editor.
                                if (!ReferenceEquals(mSelectedScreenObject, value) || mCreatingNewItem || ItemIsNew)
                                    return;

                                OnSelectedScreenObjectChanged(value);
                                // Removal rights are recomputed for each accepted selection; with
                                // no editor, delete and restore stay disabled.
                                mCanRemoveItem = DetailsControl?.CanAddRemoveSelectedItem() ?? false;
                            }

                            ThreadHelper.RefreshCommandCanExecute();
                        }
                        , null);
                }
            }
        }

        /// <summary>
        /// Runs actionsWhileSuspended with selection handling switched off. The previous flag is
        /// restored in finally so nested calls work. Afterwards the current selection is set again
        /// once, so the deferred handling runs for the final value. Passing a kickTheScreenObject
        /// that returns false skips this replay, and a null one counts as true. If the actions
        /// throw, the replay does not happen.
        /// </summary>
        protected void DeferSelectedScreenObjectSetterHandler(Action actionsWhileSuspended, Func<bool> kickTheScreenObject = null)
        {
            bool previous = mDoNotHandleSelectedScreenObjectChanges;
            mDoNotHandleSelectedScreenObjectChanges = true;
            try
            {
                actionsWhileSuspended.Invoke();
            }
            finally
            {
                mDoNotHandleSelectedScreenObjectChanges = previous;
            }

            if (kickTheScreenObject?.Invoke() ?? true)
                SelectedScreenObject = mSelectedScreenObject;
        }

        protected virtual void OnSelectedScreenObjectChanged(IScreenObject value)
        {
            DetailsControl?.SelectedObjectChanged(value);
        }

        #endregion Selected Screen Object

        #region Top Middle Display

        public ICollectionView ScreenObjectCollectionView { get; set; }

        private AbstractMainEditorVM mDetailsControl;

        public AbstractMainEditorVM DetailsControl
        {
            get => mDetailsControl;
            // The old editor's handlers are detached before the swap, so a replaced editor no
            // longer raises IsChanged or conflict handling here. Setting null just detaches, which
            // Dispose relies on.
            protected set
            {
                if (DetailsControl != null)
                {
                    DetailsControl.Changed -= OnDetailsControlChanged;
                    DetailsControl.ConflictingUpdate -= OnDetailsControlConflictingUpdate;
                }

                mDetailsControl = value;
                if (DetailsControl != null)
                {
                    DetailsControl.Changed += OnDetailsControlChanged;
                    DetailsControl.ConflictingUpdate += OnDetailsControlConflictingUpdate;
                }

                OnPropertyChanged(nameof(DetailsControl));
            }
        }

        #endregion Top Middle Display

        #region Show Deactivated

        private bool mShowDeactivated = false;

        public bool ShowDeactivated
        {
            get => mShowDeactivated;
            // Besides the filter, this flag switches the command set: New and Delete are off while
            // deactivated items are shown, and Restore is only on then.
            set
            {
                if (mShowDeactivated != value)
                {
                    mShowDeactivated = value;
                    OnPropertyChanged(nameof(ShowDeactivated));

                    // IsFiltered and the view refresh run on a background task, so they may lag
                    // the property notification.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                            FilterChanged();
                            OnShowDeactivatedChanged();
                        }
                    );
                }
            }
        }

        protected virtual void OnShowDeactivatedChanged()
        {
            BaseThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView);
        }

        public bool SupportsDeactivated { get; }
        public bool AllowToggleShowDeactivated { get; }

        #endregion Show Deactivated

        #region Filter Text Box

        private string mFilterText = string.Empty;

        public string FilterText
        {
            get => mFilterText;
            // There is no equality check, so setting the same text still rebuilds the term filter
            // and restarts the delay.
            set
            {
                mFilterText = value;
                OnPropertyChanged(nameof(FilterText));
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        MultiFilterUpdate();
                        FilterTextChanged(value);
                    }
                );
            }
        }

        /// <summary>
        /// Built lazily on the first filter text change and null until then; afterwards it is
        /// refreshed in place.
        /// </summary>
        protected MultiTermFilter mMultiFilter = null;

        private void MultiFilterUpdate()
        {
            if (mMultiFilter == null)
                mMultiFilter = new MultiTermFilter(mFilterText);
            else
                mMultiFilter.Refresh(mFilterText);
        }

        /// <summary>
        /// Used when text is set in code, for example by a hot link: the filter and view update at
        /// once instead of after the timer.
        /// </summary>
        protected void SetFilterTextWithoutDelay(string filterText)
        {
            mFilterText = filterText;
            OnPropertyChanged(nameof(FilterText));
            MultiFilterUpdate();
            OnFilterDelayTimerExpired();
        }

        #endregion

        #region Filter Drop Down

        public List<string> FilterDropDownChoices { get; }

        protected int mSelectedFilterChoiceIndex = 0;
        public int SelectedFilterChoiceIndex
        {
            get => mSelectedFilterChoiceIndex;
            // No equality check here either, so reselecting the same index still refreshes the
            // view.
            set
            {
                mSelectedFilterChoiceIndex = value;
                OnPropertyChanged(nameof(SelectedFilterChoiceIndex));
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    FilterChoiceIndexChanged(value);
                });

            }
        }

        #endregion

        #region Conditions and Restrictions

        #region Item State

        private bool mItemIsNew = false;
        public bool ItemIsNew
        {
            get => mItemIsNew;
            // True from a successful create-new until ExecuteClear. While it is true, the
            // selection handler ignores selections.
            protected set
            {
                if (mItemIsNew != value)
                {
                    mItemIsNew = value;
                    OnPropertyChanged(nameof(ItemIsNew));
                }
            }
        }

        private bool mIsChanged = false;
        public bool IsChanged
        {
            get => mIsChanged;
            // Each change refreshes every command's CanExecute, since save, clear, new and delete
            // depend on edit state.
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        private bool mIsFiltered = false;
        public bool IsFiltered
        {
            get => mIsFiltered;
            set
            {
                if (mIsFiltered != value)
                {
                    mIsFiltered = value;
                    OnPropertyChanged(nameof(IsFiltered));
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        private bool mFilterTextDisabled = false;
        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool FilterTextDisabled
        {
            get => mFilterTextDisabled;
            set
            {
                if (mFilterTextDisabled != value)
                {
                    mFilterTextDisabled = value;
                    OnPropertyChanged(nameof(FilterTextDisabled));
                }
            }
        }

        #endregion Item State

        #region Miscellaneous Conditions

        /// <summary>
        /// Volatile because ExecuteNew sets it on the command's thread and the background selection
        /// handler reads it. It is true only between ExecuteNew and OnCreateNewResult.
        /// </summary>
        protected volatile bool mCreatingNewItem = false;

        protected virtual void FilterChanged()
        {
            // Whitespace-only text does not count. With "  " and ShowDeactivated false, IsFiltered
            // is false.
            IsFiltered = !string.IsNullOrWhiteSpace(FilterText) || ShowDeactivated;
        }

        /// <summary>
        /// Both steps go through setters that start background filter updates.
        /// </summary>
        public virtual void ClearFilters()
        {
            ExecuteClearFilterText();
            ShowDeactivated = false;
        }

        protected ConditionLocations ConditionLocation_SelectedObjectChanged { get; }

        /// <summary>
        /// Runs the same save path as the Save command inside the display handler. Any handler
        /// result other than true, such as after a failure, yields false.
        /// </summary>
        public virtual bool SaveChanges()
        {
            return ExceptionHelper.ExceptionDisplayHandler<bool?>(ConditionLocation_ExecuteSave, mInfo, () =>
            {
                DetailsControl.GetUpdate(GetUpdateCallback);
                return true; //Return value required by generic exception handler
            }) == true;
        }

        public void ClearChanges()
        {
            ExecuteClear();
        }

        /// <summary>
        /// The single point where updates leave this class; save, delete and restore all pass
        /// through it.
        /// </summary>
        protected void SendUpdateToService(IGuiUpdaterManager update)
        {
            update.SendUpdateToService(mInfo);
        }

        protected bool mCanAddItem;
        protected bool mCanRemoveItem;

        #endregion Miscellaneous Conditions

        #region Command Can Execute

        #region Save

        /// <summary>
        /// True only when an editor exists and reports unsaved changes.
        /// </summary>
        private bool CanExecuteSaveClear()
        {
            return DetailsControl?.IsChanged == true;
        }

        protected ConditionLocations ConditionLocation_ExecuteSave { get; }

        /// <summary>
        /// The editor validates its data and then calls GetUpdateCallback with an update, or with
        /// null.
        /// </summary>
        private void ExecuteSave()
        {
            DetailsControl.GetUpdate(GetUpdateCallback);
        }

        /// <summary>
        /// Call this when the detailscontrol has posted/validated, but before sending to the service
        /// </summary>
        public virtual void GetUpdateCallback(IGuiUpdaterManager update)
        {
            // A null update means there is nothing to send, so the changed state is simply
            // cleared.
            if(update == null)
            {
                IsChanged = false;
                return;
            }

            //Final verification of update before send
            update.ValidateUpdate(mInfo);
            // Cleared before sending and set back if sending throws; the rethrow lets the
            // command's error handler report the failure.
            IsChanged = false; //we'll need to put these back if there's an exception
            try
            {
                SendUpdateToService(update);
            }
            catch (Exception)
            {
                IsChanged = true;
                throw;
            }

            var logInfo = new ToolControlDatabase.ChangeLogging.LogInfo(mInfo.DbConnectionString, -1, DateTime.UtcNow);
            // Runs only after a successful send, with a LogInfo stamped with the current UTC time.
            update.ManageUpdate(logInfo, mInfo.EventManager); //This the last spot we have access to the ids
        }

        #endregion Save

        #region Execute Clear

        /// <summary>
        /// ItemIsNew is cleared first so that selection handling resumes before the editor resets.
        /// </summary>
        private void ExecuteClear()
        {
            ItemIsNew = false;
            DetailsControl.ClearChanges();
            IsChanged = false;
        }

        #endregion Execute Clear

        #region New

        /// <summary>
        /// New requires an idle editor, the active (not deactivated) list, and the add permission
        /// read at construction.
        /// </summary>
        protected virtual bool CanExecuteNew()
        {
            return (DetailsControl != null && !DetailsControl.IsChanged && !ShowDeactivated && mCanAddItem);
        }

        /// <summary>
        /// The selected item's id is captured before the selection is cleared and passed to the
        /// editor. mCreatingNewItem is set before clearing, so the background handler triggered by
        /// the null selection returns without resetting the editor.
        /// </summary>
        private void ExecuteNew()
        {
            int? selectedItemId = (SelectedScreenObject as I_IdObject)?.Id;
            mCreatingNewItem = true;

            SelectedScreenObject = null;
            mCanRemoveItem = false;
            DetailsControl.CreateNewItem(OnCreateNewResult, selectedItemId);
        }

        /// <summary>
        /// Only a true result marks the item new and changed; the creating flag is cleared either
        /// way. After false, the selection stays null.
        /// </summary>
        protected virtual void OnCreateNewResult(bool result)
        {
            Log.Write($"Input: {nameof(result)} {result}");

            if (result == true)
            {
                ItemIsNew = true;
                IsChanged = true;
            }

            mCreatingNewItem = false;
        }

        #endregion New

        #region Delete

        protected virtual bool CanExecuteDelete()
        {
            return (DetailsControl != null
                 && !DetailsControl.IsChanged
                 && !ShowDeactivated
                 && SelectedScreenObject != null
                 && mCanRemoveItem);
        }

        protected ConditionLocations ConditionLocation_DeleteIfTrue { get; }

        /// <summary>
        /// The delete update is built before the confirmation opens, from the editor's state at
        /// that moment; a null DisplayName shows as empty text.
        /// </summary>
        private void ExecuteDelete()
        {
            IGuiUpdaterManager deleteUpdate = DetailsControl.GetUpdateForDeleteOrRestore(false);

            new DialogOverlayVM(string.Format(GUIStrings.DeleteConfirm, SelectedScreenObject?.DisplayName ?? ""), mInfo, x => DeleteIfTrue(x, deleteUpdate)).Launch();
        }

        /// <summary>
        /// On yes, the update is validated, the selection cleared and the update sent. If sending
        /// throws, the previous selection comes back, edits are dropped and the error is rethrown
        /// to the display handler. On no, edits are only dropped.
        /// </summary>
        protected virtual void DeleteIfTrue(bool answer, IGuiUpdaterManager update)
        {
            Log.Write($"Input: {nameof(answer)} {answer}");
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocation_DeleteIfTrue, mInfo, () =>
            {
                if (answer)
                {
                    update.ValidateUpdate(mInfo);

                    IScreenObject previousSelection = SelectedScreenObject;

                    SelectedScreenObject = null;
                    try
                    {
                        SendUpdateToService(update);
                    }
                    catch (Exception)
                    {
                        // Restoring the selection starts the background handler again, which
                        // reloads the editor for that item.
                        SelectedScreenObject = previousSelection;

                        DetailsControl.ClearChanges();
                        IsChanged = false;
                        throw;
                    }
                }
                else
                {
                    DetailsControl.ClearChanges();
                }

                IsChanged = false;
            });
        }

        #endregion Delete

        #region Restore

        /// <summary>
        /// Restore is offered only in the deactivated view, and unlike the other edit commands it
        /// does not check for unsaved changes.
        /// </summary>
        protected virtual bool CanExecuteRestore()
        {
            return (ShowDeactivated && SelectedScreenObject != null && mCanRemoveItem);
        }

        /// <summary>
        /// Sent straight away, with no confirmation and no ValidateUpdate call.
        /// </summary>
        private void ExecuteRestore()
        {
            SendUpdateToService(DetailsControl.GetUpdateForDeleteOrRestore(true));
        }

        #endregion Restore

        #region Import

        /// <summary>
        /// Import is off unless a subclass overrides both this and ExecuteImport.
        /// </summary>
        protected virtual bool CanExecuteImport()
        {
            return false;
        }

        protected virtual void ExecuteImport()
        {
        }

        #endregion

        #region ClearFilterText

        /// <summary>
        /// Whitespace counts here but not in FilterChanged. With "  ", the clear button is enabled
        /// while IsFiltered can still be false.
        /// </summary>
        protected virtual bool CanExecuteClearFilterText()
        {
            return (!string.IsNullOrEmpty(FilterText));
        }

        protected virtual void ExecuteClearFilterText()
        {
            // Null rather than empty; the string checks used on FilterText accept null.
            FilterText = null;
        }

        #endregion

        #region CanExecute System

        /// <summary>
        /// Shared gate for edit commands: false on a read-only tab or when no specific check is
        /// given, otherwise the specific check decides.
        /// </summary>
        private bool EditCommandCanExecute(Func<bool> specificCanExecute)
        {
            if (!mAllowEdits)
                return false;

            if (specificCanExecute == null)
                return false;

            return specificCanExecute();
        }

        #endregion CanExecute System

        #endregion Command Can Execute
        #endregion Conditions and Restrictions

        /// <summary>
        /// A second call is harmless: the timer is null-checked and DetailsControl is already null.
        /// The editor is detached through the setter before it is disposed, so its events cannot
        /// reach this manager during disposal.
        /// </summary>
        public virtual void Dispose()
        {
            mFilterDelayTimer?.Dispose();
            mFilterDelayTimer = null;

            if(DetailsControl != null)
            {
                AbstractMainEditorVM controlToDispose = DetailsControl;
                DetailsControl = null; //Clears mirroring events subscribed to
                controlToDispose.Dispose();
            }
        }
    }
}
