/*
 * View model for reloading or scrapping a tool's quantity. It holds the current quantity, the
 * direction and the proposed new total, which the code-behind rewrites as the user types.
 * Finishing is allowed only when the total moves in the chosen direction, and the new total is
 * then handed to the callback.
 */
using System;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools;

public class ToolQuantityUpdateOverlayVM : AbstractStandardDeviceOverlayVM
{
    /// <summary>
    /// Set directly in the constructor without a change notification; later writes go through
    /// NewTotalQuantity.
    /// </summary>
    private decimal mNewTotalQuantity;
    private readonly Action<decimal>? mCallback;

    public string ToolInfo { get; }
    public string ReloadOrScrap { get; }
    public bool Reloading { get; }
    public decimal CurrentQuantity { get; }
    public decimal InitialQuantityToModify { get; }

    public decimal NewTotalQuantity
    {
        get { return mNewTotalQuantity; }
        set
        {
            mNewTotalQuantity = value;
            OnPropertyChanged(nameof(NewTotalQuantity));
        }
    }

    public ToolQuantityUpdateOverlayVM(IDisplayManagerInfo info, ToolDisplay tool, Action<decimal>? callback, bool reloading = true, decimal? initialQuantityToModify = null)
        : base(GUIStrings.ToolQuantityUpdate ?? "", info, HelpMenuKey.Undefined, false)
    {
        ToolInfo = tool.PrimaryGridData + " / " + tool.MasterTool.Description;
        ReloadOrScrap = reloading ? GUIStrings.ReloadQuantity : GUIStrings.ScrapQuantity;
        CurrentQuantity = tool.ToolInfo.Quantity;
        InitialQuantityToModify = initialQuantityToModify ?? 0;
        // With current 5 and an initial amount of 2, reloading starts at 7 with finishing already
        // enabled. A null amount becomes 0, so the total equals current and finishing is disabled.
        mNewTotalQuantity = reloading ? CurrentQuantity + InitialQuantityToModify : CurrentQuantity - InitialQuantityToModify;
        mCallback = callback;
        Reloading = reloading;
    }

    protected override bool FinishCommandCanExecute()
    {
        // The comparisons are strict, so an unchanged total can never finish in either direction.
        if (Reloading)
            return NewTotalQuantity > CurrentQuantity;
        return CurrentQuantity > NewTotalQuantity;
    }

    /// <summary>
    /// Lets the Return key finish only under the same rule as the finish command.
    /// </summary>
    public void ReadyToFinish()
    {
        if (FinishCommandCanExecute())
            FinishCommandExecute();
    }

    protected override void FinishCommandExecute()
    {
        // The callback gets the new total before the base finish runs, and a null callback is
        // skipped.
        mCallback?.Invoke(mNewTotalQuantity);
        base.FinishCommandExecute();
    }
}
