/*
 * Adds new instances of one master tool through a chain of callbacks. The constructor decides
 * whether the user must pick a home location. The chosen location leads to a prompt for a count,
 * and that count leads to building the new tool displays and passing their updates to
 * ToolChangeUpdaterFactory. When overlays are launched, the constructor returns before any
 * instance is created, and all state needed later is kept in the readonly fields. A null result
 * from either prompt is treated as a cancel and is only logged.
 */
using System;
using System.Linq;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools;

public class ToolInstanceAddManager
{
    private readonly IDisplayManagerInfo mInfo;
    private readonly int mMasterToolId;
    private readonly int? mLocalLocationId;

    public ToolInstanceAddManager(IDisplayManagerInfo info, int masterToolId, int initialSelectionHomeLocationId, int? localLocationId)
    {
        mInfo = info;
        mMasterToolId = masterToolId;
        mLocalLocationId = localLocationId;
        // Defaults to true, so the picker is shown whenever the current location is not a valid
        // tool home.
        var hasChildren = true;
        if (info.CurrentLocation.LocationType.IsValidToolHome())
        {
            using var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString);
            cn.Open();
            // A valid home with no child locations leaves nothing to choose, so it is used
            // directly below without an overlay.
            hasChildren = new LocationTreeDb(cn).IsAParent(info.CurrentLocation.Id);
        }

        // A cancelled picker yields a null tree, which becomes a null id and ends the flow in
        // OnNewInstanceHomeLocationPicked.
        if (hasChildren)
            new ToolHomeLocationPickerOverlayVM(mInfo, initialSelectionHomeLocationId, tree => OnNewInstanceHomeLocationPicked(tree?.Id), info.CurrentLocation.Id).Launch();
        else
            OnNewInstanceHomeLocationPicked(info.CurrentLocation.Id);
    }

    private void OnNewInstanceHomeLocationPicked(int? selectedLocationId)
    {
        if (selectedLocationId == null)
        {
            Log.Write("User cancelled");
            return;
        }
        // The count callback goes through the error handler factory under the same condition
        // location that the validation exceptions below use, and the prompt starts at "1".
        new TextGetterVM(mInfo, mInfo.ErrorHandlerFactory.Get<string>(x => OnNumberOfNewInstancesEntered(x, selectedLocationId.Value), ConditionLocations.ToolInstanceAdd_OnNumberOfNewInstancesEntered_1), initialValue: "1");
    }

    private void OnNumberOfNewInstancesEntered(string? textEntered, int homeLocationId)
    {
        if (textEntered == null)
        {
            Log.Write("User Cancelled");
            return;
        }
        if (int.TryParse(textEntered, out var n))
        {
            // Accepted counts are 1 to 100 inclusive: "0" and "-3" fail here, "101" fails the next
            // check, and "100" passes.
            if (n <= 0)
                throw new ToolControlValidationException(ConditionLocations.ToolInstanceAdd_OnNumberOfNewInstancesEntered_1, new() { new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, textEntered, $"{textEntered} <= 0") });
            if (n > 100)
                throw new ToolControlValidationException(ConditionLocations.ToolInstanceAdd_OnNumberOfNewInstancesEntered_1, new() { new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.GeneralMember, textEntered, $"{textEntered} > 100") });
            // One timestamp is taken before the loop, so every update in the batch carries the
            // same time.
            var theTime = DateTime.UtcNow;
            var updates = Enumerable.Range(0, n)
                .Select(k =>
                {
                    // Each pass creates a separate new tool display with its own new tool, all
                    // under the same master tool and home location.
                    var toolDisplay = ToolDisplayFactory.CreateNewToolDisplay(mInfo.DbConnectionString, mMasterToolId, homeLocationId, mInfo.UserDefinedFieldCache, out var newWcfTool);
                    return toolDisplay.WcfUpdate(theTime, mInfo.CurrentEmployee);
                })
                .ToList();
            // updates[0] always exists because n is at least 1 here, and the device location of
            // the first change is used for the whole batch.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates, updates[0].ToolChange!.DeviceLocationID, mLocalLocationId);
        }
        else
            throw new ToolControlValidationException(ConditionLocations.ToolInstanceAdd_OnNumberOfNewInstancesEntered_1, new() { new ValidationError(-1, ValidationErrorTypes.UnknownError, FieldTypes.GeneralMember, textEntered, null) });

    }
}
