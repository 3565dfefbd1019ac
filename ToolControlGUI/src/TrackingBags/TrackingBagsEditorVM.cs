/*
 * View model for the tracking bag list and its commands. On construction it resolves a tool
 * display cache, reads the auto-create setting, builds the commands and loads the bag list from
 * the service. Every add or delete goes to the service through TrackingBagGuiUpdater and then
 * reloads the whole list into a new collection view. Edit opens a read-only list of the tools and
 * personal tools tied to a bag. As overlay content, it can always finish and cannot be cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using BaseThreadHelper = ToolControlSystem.BaseThreadHelper;

namespace ToolControlGUI.TrackingBags
{
    public class TrackingBagsEditorVM : AbstractFilteredDataGridColumns, IStandardOverlayContent, IDisposable
    {
        /// <summary>
        /// Can stay null when no cache is passed and there is no connection string. EditCommand is
        /// disabled in that case.
        /// </summary>
        private readonly ToolDisplayCache mToolDisplayCache;
        private bool mAutoCreateAllowed;
        private CollectionViewSource mTrackingBagsCollection;
        private List<WcfTrackingBag> mTrackingBags;

        public bool CanEditInfo { get; }
        public event Action UpdateInfoRequested;

        public TrackingBagsEditorVM(IDisplayManagerInfo info, bool canEdit, WcfServiceParameters parameters = null, ToolDisplayCache toolDisplayCache = null, bool launchInOverlay = false)
            : base(info)
        {
            CanEditInfo = canEdit;

            if (toolDisplayCache != null)
            {
                mToolDisplayCache = toolDisplayCache;
            }
            else if (info.DbConnectionString != null)
            {
                using (var con = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    con.Open();
                    // A cache passed in is preferred over building one from the database.
                    mToolDisplayCache = new ToolDisplayCache(con, info.UserDefinedFieldCache);
                }
            }

            if (parameters == null)
            {
                parameters = new ServiceInterface.DbSyncer(info).StreamParameters();
            }
            // TrackingBagsAutoCreate is nullable, so it must hold a value here or .Value throws.
            mAutoCreateAllowed = parameters.TrackingBagsAutoCreate.Value;

            AddCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Invalid_TrackingBagsEditorVM_AddCommand)
            {
                CanExecuteDelegate = x => AddCommandCanExecute(),
                ExecuteDelegate = x => AddCommandExecute()
            };
            DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Invalid_TrackingBagsEditorVM_DeleteCommand)
            {
                CanExecuteDelegate = x => DeleteCommandCanExecute(),
                ExecuteDelegate = x => DeleteCommandExecute((WcfTrackingBag)x)
            };
            EditCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Invalid_TrackingBagsEditorVM_EditCommand)
            {
                CanExecuteDelegate = x => mToolDisplayCache != null,
                ExecuteDelegate = x => EditCommandExecute((WcfTrackingBag)x)
            };

            // The commands are created before the first load, so they exist when the view binds to
            // them.
            UpdateCollectionView();

            if (launchInOverlay)
            {
                new StandardOverlayVM(info, GUIStrings.TrackingBags, this).Launch();
            }
        }

        #region Access
        /// <summary>
        /// Setting the same value does nothing. A different value goes to the service first, and
        /// the field changes only after that succeeds.
        /// </summary>
        public bool AutoCreateAllowed
        {
            get { return mAutoCreateAllowed; }
            set
            {
                if (mAutoCreateAllowed != value)
                {
                    AutoCreateAllowedUpdate(value);
                }
            }
        }

        private void AutoCreateAllowedUpdate(bool update)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                try
                {
                    var updates = new ToolControlSystem.Wcf.WcfServiceParameters
                    {
                        TrackingBagsAutoCreate = update
                    };

                    var manager = new Parameters.ServiceParameterGuiUpdater(updates, null);
                    manager.SendUpdateToService(mInfo);

                    // Reached only if the service update did not throw. A failed send leaves the
                    // old value in place.
                    mAutoCreateAllowed = update;

                }
                finally
                {
                    // Raised in finally even on failure, so a bound control reads the value back
                    // and shows the unchanged setting again.
                    OnPropertyChanged(() => AutoCreateAllowed);
                }

            }, ConditionLocations.Invalid_TrackingBagsEditorVM_AllowedUpdate);
        }
        #endregion

        #region View
        public ICollectionView TrackingBagsView { get; private set; }

        private void UpdateCollectionView()
        {
            // The list is fetched on the calling thread. Only the view construction is moved to
            // the UI thread.
            mTrackingBags = new ServiceInterface.DbSyncer(mInfo).StreamTrackingBags();

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // A new CollectionViewSource is made on each reload. The filter must be reattached
                // and the property change raised so the bound grid switches to the new view.
                mTrackingBagsCollection = new CollectionViewSource {Source = mTrackingBags};
                TrackingBagsView = mTrackingBagsCollection.View;
                TrackingBagsView.Filter = FilterPredicate;
                OnPropertyChanged(() => TrackingBagsView);
            });
        }
        #endregion

        #region Filter
        protected override void OnFilterRefresh()
        {
            // Re-applies FilterPredicate to the current view on the UI thread.
            BaseThreadHelper.RefreshOnUIThread(TrackingBagsView);
        }
        #endregion

        #region AddCommand
        public ICommand AddCommand { get; }

        private bool AddCommandCanExecute()
        {
            return CanEditInfo;
        }

        private void AddCommandExecute()
        {
            new UserScanRequestVM(GUIStrings.TagScanPrompt, OnAddTagScanned, mInfo).Launch();
        }

        private void OnAddTagScanned(string tag)
        {
            // A null tag ends the scan silently, while an empty or whitespace tag is reported as a
            // blank-field validation error.
            if (tag == null)
            {
                return;
            }

            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (string.IsNullOrWhiteSpace(tag))
                {
                    throw new ToolControlValidationException(ConditionLocations.Invalid_TrackingBagsEditorVM_AddTagScanned, new List<ValidationError>{new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Tag)});
                }

                // false asks the service to add the bag with this tag, not delete it.
                var theItem = new TrackingBagGuiUpdater(tag, false);
                theItem.SendUpdateToService(mInfo);

                // The whole list is reloaded from the service so the new bag appears with its
                // service-assigned data.
                UpdateCollectionView();

            }, ConditionLocations.Invalid_TrackingBagsEditorVM_AddTagScanned);
        }
        #endregion

        #region DeleteCommand
        public ICommand DeleteCommand { get; }

        private bool DeleteCommandCanExecute()
        {
            return CanEditInfo;
        }

        private void DeleteCommandExecute(WcfTrackingBag item)
        {
            if (item == null)
            {
                return;
            }

            // The bag is deleted by its tag, not its id, and the list is reloaded afterward.
            new TrackingBagGuiUpdater(item.Tag, true).SendUpdateToService(mInfo);

            UpdateCollectionView();
        }
        #endregion

        #region EditCommand

        public ICommand EditCommand { get; }

        /// <summary>
        /// Runs behind a please-wait overlay. The service interface must also implement
        /// IDropOffDeviceService, or the casts below throw.
        /// </summary>
        private void EditCommandExecute(WcfTrackingBag bag)
        {
            new PleaseWaitVM(() =>
            {
                var tools = new List<IToolDisplay>();

                ServiceInterface.ServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.Invalid_TrackingBagsEditorVM_EditCommand, () =>
                {
                    // Both the regular tools and the personal tools linked to the bag's id are
                    // turned into displays that share mToolDisplayCache, then gathered into one
                    // list.
                    tools.AddRange(((IDropOffDeviceService)mInfo.ServiceInterface).GetToolsByTrackingId(bag.Id)
                        .Select(t => ToolDisplayFactory.CreateDropOffToolDisplay(t, mToolDisplayCache)));

                    tools.AddRange(((IDropOffDeviceService) mInfo.ServiceInterface).PersonalToolsGetByTrackingId(bag.Id)
                        .Select(pt => new PersonalTools.DropOffPersonalTool(pt, mToolDisplayCache)));
                });

                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.Invalid_TrackingBagsEditorVM_EditCommand, mInfo,
                    () => new Tools.ToolDisplayListVM(tools, mInfo, GUIStrings.TrackingBag + " (" + bag.Tag + "): " + GUIStrings.Tools));
            }, GUIStrings.Downloading, mInfo, ConditionLocations.Invalid_TrackingBagsEditorVM_EditCommand).Launch();
        }
        #endregion

        #region IStandardOverlay
        /// <summary>
        /// As overlay content, finishing is always allowed and cancelling is not. Both request
        /// methods accept immediately.
        /// </summary>
        public bool CanFinish => true;

        public bool FinishRequest()
        {
            return true;
        }

        public bool CanCancel => false;

        public bool CancelRequest()
        {
            return true;
        }
        #endregion
    }
}
