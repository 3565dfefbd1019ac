/*
 * Backs the About screen, which only exposes a fixed SoftwareVersion string. Every editor
 * operation inherited from the main-editor base (location lookup for a selection, creating an
 * item, getting an update, delete or restore) throws NotSupportedException, so nothing may invoke
 * them on this screen.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class AboutVM : AbstractMainEditorVM
    {
        public string SoftwareVersion { get; } = "9.8.4.1116";

        public AboutVM(IAdminInfo info) : base(info, ToolControlSystem.Enums.HotLinkNavigationIds.AboutHotLink, true)
        {
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult = null, int? previouslySelectedItemId = null)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }


    }

}
