using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.ServiceInterface;


namespace ToolControlGUI.Tools.InProcess
{
    /// <summary>
    /// Moves tools from an in process state to a return state.
    /// </summary>
    public class CompleteProcessesVM : ToolSelectVM<ToolDisplay>
    {
        /// <summary>
        /// When true, the caller already holds a service interface session, so this view model
        /// neither logs in nor logs out.
        /// </summary>
        private readonly bool mIsLoggedIntoServiceInterface;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompleteProcessesVM"/> class.
        /// </summary>
        /// <param name="info">Stores database, network, and camera connection strings, the active user, and modal handler information for the main window.</param>
        /// <param name="tools">The collection of tools that you want to complete the process of.</param>
        /// <param name="onFinishedCallback">The callback to the overlay launcher to
        /// pass in this overlay's finished state at the end.</param>
        /// <param name="isLoggedIntoServiceInterface">Gets or sets a value indicating whether ServiceInterface is logged into.</param>
        public CompleteProcessesVM(IDisplayManagerInfo info, IEnumerable<ToolDisplay> tools, System.Action<OverlayFinishTypes> onFinishedCallback, bool isLoggedIntoServiceInterface = false)
            : base(info, GUIStrings.CompleteToolProcess, GUIStrings.InProcess + ": " + GUIStrings.NoChange, GUIStrings.Process + ": " + GUIStrings.Complete, null, tools, null, null, null, false, false, null, onFinishedCallback)
        {
            mIsLoggedIntoServiceInterface = isLoggedIntoServiceInterface;
        }

        /// <summary>
        /// Completes the service operation to move the selected items to
        /// out process and non selected to in process.
        /// </summary>
        protected override void AcceptResults()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompleteProcessesVM_Ok, Info, () =>
            {
                // Snapshot of the selection before the service call, so the completed set matches
                // the IDs that were sent.
                List<ToolDisplay> toolDisplays = SelectedCollection.ToList();
                // Exception Handling
                ServiceOperationWrapper.TryServiceOp_Exception(Info, ConditionLocations.CompleteProcessesVM_Ok, delegate()
                {
                    // login
                    if (!mIsLoggedIntoServiceInterface)
                    {
                        Info.ServiceInterface.LogIn(0, Info.CurrentEmployee.GetBadge(), null);
                    }

                    // Complete
                    Info.ServiceInterface.CompleteToolProcesses(toolDisplays.Select(td => td.Id).ToList(), null, GuiTypesExtensions.IsInDevicesTable(Info.GuiType));

                    // logout
                    if(!mIsLoggedIntoServiceInterface)
                    { 
                        Info.ServiceInterface.LogOut();
                    }
                });
                // Every shown tool, selected or not, is marked as answered so the completion
                // prompt is not raised again for it.
                foreach (var disp in NotSelectedCollection)
                {
                    if (disp != null)
                    {
                        disp.IsCompleteProcessPromptResponseReceived = true;
                    }
                }

                toolDisplays.ForEach(td =>
                {
                    td.IsCompleteProcessPromptResponseReceived = true;
                    // Only the completed tools have their process status cleared; unselected ones
                    // stay in process.
                    td.ToolProcessStatus?.Clear();
                });
                OnFinished();

            });
        }
    }
}
