/*
 * Backs the overlay shown after an attachment has been written to disk, exposing the saved file's
 * full path, name and folder for binding. Three commands, all always executable, let the user
 * dismiss the overlay, reveal the file in Windows Explorer, or open it. Each command calls
 * OnFinished after its action, so every choice also finishes the overlay. All three read their
 * path from the one FileInfo passed in.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Input;
    using ToolControlSystem.Enums;

    public class AttachmentGetSuccessVM : AbstractOverlayVM
    {
        /// <summary>
        /// The saved file. Every display property and both file commands take their path from here.
        /// </summary>
        private readonly FileInfo mAttachmentInfo;

        public AttachmentGetSuccessVM(IDisplayManagerInfo info, FileInfo attachmentInfo) 
            : base(info, HelpMenuKey.Undefined)
        {
            mAttachmentInfo = attachmentInfo;

            this.SuccessOkCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_AttachmentGetSuccess_OK_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.SuccessOkCommandExecute(),
            };

            this.OpenExplorerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_AttachmentGetSuccess_OpenExplorer_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.OpenExplorerCommandExecute(),
            };

            this.LaunchFileCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_AttachmentGetSuccess_LaunchFile_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.LaunchFileCommandExecute(),
            };
        }

        public string FullName => this.mAttachmentInfo.FullName;

        public string Filename => this.mAttachmentInfo.Name;

        /// <summary>
        /// Full path of the parent folder, e.g. C:\Data for the file C:\Data\report.pdf.
        /// </summary>
        public string Directory => this.mAttachmentInfo.Directory.FullName;

        public ICommand SuccessOkCommand { get; }

        private void SuccessOkCommandExecute()
        {
            this.OnFinished();
        }

        public ICommand OpenExplorerCommand { get; }

        private void OpenExplorerCommandExecute()
        {
            // explorer.exe with /select, followed by the path opens the containing folder with
            // this file selected. The quotes keep a path with spaces together as one argument.
            var fullPath = Path.GetFullPath(this.mAttachmentInfo.FullName);
            Process.Start("explorer.exe", $"/select,\"{fullPath}\"");
            this.OnFinished();
        }
        public ICommand LaunchFileCommand { get; }

        private void LaunchFileCommandExecute()
        {
            var fullPath = Path.GetFullPath(this.mAttachmentInfo.FullName);
            // Quotes wrap the full path so spaces in it don't split it when it is handed to
            // Process.Start.
            Process.Start("\"" + fullPath + "\"");
            this.OnFinished();
        }
    }
}
