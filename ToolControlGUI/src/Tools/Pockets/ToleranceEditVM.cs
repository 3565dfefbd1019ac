/*
 * An overlay in which the user either keeps the default tolerance or picks a custom integer from
 * -10 to 10, with the choice reported through a callback. A null initial value starts in default
 * mode with a custom value of 0. The increase and decrease commands act only in custom mode and
 * inside that range. Finish is enabled only when the result differs from the initial state. Both
 * Finish and Cancel invoke the callback with a changed flag and the custom value, or with null for
 * default mode.
 */
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;

namespace ToolControlGUI.Tools.Pockets;

public class ToleranceEditVM : AbstractStandardDeviceOverlayVM
{
    public ICommand IncreaseToleranceCommand { get; }
    public ICommand DecreaseToleranceCommand { get; }
    public ICommand ToggleIsCustomToleranceCommand { get; }
    public string DefaultValueString { get; }

    private readonly int? mInitialCustomTolerance;
    /// <summary>
    /// Receives whether the tolerance changed, and the new custom value or null for default mode.
    /// </summary>
    private readonly Action<bool, int?> mResultCallback;
        
    public ToleranceEditVM(string title, IDisplayManagerInfo info, int? initialCustomTolerance, string defaultString, Action<bool, int?> resultCallback)
        :base(title, info)
    {
        mInitialCustomTolerance = initialCustomTolerance;
        mResultCallback = resultCallback;
        DefaultValueString = defaultString;
        if (mInitialCustomTolerance != null)
        {
            mCustomTolerance = mInitialCustomTolerance.Value;
            mIsCustomTolerance = true;
        }
        else
        {
            // Zero is only the value shown if the user switches to custom mode.
            mCustomTolerance = 0;
            mIsCustomTolerance = false;
        }

        IncreaseToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToleranceEdit_IncreaseToleranceCommandExecute) 
        {
            CanExecuteDelegate = x => IncreaseToleranceCommandCanExecute(),
            ExecuteDelegate = x =>
            {
                IncreaseToleranceCommandExecute();
            },
        };
            
        DecreaseToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory,ConditionLocations.ToleranceEdit_DecreaseToleranceCommandExecute) 
        {
            CanExecuteDelegate = x => DecreaseToleranceCommandCanExecute(),
            ExecuteDelegate = x =>
            {
                DecreaseToleranceCommandExecute();
            },
        };
        
       
            
        ToggleIsCustomToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToleranceEdit_ToggleIsCustomToleranceCommand) 
        {
            CanExecuteDelegate = x => true,
            ExecuteDelegate = x =>
            {
                ToggleIsCustomToleranceCommandExecute();
            },
        };
    }

    private bool IncreaseToleranceCommandCanExecute()
    {
        return IsCustomTolerance && CustomTolerance < 10;
    }

    private void IncreaseToleranceCommandExecute()
    {
        // The check is repeated so that a direct Execute call cannot step past 10.
        if (IncreaseToleranceCommandCanExecute())
        {
            CustomTolerance++;
        }
    }
    
    private bool DecreaseToleranceCommandCanExecute()
    {
        return IsCustomTolerance && CustomTolerance > -10;
    }
    
    private void DecreaseToleranceCommandExecute()
    {
        if (DecreaseToleranceCommandCanExecute())
        {
            CustomTolerance--;
        }
    }
    
    private int mCustomTolerance;
    public int CustomTolerance
    {
        get => mCustomTolerance;
        set
        {
            mCustomTolerance = value;
            OnPropertyChanged(nameof(CustomTolerance));
        }
    }

    private bool mIsCustomTolerance;
    public bool IsCustomTolerance
    {
        get => mIsCustomTolerance;
        set
        {
            mIsCustomTolerance = value;
            OnPropertyChanged(nameof(IsCustomTolerance));
        }
    }
        
    /// <summary>
    /// Toggling keeps CustomTolerance, so switching back to custom mode restores the last value.
    /// </summary>
    private void ToggleIsCustomToleranceCommandExecute()
    {
        IsCustomTolerance = !IsCustomTolerance;
    }

    /// <summary>
    /// These bounds repeat the literals in the CanExecute checks, so both must be changed together.
    /// </summary>
    public int MaxToleranceLevel => 10;
    
    public int MinToleranceLevel => -10;

    protected override void FinishCommandExecute()
    {
        base.FinishCommandExecute();
        // The callback runs after the base finish step. For example, going from an initial 3 to a
        // custom 5 gives (true, 5), and going from 3 to default mode gives (true, null).
        mResultCallback?.Invoke(ToleranceChanged(),
            IsCustomTolerance ? CustomTolerance : (int?) null);
    }

    protected override void CancelCommandExecute()
    {
        // Cancel reports no change and null, even if a custom value was set, and does so before
        // the base cancel step.
        mResultCallback?.Invoke(false, null);
        base.CancelCommandExecute();
    }

    /// <summary>
    /// Counts as changed when custom mode was switched on or off or the custom value differs from
    /// the initial one. For example, a null start that stays in default mode gives false, and a
    /// start of 2 brought back to 2 after edits also gives false.
    /// </summary>
    private bool ToleranceChanged()
    {
        if (mInitialCustomTolerance != null)
        {
            if (!IsCustomTolerance || mInitialCustomTolerance != CustomTolerance)
            {
                return true;
            }
        }
        else if (IsCustomTolerance)
        {
            return true;
        }

        return false;
    }
    protected override bool FinishCommandCanExecute()
    {
        return ToleranceChanged();
    }
}
