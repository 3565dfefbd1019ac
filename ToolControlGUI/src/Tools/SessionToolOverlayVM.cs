/*
 * Backs a tool overlay that shows a ToolDisplay handed in by the caller and never reads the
 * database itself. The tool comes either from a collection view's current item, with navigation,
 * or as a single tool, without navigation. Both public constructors chain to the private one,
 * which builds ToolChangeVM before the first selection is applied.
 */
using System.ComponentModel;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class SessionToolOverlayVM : AbstractToolOverlayVM
    {
        public SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ICollectionView toolView, bool statusEditOnly = false, bool initiallySelectStatusTab = true)
            : this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, true)
        {
            mToolCollectionView = toolView;
            ChangeSelectedTool(mToolCollectionView.CurrentItem);
        }

        public SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ToolDisplay tool, bool statusEditOnly = false, bool initiallySelectStatusTab = true)
            : this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, false)
        {
            ChangeSelectedTool(tool);
        }

        SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly, bool initiallySelectStatusTab, bool supportsNavigation) : base(info, supportsNavigation, false, statusEditOnly, false)
        {
            ToolChangeVM = new ToolChangeVM(info, sessionEmployee, statusEditOnly, false, initiallySelectStatusTab);
        }

        protected override sealed void ChangeSelectedTool(object collectionCurrentSelection)
        {
            // ReSharper disable once SuspiciousTypeConversion.Global
            var notSelectable = collectionCurrentSelection as ToolDisplay;
            // Any selection that is not a ToolDisplay, null included, closes the overlay instead
            // of being selected.
            if (notSelectable != null)
            {
                SelectedToolChanged(notSelectable);
            }
            else
            {
                OnFinished();
            }
        }
    }

}
