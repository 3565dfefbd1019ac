/*
 * Edits the list of user-defined fields for one target table. The constructor reads the user's
 * edit permission, builds a name-sorted view over the item collection and loads the fields at
 * once. Add, edit and delete only mark items locally through the name editor dialog. GetUpdate
 * later sends the marked items as one batch and first asks for confirmation when any are
 * deletions. An update event from elsewhere discards local edits and reloads.
 */
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using ToolControlGUI.Shared;
using Common;
using ToolControlDatabase.Getters;
using System.Data.Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlSystem.Enums;
using System;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlGUI.AdminClient;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;
using ToolControlDatabase;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfTableEditorVM : AbstractMainEditorVM
    {
        /// <summary>
        /// Supplied by the owner; together with IsChanged it decides whether to warn that an
        /// incoming update discards edits.
        /// </summary>
        private Func<bool> mParentIsChangedGetter;

        public string Title { get; }
        private readonly UserDefinedFieldTargets mTargetTable;
        /// <summary>
        /// Created lazily by RefreshDisplay and disposed in Dispose.
        /// </summary>
        private Throttler mRefreshThrottler;

        public UdfTableEditorVM(UserDefinedFieldTargets targetTable, IDisplayManagerInfo info, Func<bool> parentIsChangedGetter) : base(info, 0, true)
        {
            mTargetTable = targetTable;
            mParentIsChangedGetter = parentIsChangedGetter;
            Title = ToolControlSystem.LocalizedText.GUIStrings.UserDefinedFields + ": " + mTargetTable.GetUserFacingObjectTypeName();

            using (DbConnection conn = ToolControlDatabase.DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Permissions are read at the root location, and the entry at index 513 alone sets
                // CanEditInfo, which gates all three commands.
                CanEditInfo = new ProfileDb(conn).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID)[513];
            }

            // The collection and its default view are created on the UI thread so bindings can use
            // them; the view sorts by each item's Name property.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                CollectionItems = new ObservableCollectionRange<UserDefinedFieldEditDisplay>();
                UdfView = CollectionViewSource.GetDefaultView(CollectionItems);
                UdfView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            });

            // Requests an immediate load of this table's fields.
            RefreshDisplay(true);

            AddCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.CreateNewUserDefinedFieldButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => { return CommandCanExecute(); },
                ExecuteDelegate = (x) => { AddCommandExecute(); }
            };
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EditUserDefinedFieldButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => { return CommandCanExecute(); },
                ExecuteDelegate = (x) => { EditCommandExecute((UserDefinedFieldEditDisplay)x); }
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DeleteUserDefinedFieldButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => { return CommandCanExecute(); },
                ExecuteDelegate = (x) => { DeleteCommandExecute((UserDefinedFieldEditDisplay)x); }
            };

            // Handled on a background thread and held with a strong reference, so the Unsubscribe
            // in Dispose is needed to release this instance.
            Info.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;

            base.Dispose();
        }

        private void OnUserDefinedFieldUpdated(int updatedId)
        {
            // The warning appears only when both the owner and this editor have unsaved changes;
            // either way the local edits are dropped and the list is reloaded.
            if (mParentIsChangedGetter() && IsChanged)
            {
                MessageOverlayVM overlay = new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info);
                overlay.Launch();
            }
            ClearChanges();
        }

        public override void ClearChanges()
        {
            IsChanged = false;
            RefreshDisplay(true);
        }

        private void DeleteCommandExecute(UserDefinedFieldEditDisplay x)
        {
            // Deletion is only marked here; nothing is removed until GetUpdate sends the batch.
            x.IsDeleting = true;
            IsChanged = true;
        }

        private void EditCommandExecute(UserDefinedFieldEditDisplay x)
        {
            UdfNameEditorVM vm = new UdfNameEditorVM(Info, x, mTargetTable.GetUserFacingObjectTypeName(), OnEditCompletedCallback, CollectionItems.Select(ci => ci.Item).ToList());
            vm.Launch();
        }

        private void AddCommandExecute()
        {
            // New fields get negative placeholder IDs below every ID in the list, so several
            // unsaved fields never collide. With IDs {3, 5} the minimum is 3 and the new ID is -1;
            // with {-1, 4} the minimum is -1 and the new ID is -2; an empty list gives -1.
            int min = CollectionItems.Count > 0 ? CollectionItems.Min(ci => ci.ID) : 0;
            int newId = min < 0 ? min - 1 : -1;

            UdfNameEditorVM vm = new UdfNameEditorVM(Info, new UserDefinedFieldEditDisplay(mTargetTable, newId), mTargetTable.GetUserFacingObjectTypeName(), OnEditCompletedCallback, CollectionItems.Select(ci => ci.Item).ToList());
            vm.Launch();
        }

        private void OnEditCompletedCallback(UserDefinedFieldEditDisplay item)
        {
            // Null means the dialog was cancelled, so nothing is marked as changed.
            if (item == null)
                return;

            IsChanged = true;

            if (item.IsNew)
            {
                // A new field edited a second time comes back as the same object, so the Contains
                // check keeps it from being added twice.
                if (!CollectionItems.Contains(item))
                    CollectionItems.Add(item);
            }
            else
            {
                // Existing fields were edited in place; this flag puts them into the next update
                // batch.
                item.IsChanged = true;
            }
        }

        private bool CommandCanExecute()
        {
            return CanEditInfo;
        }

        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand AddCommand { get; }
        public bool CanEditInfo { get; }

        public ObservableCollectionRange<UserDefinedFieldEditDisplay> CollectionItems { get; private set; }
        public ICollectionView UdfView { get; private set; }

        private void RefreshDisplay(bool immediate = false)
        {
            if (mRefreshThrottler == null)
            {
                mRefreshThrottler = new Throttler(() =>
                {
                    List<WcfUserDefinedField> result;
                    using(DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        conn.Open();
                        result = new WcfUserDefinedFieldGetter(conn).FilterByTargetTable(mTargetTable);
                    }

                    var dataTypeConverter = TypeDescriptor.GetConverter(typeof(UserDefinedFieldDataTypes));

                    // Replaces the whole list, so any unsaved new, edited or deletion-marked items
                    // are lost; the callers also clear IsChanged.
                    CollectionItems.ClearAndAddRange(result.Select(i => new UserDefinedFieldEditDisplay(i, dataTypeConverter)).ToList());

                }, 5000);
            }
            mRefreshThrottler.RequestAction(immediate);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Items are read on the UI thread, where the collection is changed; GetUpdate also
            // sets each item's Delete flag from IsDeleting.
            List<WcfUserDefinedField> updates = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                return CollectionItems
                    .Where(i => i.IsNew || i.IsChanged || i.IsDeleting)
                    .Select(i => i.GetUpdate())
                    .ToList();
            });

            // Any deletion needs confirmation; if the user declines, DoUpdate and the callback
            // never run and the edits stay pending.
            if (updates.Any(u => u.Delete))
            {
                var message = GUIStrings.Warning.ToUpperInvariant() + "\n" + GUIStrings.UserDefinedFieldDeleteWarning1 + "\n" + GUIStrings.UserDefinedFieldDeleteWarning2 + "\n" + GUIStrings.CannotBeUndone + "\n" + GUIStrings.ContinueAnywayPrompt;
                var YesText = GUIStrings.Continue;
                var NoText = GUIStrings.Cancel;
                (new DialogOverlayVM(message, Info, (x) =>
                {
                    if (x)
                        DoUpdate();
                }, YesText, NoText)).Launch();
            }
            else
            {
                DoUpdate();
            }


            void DoUpdate()
            {
                // IsChanged is cleared before sending and set again if the update throws, so a
                // failed send keeps the edits marked; the callback runs only after success.
                IsChanged = false;

                try
                {
                    UserDefinedFieldGuiUpdates u = new UserDefinedFieldGuiUpdates(updates);
                    u.Execute(Info);
                }
                catch (Exception)
                {
                    this.IsChanged = true;

                    throw;
                }

                callback.Invoke(null);
            }
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Row wrapper for one field in the table editor. It holds the transfer item and the local new,
    /// edited and delete flags that decide whether the item goes into the update batch.
    /// </summary>
    public class UserDefinedFieldEditDisplay : NotifyPropertyChangedBase
    {
        private bool mIsDeleting;
        private bool mIsChanged;

        /// <summary>
        /// Wraps a field loaded from the database and shows its data type as localized text.
        /// </summary>
        public UserDefinedFieldEditDisplay(WcfUserDefinedField item, TypeConverter dataTypeStringConverter)
        {
            Item = item;
            DataType = dataTypeStringConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, item.DataType);
            IsNew = false;
            IsDeleting = false;
            IsChanged = false;
        }

        /// <summary>
        /// Builds an unsaved field with an empty name and no data type text; the type is chosen
        /// later in the name editor.
        /// </summary>
        public UserDefinedFieldEditDisplay(UserDefinedFieldTargets targetTable, int id)
        {
            Item = new WcfUserDefinedField
            {
                ID = id,
                TargetTable = targetTable,
                NameText = new WcfCustomText()
            };

            DataType = string.Empty;
            IsNew = true;
            IsDeleting = false;
            IsChanged = false;
        }

        /// <summary>
        /// Copies the delete mark onto the item and returns that same object, not a copy.
        /// </summary>
        public WcfUserDefinedField GetUpdate()
        {
            Item.Delete = this.IsDeleting;
            return Item;
        }

        public WcfUserDefinedField Item { get; }

        public int ID { get => Item.ID; }
        /// <summary>
        /// Reads the current name on each call, so a renamed item shows its new name on the next
        /// change notification.
        /// </summary>
        public string Name { get => Item.NameText.ToString(); }
        public string DataType { get; set; }
        public bool IsNew { get; }

        public bool IsDeleting
        {
            get => mIsDeleting;
            set
            {
                mIsDeleting = value;
                OnPropertyChanged(nameof(IsDeleting));
            }
        }

        public bool IsChanged
        {
            get => mIsChanged;
            set
            {
                mIsChanged = value;
                // An empty property name signals that every property changed, so the bound Name
                // and DataType refresh after an edit.
                OnPropertyChanged(string.Empty);
            }
        }
    }
}
