using System;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlGUI.Tools.ToolMaintenances;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The tool shown in a tool overlay and everything of it that may change there: its info, its
    /// statuses (<see cref="StatusChange"/>) and its maintenances. The changes stay on the selected
    /// tool display until <see cref="ExecuteChangeUpdater"/> saves them, or until the session that
    /// holds the tool commits them.
    /// </summary>
    public class ToolChangeVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly WcfEmployee mSessionEmployee;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly bool mCanEditInfo;
        private readonly bool mCanEditStatus;

        private ToolDisplay mSelectedToolDisplay;
        private WcfDefaultTool mDefaultTool;
        private int mSelectedTabIndex;

        /// <summary>
        /// Editor for a tool of a session: the info is read only, and the statuses may change only
        /// when the session commits them (hasSessionStatusCommit).
        /// </summary>
        public ToolChangeVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly = false, bool hasSessionStatusCommit = false, bool initiallySelectStatusTab = false)
            : this(info, sessionEmployee, false, hasSessionStatusCommit, statusEditOnly, initiallySelectStatusTab)
        {
        }

        /// <summary>
        /// statusEditOnly leaves only the statuses editable, whatever canEditInfo says; the status
        /// tab opens first when initiallySelectStatusTab is set.
        /// </summary>
        public ToolChangeVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool canEditInfo, bool canEditStatus, bool statusEditOnly, bool initiallySelectStatusTab)
        {
            mInfo = info;
            mSessionEmployee = sessionEmployee;
            mCanEditInfo = canEditInfo && !statusEditOnly;
            mCanEditStatus = canEditStatus;
            StatusEditOnly = statusEditOnly;
            mSelectedTabIndex = initiallySelectStatusTab ? StatusTabIndex : 0;

            using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                mToolDisplayCache = new ToolDisplayCache(connection, info.UserDefinedFieldCache);
            }

            IdCard = new ToolIdCardVM(info);
            StatusChange = new ToolChangeStatusVM(info, mToolDisplayCache, IdCard);

            MaintenanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeManager, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanEditInfo && x is ToolMaintenanceDisplay,
                ExecuteDelegate = x => new ToolMaintenanceOverlayVM(mInfo, (ToolMaintenanceDisplay)x).Launch()
            };

            ColorTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeManager, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => ColorTagCommandExecute()
            };

            IssuedToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolChangeManager, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CanEditInfo && SelectedToolDisplay.IssuedTool != null,
                ExecuteDelegate = x => new IssuedToolEditVM(mInfo, SelectedToolDisplay).Launch()
            };
        }

        /// <summary>
        /// Index of the status tab in the tool overlay's tabs (info, statuses, maintenances).
        /// </summary>
        public const int StatusTabIndex = 1;

        public ToolIdCardVM IdCard { get; }

        public ToolChangeStatusVM StatusChange { get; }

        public bool StatusEditOnly { get; }

        public ToolDisplay SelectedToolDisplay
        {
            get { return mSelectedToolDisplay; }
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// The default tool of a tool being added: the values its master tool gives new tools.
        /// </summary>
        public WcfDefaultTool DefaultTool
        {
            get { return mDefaultTool; }
            private set
            {
                mDefaultTool = value;
                OnPropertyChanged(nameof(DefaultTool));
            }
        }

        public bool CanEditInfo => mCanEditInfo && SelectedToolDisplay != null;

        public int SelectedTabIndex
        {
            get { return mSelectedTabIndex; }
            set
            {
                mSelectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Opens the maintenance overlay for the tool maintenance given as parameter.
        /// </summary>
        public ICommand MaintenanceCommand { get; }

        /// <summary>
        /// Opens the colour tag editor; a tag it accepts becomes the tool's.
        /// </summary>
        public ICommand ColorTagCommand { get; }

        /// <summary>
        /// Opens the editor of the tool's issue (to whom, when, where); its changes stay on the tool.
        /// </summary>
        public ICommand IssuedToolCommand { get; }

        private void ColorTagCommandExecute()
        {
            var tool = SelectedToolDisplay;
            new ColorTagEditOverlayVM(mInfo, tool.Id, colorTag =>
            {
                if (colorTag != null)
                {
                    tool.ToolInfo.ColorTag = colorTag;
                }
            }).Launch();
        }

        /// <summary>
        /// Shows the given tool. The statuses may change only when this editor may change them, and
        /// then as far as the session employee's permissions at the tool's home location allow.
        /// </summary>
        public void SelectedToolChanged(ToolDisplay tool, WcfDefaultTool defaultTool = null)
        {
            bool[] permissions = null;
            if (mCanEditStatus)
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    permissions = new ProfileDb(connection).GetEmployeeCombinedPermissions(mSessionEmployee.Id, tool.ToolInfo.HomeLocationID);
                }
            }

            SelectedToolDisplay = tool;
            DefaultTool = defaultTool;
            StatusChange.ChangeTool(tool, permissions);
            StatusChange.CreateViews();
            IdCard.ChangeSelection(tool.MasterTool, tool.HomeLocationPath);
        }

        /// <summary>
        /// Called whenever the selected tool reports a change.
        /// </summary>
        public void Refresh()
        {
            StatusChange.Refresh();
            OnPropertyChanged(nameof(SelectedToolDisplay));
        }

        /// <summary>
        /// Saves the changes of the selected tool: in this device's own database when the tool's
        /// device is this device, otherwise through the service.
        /// </summary>
        public void ExecuteChangeUpdater(WcfToolChangeUpdate update)
        {
            int? localLocationId;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                localLocationId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
            }

            Log.Write("Saving changes of tool " + update.Id);
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, update, SelectedToolDisplay.ToolInfo.DeviceLocationID, localLocationId);
        }

        /// <summary>
        /// The tool display belongs to whoever handed it in; the editor only lets go of it.
        /// </summary>
        public void Dispose()
        {
            SelectedToolDisplay = null;
        }
    }
}
