/*
 * Configures a filtered selector overlay for master tools, supplying its title, its cancel
 * condition location and a master tool combo-box filter to the shared base.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.MasterTools
{
    public class MasterToolSelectorOverlayVM : AbstractFilteredSelectorOverlayVM
    {
        public override string Title => ToolControlSystem.LocalizedText.GUIStrings.Tool;

        public MasterToolSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
            : base(info, callback)
        { }

        /// <summary>
        /// Cancel failures are reported under the master tool list overlay's own condition
        /// location.
        /// </summary>
        protected override ConditionLocations ConditionLocation_CancelCommand => ConditionLocations.MasterTool_ListOverlayVM_BtnCancel_Execute;

        /// <summary>
        /// The false flag is passed through to the master tool filter unchanged.
        /// </summary>
        protected override AbstractComboBoxFilterVM GetMakeFilter(Action changeCallback)
        {
            // Each call builds a new filter that shares this overlay's Info.
            return new MasterToolFilterVM(Info, changeCallback, false);
        }
    }
}
