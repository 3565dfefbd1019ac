/*
 * Steps through a list of tools one at a time in an overlay so the user can change each tool's
 * status. One ToolChangeStatusVM and one ToolIdCardVM are reused for every tool. CurrentToolNumber
 * is 1-based, and ChangeSelectedTool points both views at mTools[CurrentToolNumber - 1], reloads
 * the user's permissions for that tool's home location and hooks a refresh callback onto the tool.
 * Moving forward from the last tool invokes the callback with true and finishes, while Cancel
 * invokes it with false.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolStatusAssignToListVM : AbstractOverlayVM
    {
        private readonly List<ToolDisplay> mTools;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly System.Action<bool> mCallback;
        private ToolDisplay mSelectedToolDisplay;
        /// <summary>
        /// Starts at 1, so the first tool is shown on construction.
        /// </summary>
        private int mCurrentToolNumber = 1;

        public ToolStatusAssignToListVM(IEnumerable<ToolDisplay> tools, IDisplayManagerInfo info, ToolDisplayCache toolDisplayCache, System.Action<bool> callback)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mCallback = callback;

            // If no cache is passed in, one is built over a short-lived connection that is closed
            // once the cache is created.
            if (toolDisplayCache == null)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    connection.Open();
                    mToolDisplayCache = new ToolDisplayCache(connection, info.UserDefinedFieldCache);
                }
            }
            else
            {
                mToolDisplayCache = toolDisplayCache;
            }

            mTools = tools.ToList();
            // The count is fixed here. The constructor's call to ChangeSelectedTool reads
            // mTools[0], so the list must hold at least one tool.
            TotalToolNumber = mTools.Count;

            MoveForwardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_MoveForwardCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { MoveForwardCommandExecute(); }
            };

            MoveBackwardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_MoveBackwardCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => MoveBackwardCommandCanExecute(),
                ExecuteDelegate = x => { MoveBackwardCommandExecute(); }
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_CancelCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => { CancelCommandExecute(); }
            };

            // IdCard is created before StatusChange because it is passed into the status view.
            IdCard = new ToolIdCardVM(info);

            StatusChange = new ToolChangeStatusVM(Info, mToolDisplayCache, IdCard);
            ChangeSelectedTool();
        }

        protected override void OnFinished()
        {
            // Unhooks the refresh callback from the current tool so that closing the overlay
            // leaves no callback behind.
            SelectedToolDisplay?.ChangedCallbacks.Remove(nameof(ToolStatusAssignToListVM));
            base.OnFinished();
        }

        public int CurrentToolNumber
        {
            get => mCurrentToolNumber;
            set { mCurrentToolNumber = value; OnPropertyChanged(nameof(CurrentToolNumber)); }
        }

        public int TotalToolNumber { get; }

        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            set { mSelectedToolDisplay = value; OnPropertyChanged(nameof(SelectedToolDisplay)); }
        }

        public ToolChangeStatusVM StatusChange { get; }

        public ToolIdCardVM IdCard { get; }

        #region Commands

        public ICommand MoveForwardCommand { get; }
        private void MoveForwardCommandExecute()
        {
            // With 3 tools, pressing forward at tool 3 reports success and closes the overlay,
            // while pressing forward at tool 2 moves to tool 3.
            if (CurrentToolNumber >= TotalToolNumber)
            {
                mCallback?.Invoke(true);
                OnFinished();
                return;
            }
            else
            {
                CurrentToolNumber++;
            }

            ChangeSelectedTool();
        }

        public ICommand MoveBackwardCommand { get; }
        private bool MoveBackwardCommandCanExecute()
        {
            return CurrentToolNumber > 1;
        }

        private void MoveBackwardCommandExecute()
        {
            // The guard repeats the CanExecute check; at tool 1 the number stays at 1 and the same
            // tool is reloaded.
            if (CurrentToolNumber > 1)
            {
                CurrentToolNumber--;
            }

            ChangeSelectedTool();
        }

        private void ChangeSelectedTool()
        {
            // The previous tool's callback is removed before switching, so only the displayed tool
            // refreshes the status view.
            SelectedToolDisplay?.ChangedCallbacks.Remove(nameof(ToolStatusAssignToListVM));
            SelectedToolDisplay = mTools[CurrentToolNumber - 1];
            bool[] permissions;
            using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                connection.Open();
                ProfileDb profileDb = new ProfileDb(connection);
                // Permissions are loaded again on every move because each tool may have a
                // different home location.
                permissions = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, SelectedToolDisplay.ToolInfo.HomeLocationID);
            }

            StatusChange.ChangeTool(SelectedToolDisplay, permissions);
            StatusChange.CreateViews();

            // The callback is keyed by the class name, so it can be removed by that same key in
            // ChangeSelectedTool and in OnFinished.
            SelectedToolDisplay.ChangedCallbacks.Add(nameof(ToolStatusAssignToListVM), x =>
            {
                StatusChange.Refresh();
            });
            IdCard.ChangeSelection(SelectedToolDisplay.MasterTool, SelectedToolDisplay.HomeLocationPath);
        }

        public ICommand CancelCommand { get; }
        private void CancelCommandExecute()
        {
            // Passes false so the caller knows the list was abandoned rather than finished.
            mCallback?.Invoke(false);
            OnFinished();
        }

        #endregion
    }
}
