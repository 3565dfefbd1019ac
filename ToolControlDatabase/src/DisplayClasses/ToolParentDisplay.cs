/*
 * Tool display for a kit parent; it forces IsKit on. The class tracks changes to the kit's child
 * tools and whether the kit has been inspected. Kit tool changes set KitTools, mark the display
 * changed, and go out with the base change update. Inspection goes through the externally set
 * KitInspectionCallback, whose result sets Inspected before the caller's callback runs. Unless
 * silent, a return also plays the kit-inspection sound when the tool type supports kit inspection.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class ToolParentDisplay : ToolDisplay
    {
        public ToolParentDisplay(
            WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            WcfCompartment compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent,pocket,compartment )
        {
            // Set after the base constructor so it wins over whatever the base derived.
            IsKit = true; //force override
        }

        /// <summary>
        /// A prompt is pending when the issued quantity changed and no inspection result has been
        /// recorded yet.
        /// </summary>
        public bool IsInspectionPromptPending => IssuedToolQuantityIsChanged && Inspected is null;

        protected override void RefreshIsChanged(bool otherIsChanged = false)
        {
            // Any recorded kit tool change, even an empty array, counts as changed; only null does
            // not.
            base.RefreshIsChanged((KitTools is null is false) || otherIsChanged);
        }

        public override WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            var update = base.WcfUpdate(logTime, responsibleEmployee);

            // Adds the kit child changes to the base update; null when none were recorded.
            update.KitTools = KitTools; //set kit tool changes

            return update;
        }

        public WcfToolsParentChild[] KitTools { get; private set; }
        public void KitToolChange(WcfToolsParentChild[] kitTools)
        {
            KitTools = kitTools;
            RefreshIsChanged(false);
        }

        public bool? Inspected { get; private set; }
        public Action<ToolParentDisplay, OverlayFinishTypes, Action<OverlayFinishTypes>, bool?, bool> KitInspectionCallback { get; set; }
        /// <summary>
        /// KitInspectionCallback must be set before this is called; it is invoked without a null
        /// check.
        /// </summary>
        public void InspectionRequest(Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType, bool? issuingOverride = null, bool skipInspections=false)
        {
            KitInspectionCallback.Invoke(this, previousFinishType, (result) =>
            {
                // No records a failed inspection and any other non-cancelled result records a
                // pass. A cancel leaves Inspected as it was, but the caller is still told the
                // result.
                if (result == OverlayFinishTypes.No)
                {
                    Inspected = false;
                }
                else if (false == result.IsCancelled())
                {
                    Inspected = true;
                }

                callback?.Invoke(result);
            }, issuingOverride, skipInspections);
        }
        
        protected override void ReturnConditionCheck(bool silentMode)
        {
            // The sound plays only outside silent mode and only when the tool type supports kit
            // inspection. The base check runs in both cases.
            if (false == silentMode &&
                ToolType.SupportsKitInspection())
            {
                SoundCallback?.Invoke(SoundFiles.KitInspectionRequired, null);
            }

            base.ReturnConditionCheck(silentMode);
        }

        public string BuildBaseToolString()
        {
            // Gives the localized part number, description and tool ID labels, each followed by
            // its value, separated by commas.
            return $"{ToolControlSystem.LocalizedText.GUIStrings.PartNumber}: {MasterTool.PartNumber}, {ToolControlSystem.LocalizedText.GUIStrings.Description}: {MasterTool.Description}, {ToolControlSystem.LocalizedText.GUIStrings.ToolID}: {Id}";
        }
    }
}
