/*
 * Filter that keeps tool displays which are both managed out of box and issued, so a
 * managed-out-of-box tool that is not issued is dropped; nulls and non-ToolDisplay items fail the
 * == true test.
 */
using System.Windows.Media;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Tools;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayManagedOutOfBoxFilter : AbstractFilterCandidate
    {
        public ToolDisplayManagedOutOfBoxFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated) : base(boss, info, FilterKeys.ManagedOutOfBox, GUIStrings.ManagedToolsOutHeader, Brushes.White, @"MngdOut_Image", activated)
        {
        }

        protected override bool FilterDelegate(object item)
        {
            var tool = item as ToolDisplay;
            return tool?.IsManagedOutOfBox == true && tool.IsIssued;
        }
    }
}
