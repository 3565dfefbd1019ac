/*
 * Shows an overlay in which the user confirms the foam files for one device location, one entry at
 * a time. The constructor sorts the entries by container index, shows the first one and sets up a
 * navigate command. That command steps through the entries with wraparound and is enabled only
 * when there are at least two. Each refresh sets the image, a one-row table of the entry's
 * non-empty string header fields, and the instruction text. Finish passes true to the optional
 * callback and Cancel passes false, each after the base handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.Devices;

public class FoamFileConfirmVM : AbstractStandardDeviceOverlayVM
{
    private readonly Action<bool>? mCallback;
    private readonly List<(int containerIndex, ImageSource? image, FoamFileInfo headerInfo)> mFoamFileInfoList;
    private int mCurrentItemIndex;
    private readonly bool mNavigationCommandSupported;
    private readonly WcfLocation mDeviceLocation;

    public FoamFileConfirmVM(WcfLocation deviceLocation, List<(int containerIndex, ImageSource? image,
            FoamFileInfo headerInfo)>? foamFileInfoList, IDisplayManagerInfo info, Action<bool>? callback) :
        base("", info, HelpMenuKey.Undefined)
    {
        mDeviceLocation = deviceLocation;
        // Sorting makes display positions follow container order: entries for drawers 3, 1, 2 are
        // shown as 1/3 drawer 1, then 2/3 drawer 2, then 3/3 drawer 3.
        mFoamFileInfoList = foamFileInfoList!.OrderBy(ffi => ffi.containerIndex).ToList();
        mNavigationCommandSupported = foamFileInfoList?.Count > 1;
        // mCurrentItemIndex is still 0 here, so the first sorted entry is shown. An empty list
        // makes RefreshDisplay throw during construction.
        RefreshDisplay(mCurrentItemIndex);
        mCallback = callback;
        NavigateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FoamFileConfirmVMNavigateCommand, HandlerType.DisplayOverlay_Background)
        {
            CanExecuteDelegate = _ => NavigationCommandCanExecute(),
            ExecuteDelegate = x =>
            {
                // The command parameter must be a bool: true steps forward and false steps back.
                NavigateCommandExecute((bool)x!);
            }
        };
    }
    public ICommand NavigateCommand { get; }

    private void RefreshDisplay(int displayIndex)
    {
        if (displayIndex >= 0 && displayIndex < mFoamFileInfoList.Count)
        {
            var itemInfo = mFoamFileInfoList[displayIndex];
            Image = itemInfo.image;
            var headerInfoTable = GetHeaderInfoTable(itemInfo.headerInfo);
            HeaderInfoTable = headerInfoTable.DefaultView;
            // Rows exist only when at least one string header field had a value, so the table is
            // hidden otherwise.
            if (headerInfoTable.Rows.Count > 0)
            {
                ShowHeaderInfoTable = true;
            }
            else
            {
                ShowHeaderInfoTable = false;
            }
            if (mNavigationCommandSupported)
            {
                // For the third of four entries on drawer 5 the middle line reads "(3/4) Drawer
                // 5". The location's customer id follows its name, after a space, only when it is
                // non-empty.
                UserInstructions = $"{GUIStrings.ConfirmAllItems}\r\n{GUIStrings.Current}: " +
                                   $"({displayIndex + 1}/{mFoamFileInfoList.Count}) {GUIStrings.Drawer} {itemInfo.containerIndex}" +
                                   $"\r\n{mDeviceLocation.Name}{(string.IsNullOrEmpty(mDeviceLocation.CustomerId) ? "" : " " + mDeviceLocation.CustomerId)}";
            }
            else
            {
                UserInstructions = $"{GUIStrings.Confirm} {GUIStrings.FoamFile} {GUIStrings.Drawer} {itemInfo.containerIndex}" +
                                   $"\r\n{mDeviceLocation.Name}{(string.IsNullOrEmpty(mDeviceLocation.CustomerId) ? "" : " " + mDeviceLocation.CustomerId)}";
            }
        }
        else
        {
            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidArgument, ConditionLocations.FoamFileConfirmVM, $"index {displayIndex} out of range"), null);
        }
    }

    private DataTable GetHeaderInfoTable(FoamFileInfo headerInfo)
    {
        // Uses reflection to keep only the public instance string properties of FoamFileInfo whose
        // value on this instance is neither null nor empty. Properties of any other type are
        // skipped.
        var headerInfoList = (from p in typeof(FoamFileInfo).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                              where p.PropertyType == typeof(string) && !string.IsNullOrEmpty((string?)p.GetValue(headerInfo))
                              select p).ToList();
        if (headerInfoList.Count > 0)
        {
            var dataTable = new DataTable();
            foreach (var prop in headerInfoList)
            {
                // Each column is named after its property, so the bound view shows property names
                // as headers.
                dataTable.Columns.Add(prop.Name, typeof(string));
            }
            var row = dataTable.NewRow();
            var count = 0;
            foreach (var prop in headerInfoList)
            {
                // The columns were added in the same order as headerInfoList, so positional
                // indexing puts each value under its own column.
                row[count++] = prop.GetValue(headerInfo);
            }
            dataTable.Rows.Add(row);
            return dataTable;
        }
        // Returns a table with no columns and no rows, which makes RefreshDisplay hide the table.
        return new DataTable();
    }

    public ImageSource? Image
    {
        get => mImage;
        set
        {
            mImage = value;
            OnPropertyChanged(nameof(Image));
        }
    }
    private ImageSource? mImage;
    public bool ShowHeaderInfoTable
    {
        get => mShowHeaderInfoTable;
        set
        {
            mShowHeaderInfoTable = value;
            OnPropertyChanged(nameof(ShowHeaderInfoTable));
        }
    }
    private bool mShowHeaderInfoTable;
    public DataView? HeaderInfoTable
    {
        get => mHeaderInfoTable;
        set
        {
            mHeaderInfoTable = value;
            OnPropertyChanged(nameof(HeaderInfoTable));
        }
    }
    private DataView? mHeaderInfoTable;

    protected override bool FinishCommandCanExecute()
    {
        // Finish is allowed at any time, even before every entry has been viewed.
        return true;
    }

    protected override void FinishCommandExecute()
    {
        base.FinishCommandExecute();
        mCallback?.Invoke(true);
    }

    protected override void CancelCommandExecute()
    {
        base.CancelCommandExecute();
        mCallback?.Invoke(false);
    }

    private bool NavigationCommandCanExecute()
    {
        return mNavigationCommandSupported;
    }

    private void NavigateCommandExecute(bool moveForward)
    {
        if (moveForward)
        {
            mCurrentItemIndex++;
        }
        else
        {
            mCurrentItemIndex--;
        }
        // Wraps around at both ends: with 3 entries, stepping back from 0 gives -1, which becomes
        // 2, and stepping forward from 2 gives 3, which becomes 0.
        if (mCurrentItemIndex < 0)
        {
            mCurrentItemIndex = mFoamFileInfoList.Count - 1;
        }
        if (mCurrentItemIndex >= mFoamFileInfoList.Count)
        {
            mCurrentItemIndex = 0;
        }
        RefreshDisplay(mCurrentItemIndex);
    }
}
