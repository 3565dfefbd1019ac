/*
 * Filter that keeps only tool displays marked as issued; the activated flag is forwarded to the
 * base, and anything that is not a ToolDisplay is excluded.
 */
using System.Windows.Media;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Tools;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayIssuedFilter : AbstractFilterCandidate
    {
        public ToolDisplayIssuedFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated) : base(boss, info, FilterKeys.Issued, GUIStrings.Issued, Brushes.White, @"Tool_Image", activated)
        {
        }
        protected override bool FilterDelegate(object item)
        {
            return (item as ToolDisplay)?.IsIssued ?? false;
        }
    }
}
