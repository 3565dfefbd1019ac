/*
 * Holds and edits the list of parent/child tool links shown for one selected master tool record;
 * subclasses decide how rows and visibility are loaded and how an accepted edit is stored.
 * ChangeSelection or CreateNew first applies the permission array, then RefreshDisplay reloads the
 * rows into mItems, which KitToolView sorts and filters for the grid. Adding a link runs a chain
 * of overlays: the master tool picker, OnMasterToolPicked validation, the link editor, then
 * OnKitTemplateToolEdited, which settles duplicates before passing the row to
 * CommitTemplateToolEdits. IsChanged tracks unsaved edits and raises Changed whenever it turns
 * true.
 */
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlDatabase.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public abstract class AbstractParentChildEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, IDisposable
    {
        /// <summary>
        /// Id of the record being shown, where -1 means none; links created through the add command
        /// use it as their parent id.
        /// </summary>
        protected int mSelectedId;
        /// <summary>
        /// Set only by ApplyPermissions and read by CanModifyKit, so all three commands stay
        /// disabled until a permission array granting KitEditorInfo arrives.
        /// </summary>
        private bool mCanEditInfo;

        /// <summary>
        /// Backing list for KitToolView; it is created on the UI thread in the constructor and
        /// replaced in bulk by UpdateItemsList.
        /// </summary>
        protected ObservableCollectionRange<MasterKitToolDisplay> mItems;
        private MasterKitToolDisplay mSelectedItem;
        private bool mShow;
        /// <summary>
        /// Protected so subclasses can set these values while refreshing without touching
        /// IsChanged, which only the public setters raise.
        /// </summary>
        protected bool mRecordChildEvents;
        protected bool mStatusOnTemplateMismatch;
        private bool mIsChanged;

        public event Action Changed;
        public event Action ConflictingUpdate;
        /// <summary>
        /// Subclass hook that decides, for a real id, whether the panel is visible; it is called on
        /// the connection that RefreshDisplay opens.
        /// </summary>
        protected abstract bool GetShow(DbConnection dbConnection, int id);
        /// <summary>
        /// Subclass hook that returns the rows for a real id; RefreshDisplay runs ToList on the
        /// result before the connection closes, so a lazy query finishes while the connection is
        /// still open.
        /// </summary>
        protected abstract IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id);

        public ICommand AddKitToolCommand { get; }
        public ICommand EditKitToolCommand { get; }
        public ICommand RemoveKitToolCommand { get; }

        public MasterKitToolDisplay SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public bool Show
        {
            get
            {
                return mShow;
            }
            private set
            {
                if (mShow != value)
                {
                    mShow = value;
                    OnPropertyChanged("Show");
                }
            }
        }

        public bool RecordChildEvents
        {
            get { return mRecordChildEvents; }
            set
            {
                if (mRecordChildEvents != value)
                {
                    mRecordChildEvents = value;
                    OnPropertyChanged("RecordChildEvents");
                    IsChanged = true;
                }
            }
        }

        public bool StatusOnTemplateMismatch
        {
            get { return mStatusOnTemplateMismatch; }
            set
            {
                if (mStatusOnTemplateMismatch != value)
                {
                    mStatusOnTemplateMismatch = value;
                    OnPropertyChanged("StatusOnTemplateMismatch");
                    IsChanged = true;
                }
            }
        }

        public bool IsParent { get; }

        /// <summary>
        /// Changed fires only on a transition to true, so repeated edits raise it once, until
        /// something such as ChangeSelection resets the flag to false.
        /// </summary>
        public bool IsChanged
        {
            get { return mIsChanged; }
            protected set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged("IsChanged");
                    if(mIsChanged)
                        Changed?.Invoke();
                }
            }
        }

        public ICollectionView KitToolView { get; private set; }

        /// <summary>
        /// isParent is only stored in IsParent; the logic in this class does not branch on it.
        /// </summary>
        protected AbstractParentChildEditorVM(IDisplayManagerInfo info, bool isParent = false)
            : base(info)
        {
            IsParent = isParent;
            IsChanged = false;

            // The collection and its default view are built on the UI thread because a WPF
            // collection view belongs to the dispatcher that creates it. Rows are sorted by part
            // number, then by location name, and pass through the base class FilterPredicate.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate
            {
                mItems = new ObservableCollectionRange<MasterKitToolDisplay>();
                KitToolView = CollectionViewSource.GetDefaultView(mItems);
                KitToolView.SortDescriptions.Add(new SortDescription("MasterTool.PartNumber", ListSortDirection.Ascending));
                KitToolView.SortDescriptions.Add(new SortDescription("LocationGeneric.DisplayName", ListSortDirection.Ascending));
                KitToolView.Filter = FilterPredicate;
            });

            // The subscription runs on a background thread and keeps a strong reference to this
            // object, so Dispose must unsubscribe or the event aggregator keeps the object
            // reachable.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdate, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);

            // All three commands use CanModifyKit as their enable rule; edit receives the row as
            // its command parameter, while remove acts on the view's current item.
            AddKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitEditor_AddCmd, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => CanModifyKit(),
                ExecuteDelegate = delegate { AddKitToolCommandExecute(); }
            };

            EditKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitEditor_EditCmd, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = delegate (object x) { return CanModifyKit(); },
                ExecuteDelegate = delegate (object x) { EditKitToolCommandExecute((MasterKitToolDisplay)x); }
            };

            RemoveKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.KitEditor_RemoveCmd, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => CanModifyKit(),
                ExecuteDelegate = delegate { RemoveKitToolCommandExecute(); }
            };
        }

        /// <summary>
        /// Subclasses can change the edit rule; by default it is just the KitEditorInfo permission.
        /// </summary>
        protected virtual bool CanModifyKit()
        {
            return mCanEditInfo;
        }

        private void AddKitToolCommandExecute()
        {
            new ScreenManagerOverlayVM(GUIStrings.NewItemTypeSelectPrompt, new MasterToolsManager(mInfo, true), null,
                OnMasterToolPicked, mInfo).Launch();
        }

        private void OnMasterToolPicked(IScreenObject selectedObject)
        {
            // Anything other than a master tool, including a null pick, ends the add silently.
            if (!(selectedObject is WcfMasterTool masterTool))
            {
                return;
            }

            // A tool whose issue behavior does not allow it to be a child is rejected with a
            // validation exception that carries the parent id, child id and behavior, and no
            // editor opens.
            if (!masterTool.IssueBehavior.ValidToolChild())
            {
                throw new ToolControlValidationException(
                                                        ConditionLocations.CabinetEditor_ToolChild_InvalidMasterTool,
                                                        new List<ValidationError>
                                                        {
                                                            WcfToolsParentChildValidator
                                                                .CreateIssueBehaviorValidationError(
                                                                                                    mSelectedId,
                                                                                                    masterTool.Id,
                                                                                                    masterTool.IssueBehavior)
                                                        });
            }

            // The new link takes the current record as parent and the picked tool as child, with
            // no location yet; the editor returns it to OnKitTemplateToolEdited.
            new KitTemplateToolOverlayVM(mInfo, new MasterKitToolDisplay(mSelectedId, masterTool.Id, masterTool, null, mInfo.DbConnectionString), OnKitTemplateToolEdited).Launch();
        }

        /// <summary>
        /// Shared completion handler for both add and edit; a null argument ends it with no change.
        /// </summary>
        private void OnKitTemplateToolEdited(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            if (kitTemplateToolDisplay == null)
            {
                return;
            }

            // The reference check skips the edited row itself, so saving an existing row does not
            // count as a duplicate of itself. Any other row whose link is not unique against it
            // triggers the replace prompt.
            MasterKitToolDisplay notUniqueItem = mItems.FirstOrDefault(i => i != kitTemplateToolDisplay &&
                                                        !i.KitTool.IsUnique(kitTemplateToolDisplay.KitTool));
            if (notUniqueItem != null)
            {
                new DialogOverlayVM(GUIStrings.KitTemplateTool + ": " + GUIStrings.AlreadyExists, mInfo, delegate (bool ans)
                {
                    if (ans)
                    {
                        // On Replace, the clashing row is removed before the commit so the list
                        // never holds both; on Cancel, nothing is removed or committed.
                        mItems.Remove(notUniqueItem);
                        CommitTemplateToolEdits(kitTemplateToolDisplay);
                    }
                }, GUIStrings.Replace, GUIStrings.Cancel).Launch();
            }
            else
            {
                CommitTemplateToolEdits(kitTemplateToolDisplay);
            }
        }

        /// <summary>
        /// Hook for storing an accepted row; the base does nothing. Nothing else in this class adds
        /// the row to mItems or sets IsChanged after an add or edit, so that work is left to
        /// overrides.
        /// </summary>
        protected virtual void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
        { }

        private void EditKitToolCommandExecute(MasterKitToolDisplay kitTemplateToolDisplay)
        {
            new KitTemplateToolOverlayVM(mInfo, kitTemplateToolDisplay, OnKitTemplateToolEdited).Launch();
        }

        private void RemoveKitToolCommandExecute()
        {
            new DialogOverlayVM(GUIStrings.AreYouSureRemoveSelectedItem, mInfo, DeleteIfTrue).Launch();
        }

        /// <summary>
        /// Removes KitToolView.CurrentItem rather than SelectedItem and marks the editor changed; a
        /// No answer does nothing beyond the log line.
        /// </summary>
        private void DeleteIfTrue(bool answer)
        {
            Log.Write($@"Input: answer {answer}");
            if (answer)
            {
                MasterKitToolDisplay item = (MasterKitToolDisplay)KitToolView.CurrentItem;
                mItems.Remove(item);
                IsChanged = true;
            }
        }

        private void OnMasterToolUpdate(List<int> masterToolIdList)
        {
        }

        /// <summary>
        /// A null array means no edit rights; otherwise the flag at the KitEditorInfo index
        /// decides.
        /// </summary>
        private void ApplyPermissions(bool[] permissions)
        {
            mCanEditInfo = permissions != null && permissions[(int)Permissions.KitEditorInfo];
        }

        /// <summary>
        /// -1 is the marker for no record: the panel hides and empties without touching the
        /// database. Otherwise one connection serves GetShow, the row load and the subclass extra
        /// step, in that order, and is disposed afterwards.
        /// </summary>
        private void RefreshDisplay(int masterToolId)
        {
            mSelectedId = masterToolId;
            if (mSelectedId == -1)
            {
                Show = false;
                UpdateItemsList(new List<MasterKitToolDisplay>());
            }
            else
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    Show = GetShow(dbConnection, mSelectedId);
                    UpdateItemsList(GetMasterKitToolDisplay(dbConnection, mSelectedId).ToList());
                    RefreshDisplaySpecialHandling(dbConnection);
                }
            }
        }

        /// <summary>
        /// Runs after the rows are loaded, on the connection that is still open, so subclasses can
        /// read extra values in the same session.
        /// </summary>
        protected virtual void RefreshDisplaySpecialHandling(DbConnection dbConnection) { }

        /// <summary>
        /// Replaces the whole list in one call, then raises a change for KitToolView so bindings
        /// re-read the view.
        /// </summary>
        private void UpdateItemsList(List<MasterKitToolDisplay> items)
        {
            mItems.ClearAndAddRange(items);
            OnPropertyChanged("KitToolView");
        }

        /// <summary>
        /// Resetting IsChanged after the refresh means values set during loading never count as
        /// unsaved edits.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            ApplyPermissions(permissions);
            RefreshDisplay(id);
            IsChanged = false;
        }

        /// <summary>
        /// A new record starts empty and hidden and is flagged as changed at once, which raises
        /// Changed if the flag was false.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            ApplyPermissions(permissions);
            RefreshDisplay(-1);
            IsChanged = true;
        }

        /// <summary>
        /// Unsubscribing first releases the strong subscription taken in the constructor, before
        /// the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdate);
            base.Dispose();
        }

        /// <summary>
        /// Re-applies the filter and sort on the UI thread when the base class reports a filter
        /// change.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(KitToolView, true, null);
        }
    }
}
