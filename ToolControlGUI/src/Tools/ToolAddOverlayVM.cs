/*
 * Sets up an overlay for adding a tool: it builds a new tool display from a master tool and home
 * location, hands it and the default tool to the change view model, and finishes the overlay after
 * saving.
 */
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolAddOverlayVM : CommitToolOverlayVM
    {
        public ToolAddOverlayVM(IDisplayManagerInfo info, int masterToolId, WcfEmployee sessionEmployee, 
            int homeLocationId) : base(info, sessionEmployee)
        {
            WcfDefaultTool defaultTool;
            var toolDisplay = ToolDisplayFactory.CreateNewToolDisplay(info.DbConnectionString, masterToolId, 
                homeLocationId, info.UserDefinedFieldCache, out defaultTool);
            ToolChangeVM.SelectedToolChanged(toolDisplay, defaultTool);
            UserInstructions = GUIStrings.Adding + " " + toolDisplay.MasterTool.PartNumber;
        }

        protected override void SaveChangesWrapped()
        {
            base.SaveChangesWrapped();
            // Finishing follows the base save, so it is reached only if that save returns without
            // throwing.
            OnFinished();
        }
    }
}
