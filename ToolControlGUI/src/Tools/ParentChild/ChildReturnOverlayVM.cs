/*
 * Shows the child tools of a kit in an overlay, sorted by master tool part number, and lets the
 * user answer yes or no. The collection view is built on the UI thread. AnswerCommand turns the
 * bool answer into a finish type and then finishes the overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild;

public class ChildReturnOverlayVM : AbstractStandardDeviceOverlayVM
{
    private CollectionViewSource mKitToolsCollectionViewSource;
    public ICollectionView KitToolsCollectionView { get; private set; }
    public ICommand AnswerCommand { get; }

    public ChildReturnOverlayVM(IDisplayManagerInfo info, List<ToolDisplay> kitTools, Action<OverlayFinishTypes> onFinishedCallback) : base(string.Empty, info, HelpMenuKey.Undefined, false, 0, false, onFinishedCallback)
    {
        // CollectionViewSource is a WPF dispatcher object, so it and its view are created on the
        // UI thread.
        ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
        {
            mKitToolsCollectionViewSource = new CollectionViewSource { Source = kitTools };
            KitToolsCollectionView = mKitToolsCollectionViewSource.View;

            KitToolsCollectionView.SortDescriptions.Add(new SortDescription("MasterTool.PartNumber", ListSortDirection.Ascending));
        });

        AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolParentChildOverlayCS_AnswerCommand, HandlerType.DisplayOverlay_Background)
        {
            CanExecuteDelegate = (x) => true,
            ExecuteDelegate = (x) => Answered((bool)x),
        };
    }

    private void Answered(bool finish)
    {
        // Yes maps to Started so the flow continues; no maps to EndAppReturn.
        FinishType = finish ? OverlayFinishTypes.Started : OverlayFinishTypes.EndAppReturn;
        OnFinished();
    }
}
