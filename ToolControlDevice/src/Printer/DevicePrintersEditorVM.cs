/*
 * Wraps a printer editor in a device overlay. When Finish is pressed it saves the chosen label
 * printer as a device parameter and then publishes the resulting printer list. Two static helpers
 * convert between a list of printer configurations and the label-printer field of WCF device
 * parameters, one in each direction.
 */
using System;
using System.Collections.Generic;
using Common;
using static ToolControlDevice.Events;
using ToolControlGUI;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using System.Transactions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Printer
{
    /// <summary>
    /// ViewModel for editing a tool's printer configurations in preparation
    /// for printing a label.
    /// </summary>
    public class DevicePrintersEditorVM : AbstractStandardDeviceOverlayVM, IStandardOverlay
    {
        private PrintersEditorVM mPrintersEditorVM;
        public object ContentVM => mPrintersEditorVM;
        private bool mIsChanged = false;
        /// <summary>
        /// The editor reports edits through the callback, which alone sets mIsChanged and so
        /// decides whether Finish is enabled.
        /// </summary>
        public DevicePrintersEditorVM(IDeviceInfo info) : base(GUIStrings.Printers, info, HelpMenuKey.Undefined, false)
        {
            mPrintersEditorVM = new PrintersEditorVM(
                info,
                isChanged => { mIsChanged = isChanged; },
                true, true, false);
        }
        protected override bool FinishCommandCanExecute()
        {
            return mIsChanged;
        }
        protected override void FinishCommandExecute()
        {
            // A null or empty label name clears the stored parameter and publishes an empty list.
            // Otherwise the name is stored with a long value of 0 and published as a single config
            // whose TypeInt is 0.
            if (mIsChanged)
            {
                var events = new List<PrinterConfig>();
                using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();

                    if (string.IsNullOrEmpty(mPrintersEditorVM.LabelZebraName))
                    {
                        new DeviceParametersDb(dbConnection).UpdateSingleParameter(
                            ParameterNamesDevice.PrinterLabel, null);
                    }
                    else
                    {
                        new DeviceParametersDb(dbConnection).UpdateSingleParameter(
                            ParameterNamesDevice.PrinterLabel, mPrintersEditorVM.LabelZebraName, valueLong: 0);

                        events.Add(new PrinterConfig(){Name = mPrintersEditorVM.LabelZebraName, TypeInt = 0 });
                    }
                }

                // Published after the connection is disposed, so the parameter update has already
                // run when subscribers are notified.
                Info.EventManager.GetEvent<PrintersUpdateEvent>().Publish(events);
            }

            base.FinishCommandExecute();
        }

        public static void UpdateDeviceParameters(List<PrinterConfig> printers, WcfDeviceParameters parameters)
        {
            // Reset first, so a list with no label printer leaves the field null. If several label
            // printers appear, the last one wins, and other types are only logged.
            parameters.PrinterLabel = null;
            foreach (var info in printers)
            {
                switch (info.Type)
                {
                    case SupportedPrinterTypes.Label_Zebra:
                        parameters.PrinterLabel = new ToolControlSystem.DisplayClasses.NameId(info.TypeInt, info.Name);
                        break;
                    default:
                        Log.Write($"Unrecognized printer type {info.Type}");
                        break;
                }
            }
        }

        public static void UpdatePrintersList(WcfDeviceParameters deviceParameters, List<PrinterConfig> printers)
        {
            // Clears the caller's list in place and adds at most one entry, built from the label
            // printer's display name and id.
            printers.Clear();
            if (deviceParameters.PrinterLabel != null)
            {
                printers.Add(new PrinterConfig()
                {
                    Name = deviceParameters.PrinterLabel.DisplayName, TypeInt = deviceParameters.PrinterLabel.Id
                });
            }
        }
    }
}
