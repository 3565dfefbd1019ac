/*
 * Edit overlay that collects a display name and description for a new attachment, in one of two
 * modes fixed by the constructor used. File mode prefills the name and hands back just the two
 * strings. Link mode shows a link field and hands back a full WcfAttachmentFileInfo built from the
 * entered values. The matching callback runs on finish, before the base finish step.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public class AttachmentInfoEditorVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<(string displayName, string description)> mFileCallback;
        private readonly Action<WcfAttachmentFileInfo> mLinkCallback;

        public AttachmentInfoEditorVM(IDisplayManagerInfo info, Action<(string displayName, string description)> callback, string fileName) : base(ToolControlSystem.LocalizedText.GUIStrings.Editing + ": " + ToolControlSystem.LocalizedText.GUIStrings.Attachment, info)
        {
            this.mFileCallback = callback;
            this.ShowLink = false;

            this.DisplayName = fileName;
        }

        public AttachmentInfoEditorVM(IDisplayManagerInfo info, Action<WcfAttachmentFileInfo> callback) : base(ToolControlSystem.LocalizedText.GUIStrings.Editing + ": " + ToolControlSystem.LocalizedText.GUIStrings.Attachment, info)
        {
            this.mLinkCallback = callback;
            this.ShowLink = true;

            // Link mode seeds the link field with the file: scheme prefix.
            this.FileLink = "file:";
        }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string FileLink { get; set; }

        public bool ShowLink { get; }

        protected override void FinishCommandExecute()
        {
            if (this.ShowLink)
            {
                // Built with id -1 and the current employee's id. new Uri runs before the
                // callback, so link text that does not parse as a URI throws here and the base
                // finish step is skipped.
                this.mLinkCallback?.Invoke(new WcfAttachmentFileInfo(-1, this.DisplayName, this.Description, this.Info.CurrentEmployee.Id, new Uri(this.FileLink), null));
            }
            else
            {
                this.mFileCallback?.Invoke((this.DisplayName, this.Description));
            }

            base.FinishCommandExecute();
        }

        protected override bool FinishCommandCanExecute() => true;
    }
}
