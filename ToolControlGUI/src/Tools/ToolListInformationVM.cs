/*
 * Overlay that shows a message above a sorted list of issued tools and runs the caller's callback
 * when it is closed. The constructor takes the primary header getter from a ToolDisplayCache,
 * creates SelectCommand to finish the overlay, and then builds the tool view. BuildToolView
 * converts the issued WCF tools into displays with a second cache and publishes them through
 * ToolsView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools;

public class ToolListInformationVM : AbstractStandardDeviceOverlayVM, IToolGridDevice
{
    private readonly IDisplayManagerInfo mInfo;
    private readonly List<WcfToolDisplay>? mIssuedTools;
    private readonly Action mCallback;
    private ObservableCollectionRange<ToolDisplay>? mTools;

    /// <summary>
    /// Assigned inside the UI-thread block of BuildToolView, so it may be null until that block has
    /// run.
    /// </summary>
    public ICollectionView? ToolsView { get; protected set; }
    private Func<string> mPrimaryHeaderGetter;
    /// <summary>
    /// The getter is called on every read, so the header is not fixed when the overlay is built.
    /// </summary>
    public string PrimaryHeader => mPrimaryHeaderGetter();

    public ToolListInformationVM(IDisplayManagerInfo info, string information, List<WcfToolDisplay>? issuedTools, Action callback, int timeoutSeconds = 0)
        : base(information, info, HelpMenuKey.Undefined, false, timeoutSeconds)
    {
        mInfo = info;
        Information = information;
        mIssuedTools = issuedTools;
        mCallback = callback;
        // The connection is open only while the cache is built; only the getter is kept
        // afterwards.
        using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
        {
            cn.Open();
            var toolDisplayCache = new ToolDisplayCache(cn, info.UserDefinedFieldCache);
            mPrimaryHeaderGetter = toolDisplayCache.PrimaryHeaderGetter;
        }

        // CanExecute always returns true, so the user can close the overlay at any time.
        SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolInfoOverlayVM_ctor_1, HandlerType.DisplayOverlay_Background, true)
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x => OnFinished()
        };
        BuildToolView();
    }

    public string Information { get; }

    private void BuildToolView()
    {
        ToolDisplayCache cache;
        using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
        {
            cn.Open();
            cache = new ToolDisplayCache(cn, mInfo.UserDefinedFieldCache);
        }
        // A null issuedTools list gives an empty view rather than an error.
        var tools = (mIssuedTools ?? new List<WcfToolDisplay>()).Select(it =>
        {
            var toolDisplay = ToolDisplayFactory.CreateToolDisplay(it, cache);
            // Makes each issued description show the tool's home location.
            toolDisplay.UseHomeLocationInIssuedDescription = true;
            return toolDisplay;
        }).ToList();
        // The displays are built on the calling thread; only the collection and its default view
        // are created through the UI-thread helper.
        ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
        {
            mTools = new ObservableCollectionRange<ToolDisplay>(tools);
            ToolsView = CollectionViewSource.GetDefaultView(mTools);
            // Sorts by primary grid data first, with the tool description breaking ties.
            ToolsView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.PrimaryGridData), ListSortDirection.Ascending));
            ToolsView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.ToolDescriptionString), ListSortDirection.Ascending));
        });
    }

    public ICommand SelectCommand { get; }

    protected override void OnFinished()
    {
        // The base finish runs before the caller's callback.
        base.OnFinished();
        mCallback.Invoke();
    }
}
