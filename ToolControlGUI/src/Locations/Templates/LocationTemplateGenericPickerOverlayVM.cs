using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Picks the secondary location of a work location built from a template: one button per
    /// active location generic of the template, handed back with its work order flag. Where the
    /// work location's config takes work orders, a scan is taken as the work order instead. Cancel
    /// hands null to the generic callback.
    /// </summary>
    public class LocationTemplateGenericPickerOverlayVM : AbstractStandardDeviceOverlayVM, IGenericButtonSelector
    {
        private readonly Action<WcfTemplateGenericJunction?> mGenericCallback;
        private readonly Action<string> mWorkOrderCallback;
        private readonly bool mWorkOrderEntryEnabled;
        private readonly Dictionary<int, WcfTemplateGenericJunction> mJunctions = new Dictionary<int, WcfTemplateGenericJunction>();
        private string mErrorDisplayMessage;

        public LocationTemplateGenericPickerOverlayVM(IDisplayManagerInfo info, int workLocationId, string promptText, Action<WcfTemplateGenericJunction?> genericCallback, Action<string> workOrderCallback, bool speakPrompt = false, int inactivityTimeoutSecs = 0)
            : base(promptText, info, HelpMenuKey.Undefined, false, inactivityTimeoutSecs, speakPrompt)
        {
            PromptText = promptText;
            mGenericCallback = genericCallback;
            mWorkOrderCallback = workOrderCallback;

            var (numRows, numCols) = info.GuiType.GetGenericSelectorButtonsNumRowsAndColumns();
            NumButtonRows = numRows;
            NumButtonCols = numCols;

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.WorkLocationSelect, HandlerType.DisplayOverlay_Background, false)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SelectCommandExecute(x)
            };
            // The generics of a template are one level: there is nothing to go up or home to.
            UpCommand = new SimpleCommand { CanExecuteDelegate = x => false };
            HomeCommand = new SimpleCommand { CanExecuteDelegate = x => false };

            var generics = new List<IScreenObject>();
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                WcfLocation workLocation = new WcfLocationGetter(conn).GetByPrimaryKey(workLocationId);
                mWorkOrderEntryEnabled = new WcfConfigGetter(conn).GetAppliedConfigForLocationId(workLocationId)?.WorkOrderEntryEnabled ?? false;
                if (workLocation?.TemplateId != null)
                {
                    var genericDb = new LocationGenericDb(conn);
                    foreach (WcfTemplateGenericJunction junction in new LocationTemplateDb(conn).GetJunctions(workLocation.TemplateId.Value))
                    {
                        WcfLocationGeneric generic = genericDb.GetById(junction.GenericId);
                        if (generic != null && !generic.Deactivated)
                        {
                            mJunctions[generic.Id] = junction;
                            generics.Add(generic);
                        }
                    }
                }
            }
            Choices.ClearAndAddRange(generics.OrderBy(g => g.DisplayName).ToList());
        }

        public string PromptText { get; }

        public ObservableCollectionRange<IScreenObject> Choices { get; } = new ObservableCollectionRange<IScreenObject>();

        public ICommand SelectCommand { get; }

        public ICommand UpCommand { get; }

        public ICommand HomeCommand { get; }

        public string OverrideChoicesText => Choices.Count == 0 ? ToolControlSystem.LocalizedText.GUIStrings.ScanWorkOrder : null;

        public string ErrorDisplayMessage
        {
            get => mErrorDisplayMessage;
            set
            {
                mErrorDisplayMessage = value;
                OnPropertyChanged(nameof(ErrorDisplayMessage));
            }
        }

        public int NumButtonRows { get; }

        public int NumButtonCols { get; }

        public override void Activate()
        {
            if (mWorkOrderEntryEnabled)
            {
                Info.EventManager.GetEvent<UserScanClearDataEvent>().Publish(null);
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnScanEvent, ThreadOption.BackgroundThread, true);
            }
            base.Activate();
        }

        private void OnScanEvent(UserScanData scan)
        {
            Log.Write($"User input: {scan.ScanValue} from {scan.ScanSource}");
            if (scan.IsValidWorkOrderScan(Info))
            {
                Finish(() => mWorkOrderCallback?.Invoke(scan.ScanValue));
            }
        }

        private void SelectCommandExecute(object obj)
        {
            var generic = (WcfLocationGeneric)obj;
            Log.Write($"User input: {generic.DisplayName}");
            WcfTemplateGenericJunction junction = mJunctions[generic.Id];
            Finish(() => mGenericCallback?.Invoke(junction));
        }

        protected override void CancelCommandExecute()
        {
            Finish(() => mGenericCallback?.Invoke(null));
        }

        /// <summary>
        /// Closes before the callback, which may launch the next overlay at once.
        /// </summary>
        private void Finish(Action callback)
        {
            OnFinished();
            callback?.Invoke();
        }

        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnScanEvent);
            base.OnFinished();
        }
    }
}
