/*
 * Builds and shows the native file dialog when the view loads, driven by the FilePickerOverlayVM
 * in its DataContext. The view model's mode picks an open or save dialog, and its FileType sets
 * the extension and filter. The result goes back to the view model on every close, confirmed or
 * not, through a call handed to ThreadHelper.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Interaction logic for FilePickerView.xaml
    /// </summary>
    public partial class FilePickerView : UserControl
    {
        public FilePickerView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This is a hard cast. Another DataContext type throws InvalidCastException, and a
            // null DataContext fails at the ModeIsOpen read just below.
            var Vm = (FilePickerOverlayVM)DataContext;

            Microsoft.Win32.FileDialog Dialog;
            if (Vm.ModeIsOpen)
            {
                // Only open mode requires the file to exist and passes on the multi-select flag.
                Dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Vm.DialogTitle,
                    FileName = Vm.DefaultFileName ?? string.Empty,

                    // retains the last directory, which is what we want
                    RestoreDirectory = true,
                    CheckFileExists = true,
                    Multiselect = Vm.SupportsMultiSelect,
                };
            }
            else
            {
                // A view model with SupportsMultiSelect set always has ModeIsOpen set, so a save
                // dialog never needs Multiselect.
                Dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = Vm.DialogTitle,
                    FileName = Vm.DefaultFileName ?? string.Empty,

                    // retains the last directory, which is what we want
                    RestoreDirectory = true,
                    CheckFileExists = false,
                };
            }

            // Each picker type sets a default extension and a filter written as label|patterns,
            // with several patterns joined by ';'. Some filters match exact names: FoamFile
            // accepts only names starting with Drawer and ending in .txt, and the legacy imports
            // accept only sn.bin or ID.bin. An unlisted type throws before any dialog is shown.
            switch (Vm.FileType)
            {
                case FilePickerTypes.All:
                    Dialog.DefaultExt = string.Empty;
                    Dialog.Filter = "All Files(*.*)|*.*";
                    break;
                case FilePickerTypes.Image:
                    Dialog.DefaultExt = ".png";
                    Dialog.Filter = "All Picture Files(*.jpg, *.png, *.gif, *.bmp)|*.jpg; *.png; *.gif; *.bmp";
                    break;
                case FilePickerTypes.Spreadsheet:
                    Dialog.DefaultExt = ".xlsx";
                    Dialog.Filter = "Excel files (.xlsx)|*.xlsx";
                    break;
                case FilePickerTypes.License:
                case FilePickerTypes.Diagnostics:
                    Dialog.DefaultExt = ".zip";
                    Dialog.Filter = "Zip files (.zip)|*.zip";
                    break;
                case FilePickerTypes.SoftwareUpdate:
                    Dialog.DefaultExt = ".tcs";
                    Dialog.Filter = "Tool Control System files (.tcs)|*.tcs";
                    break;
                case FilePickerTypes.FoamFile:
                    Dialog.DefaultExt = ".txt";
                    Dialog.Filter = "Tool Control System foam files (.txt)|Drawer*.txt";
                    break;
                case FilePickerTypes.LegacyDeviceImportData:
                    Dialog.DefaultExt = ".bin";
                    Dialog.Filter = "Legacy device import data|sn.bin";
                    break;
                case FilePickerTypes.LegacyServiceImportData:
                    Dialog.DefaultExt = ".bin";
                    Dialog.Filter = "Legacy service import data|ID.bin";
                    break;
                case FilePickerTypes.RfIdeasBadgeFormatFile:
                    Dialog.DefaultExt = ".hwg+";
                    Dialog.Filter = "Badge reader config file (.hwg+)|*.hwg+";
                    break;
                default:
                    throw new NotImplementedException($"Type {Vm.FileType} not implemented");
            }

            // ShowDialog blocks until the dialog closes and returns a nullable bool. Only true
            // counts as confirmed; any other result leaves both path variables null.
            var DialogResult = Dialog.ShowDialog();

            string FilePath = null;
            string[] FileMultiPaths = null;

            if (DialogResult == true)
            {
                if (Vm.SupportsMultiSelect)
                {
                    // The cast holds because multi-select implies open mode, so Dialog was built
                    // as an OpenFileDialog.
                    FileMultiPaths = ((Microsoft.Win32.OpenFileDialog)Dialog).FileNames;
                }
                else
                {
                    FilePath = Dialog.FileName;
                }
            }

            // The view model is called even after a cancel, with null, so the overlay still
            // finishes. The task is not awaited, so OnLoaded returns without waiting for the
            // callback.
            if (Vm.SupportsMultiSelect)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => { Vm.PickMultiFiles(FileMultiPaths); });
            }
            else
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => { Vm.PickFile(FilePath); });
            }
        }
    }
}
