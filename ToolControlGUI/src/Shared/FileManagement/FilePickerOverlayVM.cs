/*
 * Holds the settings for a file open or save prompt and hands the user's choice back to the
 * caller. One constructor takes a single-path callback and lets the caller pick open or save mode.
 * The other takes a multi-path callback and always sets open mode with multi-select. The view
 * reads the properties to build its dialog, then calls PickFile or PickMultiFiles, which call
 * OnFinished and then invoke whichever callback was supplied.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Vm for a file open / save prompt.
    /// </summary>
    public class FilePickerOverlayVM : AbstractOverlayVM
    {
        #region Fields

        /// <summary>
        /// Only one of these is set, depending on which constructor ran. The other stays null, so
        /// its null-conditional invoke below does nothing.
        /// </summary>
        private readonly Action<string> mCallback;
        private readonly Action<string[]> mMultiCallback;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public FilePickerOverlayVM(string title, FilePickerTypes type, bool fileIsBeingOpened, Action<string> callback, IDisplayManagerInfo info, string defaultFileName = null) : base(info)
        {
            mCallback = callback;
            FileType = type;
            ModeIsOpen = fileIsBeingOpened;
            DialogTitle = title;
            DefaultFileName = defaultFileName;
            SupportsMultiSelect = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FilePickerOverlayVM(string title, FilePickerTypes type, Action<string[]> callback, IDisplayManagerInfo info, string defaultFileName = null) : base(info)
        {
            mMultiCallback = callback;
            FileType = type;
            ModeIsOpen = true;
            DialogTitle = title;
            DefaultFileName = defaultFileName;
            SupportsMultiSelect = true;
        }

        #region Public properties

        /// <summary>
        /// Used by the View to determine which file dialog to display
        /// </summary>
        public FilePickerTypes FileType { get; }

        /// <summary>
        /// Used by the View to determine which file dialog to display
        /// </summary>
        public bool ModeIsOpen { get; }

        /// <inheritdoc cref="FilePickerTypes"/>
        public string DialogTitle { get; }

        /// <inheritdoc cref="FilePickerTypes"/>
        public string DefaultFileName { get; }

        /// <inheritdoc cref="FilePickerTypes"/>
        public bool SupportsMultiSelect { get; }

        #endregion

        #region Public methods

        public void PickFile(string filePath)
        {
            // A null path means the selection was cancelled. It is still passed on, so the
            // single-path callback must accept null.
            if (filePath == null)
            {
                Common.Log.Write("User cancelled selection");
            }

            // In both pick methods OnFinished runs before the callback, and it runs on cancel as
            // well as on a choice.
            OnFinished();
            mCallback?.Invoke(filePath);
        }

        public void PickMultiFiles(string[] filePaths)
        {
            // A cancel here arrives as null or as an empty array, and either one is forwarded
            // unchanged to the multi-path callback.
            if (filePaths == null || filePaths.Length == 0)
            {
                Common.Log.Write("User cancelled selection");
            }

            OnFinished();
            mMultiCallback?.Invoke(filePaths);
        }

        #endregion
    }
}
