/*
 * Provides the shared editor logic for views that edit the service parameters record. It loads the
 * current values from the database, tracks whether the user changed them, and hands edits back as
 * an updater. The constructor checks edit permission at the root location and subscribes to
 * parameter update events, and Dispose drops that subscription. When an update arrives,
 * RefreshFromUpdate reloads through ClearChanges and RefreshDisplay unless the user has edits the
 * subclass wants to keep. Subclasses supply the permission, the reload policy, how to show loaded
 * parameters and how to build the update from their fields.
 */
using System;
using System.Linq;
using ToolControlDatabase;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlOperations.EventLog;
using Microsoft.Practices.Composite.Presentation.Events;

namespace ToolControlGUI.Parameters
{
    public abstract class AbstractServiceParametersEditorVM : AdminClient.AbstractMainEditorVM
    {
        private bool mCanEditInfo;
        /// <summary>
        /// Reports whether the parent view holds unsaved changes; it is checked together with this
        /// view's own IsChanged before an update may overwrite anything.
        /// </summary>
        private readonly Func<bool> mGetParentIsChangedCallback;

        /// <summary>
        /// Read from the base constructor, before any subclass fields are set, so overrides must
        /// not depend on subclass state.
        /// </summary>
        protected abstract Permissions CanEditPermission { get; }

        protected abstract bool DiscardUserEditsOnUpdate { get; }
        protected abstract void RefreshDisplay(WcfServiceParameters serviceParams);
        protected abstract WcfServiceParameters GetUpdate();
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set { mCanEditInfo = value; OnPropertyChanged(); }
        }

        protected AbstractServiceParametersEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info)
        {
            mGetParentIsChangedCallback = isChangedCallback;

            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Edit rights are checked once, at the root location, and are not refreshed
                // afterwards.
                CanEditInfo = new LocationTreeDb(conn).PermissionCheck(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID, CanEditPermission);
            }

            // The final true keeps a strong reference to this view model, so the subscription
            // lives until Dispose unsubscribes it; handlers run on a background thread.
            Info.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnSettingsUpdate, ThreadOption.BackgroundThread, true);
        }
        public override void Dispose()
        {
            Info.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnSettingsUpdate);
            base.Dispose();
        }

        protected virtual void OnSettingsUpdate(WcfServiceParameters update)
        {
            RefreshFromUpdate();
        }

        private void RefreshFromUpdate()
        {
            // nothing from this view was changed, update from database and discard update
            if (!mGetParentIsChangedCallback() || !IsChanged)
            {
                ClearChanges();
                return;
            }

            // something changed in this view, confirm overwrite from database if disallowed
            if (DiscardUserEditsOnUpdate)
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                ClearChanges();
            }
            // else keep the user edits and the parent view will not update
        }

        public override void ClearChanges()
        {
            // Reverting means reloading from the database, not restoring a local snapshot.
            RefreshDisplay();
        }

        protected void RefreshDisplay()
        {
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                RefreshDisplay(new ServiceParametersDb(conn).GetServiceParameters());
            }
            // Reset only after the subclass has shown the loaded values, so any change flag raised
            // while loading is cleared.
            IsChanged = false;
            // An empty property name tells WPF bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Wraps the subclass's parameter object in a ServiceParameterGuiUpdater and passes it
        /// straight to the callback.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        { callback(new ServiceParameterGuiUpdater(GetUpdate())); }

        /// <summary>
        /// The parameters are one object that is edited in place: nothing is created, deleted or
        /// restored, and no selection moves to a location.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }
    }
}
