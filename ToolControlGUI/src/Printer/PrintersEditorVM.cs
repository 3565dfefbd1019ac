/*
 * View model behind the printer name editor. It keeps three printer names (Label_Zebra,
 * Receipt_Zebra and Receipt_Generic) as bindable strings. Each name has an edit command that lets
 * the user pick a queue in the print dialog and a clear command that blanks it. RefreshDisplay
 * reloads the names from a printer list and reports no pending changes, while edits and clears
 * report a change through the callback supplied by the owner. GetPrinterUpdate turns the current
 * names back into PrinterConfig entries, and a test command prints a sample receipt on the generic
 * receipt printer.
 */
using Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ToolControlGUI.Printer
{
    public class PrintersEditorVM : NotifyPropertyChangedBase
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Called with true after each edit or clear and with false after each refresh; if it is
        /// null, change reporting is skipped.
        /// </summary>
        private readonly Action<bool> mIsChangedCallback;

        #region INotifyPropertyChanged Properties

        private bool mCanEditInfo;
        public bool CanEditInfo { get => mCanEditInfo; set { mCanEditInfo = value; OnPropertyChanged(nameof(CanEditInfo)); } }

        private string mLabelZebraName;
        public string LabelZebraName { get => mLabelZebraName; set { mLabelZebraName = value; OnPropertyChanged(nameof(LabelZebraName)); } }

        private string mReceiptZebraName;
        public string ReceiptZebraName { get => mReceiptZebraName; set { mReceiptZebraName = value; OnPropertyChanged(nameof(ReceiptZebraName)); } }

        private string mReceiptGenericName;
        public string ReceiptGenericName { get => mReceiptGenericName; set { mReceiptGenericName = value; OnPropertyChanged(nameof(ReceiptGenericName)); } }

        #endregion

        public ICommand EditLabelZebraNameCommand { get; }
        public ICommand ClearLabelZebraNameCommand { get; }

        public ICommand EditReceiptZebraNameCommand { get; }
        public ICommand ClearReceiptZebraNameCommand { get; }

        public ICommand EditReceiptGenericNameCommand { get; }
        public ICommand ClearReceiptGenericNameCommand { get; }
        public ICommand PrintTestReceiptGenericCommand { get; }

        public bool ShowZebraPrinters { get; }
        public bool ShowGenericPrinters { get; }

        public PrintersEditorVM(IDisplayManagerInfo info, Action<bool> isChangedCallback, bool canEditInfo, bool showZebraPrinters, bool showGenericPrinters)
        {
            mInfo = info;
            mIsChangedCallback = isChangedCallback;
            CanEditInfo = canEditInfo;
            ShowZebraPrinters = showZebraPrinters;
            ShowGenericPrinters = showGenericPrinters;


            // Each edit/clear pair shares one helper and differs only in the setter lambda, so the
            // helper never needs to know which printer it changes; all six commands are enabled
            // only while CanEditInfo is true.
            EditLabelZebraNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_EditLabelZebraNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => EditPrinterNameCommandExecute(value => LabelZebraName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };

            ClearLabelZebraNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_ClearLabelZebraNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => ClearPrinterNameCommandExecute(value => LabelZebraName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };


            EditReceiptZebraNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_EditReceiptZebraNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => EditPrinterNameCommandExecute(value => ReceiptZebraName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };

            ClearReceiptZebraNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_ClearReceiptZebraNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => ClearPrinterNameCommandExecute(value => ReceiptZebraName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };


            EditReceiptGenericNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_EditReceiptGenericNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => EditPrinterNameCommandExecute(value => ReceiptGenericName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };

            ClearReceiptGenericNameCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_ClearReceiptGenericNameCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => ClearPrinterNameCommandExecute(value => ReceiptGenericName = value),
                CanExecuteDelegate = x => CanEditInfo,
            };

            // Test printing is enabled whenever a generic receipt name is set, regardless of
            // CanEditInfo.
            PrintTestReceiptGenericCommand = new Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.PrintersEditorVM_PrintTestReceiptGenericCommand, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x => PrintTestReceiptGenericCommandExecute(),
                CanExecuteDelegate = x => !string.IsNullOrEmpty(ReceiptGenericName),
            };

            // Runs after every command exists and fills the names from the display info's
            // printers; it also calls the owner's callback with false, since mIsChangedCallback
            // was assigned above.
            RefreshDisplay();
        }

        /// <summary>
        /// Indexes the array by the Printers permission value, so a non-null array shorter than
        /// that index plus one throws IndexOutOfRangeException; a null array yields false.
        /// </summary>
        public static bool CheckPermissions(bool[] permissions) => permissions != null && permissions[(int)ToolControlSystem.Enums.Permissions.Printers];

        private void EditPrinterNameCommandExecute(Action<string> propertySetAction)
        {
            // PrintDialog is a WPF object, so showing it is routed to the UI thread through
            // ThreadHelper.
            var newName = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<string>(GetUserSelectedPrinterNameMustBeOnUiThread);
            // A cancelled dialog returns null, so nothing is set and the owner is not told of a
            // change; an empty queue name is handled the same way.
            if (string.IsNullOrEmpty(newName))
            {
                Log.Write("User cancelled");
                return;
            }

            Log.Write("User selected " + newName);
            propertySetAction(newName);
            mIsChangedCallback?.Invoke(true);
        }

        string GetUserSelectedPrinterNameMustBeOnUiThread()
        {
            var dlg = new System.Windows.Controls.PrintDialog();
            if (dlg.ShowDialog() == true)
            {
                return dlg.PrintQueue.Name;
            }
            return null;
        }

        private void ClearPrinterNameCommandExecute(Action<string> propertySetAction)
        {
            // Clearing stores an empty string rather than null, and GetPrinterUpdate then leaves
            // that type out; it counts as a change even if the name was already empty.
            propertySetAction(string.Empty);
            mIsChangedCallback?.Invoke(true);
        }

        /// <summary>
        /// A null list falls back to the printers held by the display info. The two Zebra names
        /// and the generic receipt name are all refreshed here.
        /// </summary>
        public void RefreshDisplay(List<PrinterConfig> printerConfigs = null)
        {
            var printers = printerConfigs ?? mInfo.Printers;
            // When no supported match is found, the name is blanked, so a name left over from an
            // earlier list does not survive a refresh.
            if (BarcodeLabelMaker.IsPrintSupported(printers, out var matchLabelZebra))
            {
                LabelZebraName = matchLabelZebra;
            }
            else
            {
                LabelZebraName = string.Empty;
            }

            if (ReceiptMaker.IsPrintSupported(printers, out var matchReceiptZebra))
            {
                ReceiptZebraName = matchReceiptZebra;
            }
            else
            {
                ReceiptZebraName = string.Empty;
            }

            // The first non-null entry of type Receipt_Generic wins, and a null list or no such
            // entry gives an empty name; for example, entries Label_Zebra "A", Receipt_Generic "B"
            // and Receipt_Generic "C" give "B".
            ReceiptGenericName = printers?.FirstOrDefault(p => p != null && p.Type == SupportedPrinterTypes.Receipt_Generic)?.Name ?? string.Empty;

            // This is reported after all three setters have raised PropertyChanged, so the freshly
            // loaded names count as unedited.
            mIsChangedCallback?.Invoke(false);
        }

        /// <summary>
        /// Builds a new list on each call in the fixed order Label_Zebra, Receipt_Zebra,
        /// Receipt_Generic, skipping names that are null, empty or whitespace; for example, names
        /// "L", "" and "G" give two entries: Label_Zebra L, then Receipt_Generic G.
        /// </summary>
        public List<PrinterConfig> GetPrinterUpdate()
        {
            var toReturn = new List<PrinterConfig>();
            if (!string.IsNullOrWhiteSpace(LabelZebraName))
            {
                toReturn.Add(new PrinterConfig()
                {
                    Type = SupportedPrinterTypes.Label_Zebra,
                    Name = LabelZebraName
                });
            }
            if (!string.IsNullOrWhiteSpace(ReceiptZebraName))
            {
                toReturn.Add(new PrinterConfig()
                {
                    Type = SupportedPrinterTypes.Receipt_Zebra,
                    Name = ReceiptZebraName
                });
            }
            if (!string.IsNullOrWhiteSpace(ReceiptGenericName))
            {
                toReturn.Add(new PrinterConfig()
                {
                    Type = SupportedPrinterTypes.Receipt_Generic,
                    Name = ReceiptGenericName
                });
            }
            return toReturn;
        }

        void PrintTestReceiptGenericCommandExecute()
        {
            // The as cast yields null when the tool list manager is of another type, and the
            // null-conditional chain then falls back to empty lists.
            var tools = mInfo.ToolListManager as ToolControlGUI.Tools.AbstractToolDisplayListVM;
            var maker = new ReceiptMakerGeneric();
            // The title wraps the localized Test word in asterisks. The first two tools and the
            // next two (the third and fourth) are passed as two separate lists, so with three
            // tools the second list holds one.
            maker.PrintPortalReceipt(mInfo, "*** " + ToolControlSystem.LocalizedText.GUIStrings.Test + " ***",
                ReceiptGenericName, mInfo.ToolListManager?.PrimaryHeader,
                tools?.Tools?.Take(2)?.ToList() ?? new System.Collections.Generic.List<ToolControlDatabase.DisplayClasses.ToolDisplay>(),
                tools?.Tools?.Skip(2)?.Take(2)?.ToList() ?? new System.Collections.Generic.List<ToolControlDatabase.DisplayClasses.ToolDisplay>());
        }
    }
}
